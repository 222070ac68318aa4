/*
 * Declares the kernel32, setupapi, hid and powrprof entry points the library uses. Six of them
 * have a logging overload, told apart from the raw import by its parameter form: a Guid instead of
 * a pointer, a string enumerator, or a ref argument. A caller picks the logged path by choosing
 * that form. Imports whose overloads read the last error set SetLastError so that
 * Marshal.GetLastWin32Error returns the code the call left. The overloads that allocate or receive
 * native memory free it before returning.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using IXVEVO.Vision.HW.Cntrl;
using IXVEVO.Vision.Utils.Logging;

using Resources;

namespace IXVEVO.Vision.HW.SetupDI
{
    /// <summary>
    /// The Windows functions that the library calls. Where a function is called in a second form,
    /// a managed overload wraps the native one and writes its failures to this class's logger.
    /// String-bearing imports take the platform's own width (CharSet.Auto).
    /// </summary>
    public static class DLLImports
    {
        private const string Kernel32 = "kernel32.dll";
        private const string SetupApi = "setupapi.dll";
        private const string Hid = "hid.dll";
        private const string PowrProf = "powrprof.dll";

        /// <summary>
        /// One logger serves every static caller. Its file path is the local application data
        /// folder followed by text from StringTable, and its code base is ReturnCodes.Code, which
        /// LoggerEngine adds to each message id.
        /// </summary>
        private static readonly ILogger LogOut = new LoggerEngine("HwCntlLib",
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + StringTable.GetText2(),
            ReturnCodes.Code);

        /// <summary>
        /// Both setters change the shared logger, so they affect every later failure line from any
        /// caller in the process.
        /// </summary>
        public static void SetLogFileName(string fileName)
        {
            LogOut.SetLogFileName(fileName);
        }

        public static void SetLogSeverity(int severity)
        {
            LogOut.SetLogSeverity(severity);
        }

        /// <summary>
        /// Each line carries id LOG_ERROR and value 0, with the function name and code in its text,
        /// for example "SetupDiGetClassDevs failed, error 5."
        /// </summary>
        private static void LogFailure(string function, int error)
        {
            LogOut.Error((int)LogID.LOG_ERROR, string.Format("{0} failed, error {1}.", function, error), 0);
        }

        #region kernel32
        /// <summary>
        /// Returns a raw handle that the caller must pass to CloseHandle; a failed open returns
        /// INVALID_HANDLE_VALUE (-1), not zero.
        /// </summary>
        [DllImport(Kernel32, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateFile(string fileName, EFileAccess desiredAccess, EFileShare shareMode,
            IntPtr securityAttributes, ECreationDisposition creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport(Kernel32, SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport(Kernel32, SetLastError = true)]
        public static extern bool ReadFile(IntPtr file, [Out] byte[] buffer, uint numberOfBytesToRead,
            ref uint numberOfBytesRead, IntPtr overlapped);

        [DllImport(Kernel32, SetLastError = true)]
        public static extern bool WriteFile(IntPtr file, byte[] buffer, uint numberOfBytesToWrite,
            ref uint numberOfBytesWritten, IntPtr overlapped);

        [DllImport(Kernel32, SetLastError = true)]
        public static extern bool GetSystemPowerStatus(out SYSTEM_POWER_STATUS systemPowerStatus);

        /// <summary>
        /// Private because only the PowerGetActiveScheme overload uses it, to release the GUID
        /// memory.
        /// </summary>
        [DllImport(Kernel32)]
        private static extern IntPtr LocalFree(IntPtr memory);
        #endregion kernel32

        #region powrprof
        /// <summary>
        /// Returns a Win32 error code directly instead of through the last-error value, so it needs
        /// no SetLastError.
        /// </summary>
        [DllImport(PowrProf)]
        public static extern uint PowerGetActiveScheme(IntPtr userRootPowerKey, out IntPtr activePolicyGuid);

        /// <summary>
        /// The active scheme's GUID, copied out of the memory Windows hands back, which is freed.
        /// </summary>
        public static uint PowerGetActiveScheme(IntPtr userRootPowerKey, out Guid activePolicyGuid)
        {
            IntPtr guidPointer;
            uint result = PowerGetActiveScheme(userRootPowerKey, out guidPointer);
            // A failing call leaves the caller with Guid.Empty; the pointer is read only when the
            // call returned 0.
            activePolicyGuid = Guid.Empty;
            if (result == 0)
            {
                activePolicyGuid = (Guid)Marshal.PtrToStructure(guidPointer, typeof(Guid));
                LocalFree(guidPointer);
            }
            else
            {
                // The logged code is the function's own return value here.
                LogFailure("PowerGetActiveScheme", (int)result);
            }
            return result;
        }
        #endregion powrprof

        #region setupapi
        [DllImport(SetupApi, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);

        /// <summary>
        /// The device information set as a handle that destroys the set when it is released.
        /// </summary>
        public static SafeDeviceInfoSetHandle SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent,
            SetupDiGetClassDevsFlags flags)
        {
            // The enumerator text is copied to native memory in the platform's width, matching the
            // CharSet.Auto import.
            IntPtr enumeratorText = Marshal.StringToHGlobalAuto(enumerator);
            try
            {
                SafeDeviceInfoSetHandle deviceInfoSet = new SafeDeviceInfoSetHandle(
                    SetupDiGetClassDevs(ref classGuid, enumeratorText, hwndParent, (int)flags));
                // An invalid set is still returned after logging, so the caller has to check
                // IsInvalid before use.
                if (deviceInfoSet.IsInvalid)
                {
                    LogFailure("SetupDiGetClassDevs", Marshal.GetLastWin32Error());
                }
                return deviceInfoSet;
            }
            finally
            {
                // Freeing in finally releases the native copy after the call, even when building
                // the handle throws.
                Marshal.FreeHGlobal(enumeratorText);
            }
        }

        [DllImport(SetupApi, SetLastError = true)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        /// <summary>
        /// Passing SafeDeviceInfoSetHandle lets the interop layer hold the set open for the
        /// duration of the call.
        /// </summary>
        [DllImport(SetupApi, SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInfo(SafeDeviceInfoSetHandle deviceInfoSet, int memberIndex,
            ref SetupDiDeviceInfo deviceInfoData);

        /// <summary>
        /// deviceInstanceIdSize is the StringBuilder's capacity in characters, and requiredSize
        /// reports the size needed when that is too small.
        /// </summary>
        [DllImport(SetupApi, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceInstanceId(SafeDeviceInfoSetHandle deviceInfoSet,
            ref SetupDiDeviceInfo deviceInfoData, StringBuilder deviceInstanceId, int deviceInstanceIdSize, out int requiredSize);

        /// <summary>
        /// Used together with SetupDiCallClassInstaller: the parameters are stored on the device
        /// first, and then the class installer runs the DiFunction on it, so the order matters.
        /// </summary>
        [DllImport(SetupApi, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiSetClassInstallParams(SafeDeviceInfoSetHandle deviceInfoSet,
            ref SetupDiDeviceInfo deviceInfoData, ref PropertyChangeParameters classInstallParams, int classInstallParamsSize);

        [DllImport(SetupApi, SetLastError = true)]
        public static extern bool SetupDiCallClassInstaller(DiFunction installFunction, SafeDeviceInfoSetHandle deviceInfoSet,
            ref SetupDiDeviceInfo deviceInfoData);

        /// <summary>
        /// Takes the set as a raw IntPtr, unlike the imports above, so the caller must keep that
        /// pointer valid for the call.
        /// </summary>
        [DllImport(SetupApi, SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid,
            int memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        [DllImport(SetupApi, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
            IntPtr deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, ref int requiredSize, IntPtr deviceInfoData);

        /// <summary>
        /// Fills the interface detail (its device path) through a buffer of at least the given size.
        /// </summary>
        public static bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
            ref SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, ref int requiredSize,
            IntPtr deviceInfoData)
        {
            // Taking the larger of the two sizes keeps StructureToPtr from writing past the buffer
            // when the caller's size is smaller than the managed structure.
            IntPtr buffer = Marshal.AllocHGlobal(Math.Max(deviceInterfaceDetailDataSize, Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DETAIL_DATA))));
            try
            {
                // Copying the caller's structure in first hands the native call whatever header
                // fields the caller set.
                Marshal.StructureToPtr(deviceInterfaceDetailData, buffer, false);
                bool result = SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInterfaceData, buffer,
                    deviceInterfaceDetailDataSize, ref requiredSize, deviceInfoData);
                if (result)
                {
                    // Read back only on success; on failure the caller's structure is left as it
                    // was passed.
                    deviceInterfaceDetailData = (SP_DEVICE_INTERFACE_DETAIL_DATA)Marshal.PtrToStructure(buffer, typeof(SP_DEVICE_INTERFACE_DETAIL_DATA));
                }
                else
                {
                    // A call whose size is too small fails as well and is logged like any other
                    // failure.
                    LogFailure("SetupDiGetDeviceInterfaceDetail", Marshal.GetLastWin32Error());
                }
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
        #endregion setupapi

        #region hid
        /// <summary>
        /// Fills in the interface class GUID that HID devices are enumerated under.
        /// </summary>
        [DllImport(Hid)]
        public static extern void HidD_GetHidGuid(ref Guid hidGuid);

        /// <summary>
        /// hid.dll returns a one-byte BOOLEAN, so these imports marshal their return value as U1.
        /// </summary>
        [DllImport(Hid)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_GetAttributes(IntPtr hidDeviceObject, ref HIDD_ATTRIBUTES attributes);

        [DllImport(Hid)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_GetPreparsedData(IntPtr hidDeviceObject, ref IntPtr preparsedData);

        [DllImport(Hid, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_FreePreparsedData(IntPtr preparsedData);

        /// <summary>
        /// Frees the preparsed data that the reference holds.
        /// </summary>
        public static bool HidD_FreePreparsedData(ref IntPtr preparsedData)
        {
            // The pointer is passed by value and the caller's reference is left unchanged after
            // freeing, so it must not be freed twice.
            bool result = HidD_FreePreparsedData(preparsedData);
            if (!result)
            {
                LogFailure("HidD_FreePreparsedData", Marshal.GetLastWin32Error());
            }
            return result;
        }

        [DllImport(Hid)]
        public static extern int HidP_GetCaps(IntPtr preparsedData, ref HIDP_CAPS capabilities);

        [DllImport(Hid, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_GetManufacturerString(IntPtr hidDeviceObject, [Out] char[] buffer, int bufferLength);

        [DllImport(Hid, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_GetProductString(IntPtr hidDeviceObject, [Out] char[] buffer, int bufferLength);

        [DllImport(Hid, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_GetSerialNumberString(IntPtr hidDeviceObject, [Out] char[] buffer, int bufferLength);

        /// <summary>
        /// For feature, input and output reports the first byte of the buffer is the report ID, and
        /// the length includes that byte.
        /// </summary>
        [DllImport(Hid)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_GetFeature(IntPtr hidDeviceObject, [Out] byte[] reportBuffer, int reportBufferLength);

        [DllImport(Hid)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_SetFeature(IntPtr hidDeviceObject, byte[] reportBuffer, int reportBufferLength);

        [DllImport(Hid, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_GetInputReport(IntPtr hidDeviceObject, [Out] byte[] reportBuffer, int reportBufferLength);

        /// <summary>
        /// Reads an input report into the referenced buffer.
        /// </summary>
        public static bool HidD_GetInputReport(IntPtr hidDeviceObject, ref byte[] reportBuffer, int reportBufferLength)
        {
            // Passing the buffer by ref selects this logged overload; the array is filled in place
            // either way.
            bool result = HidD_GetInputReport(hidDeviceObject, reportBuffer, reportBufferLength);
            if (!result)
            {
                LogFailure("HidD_GetInputReport", Marshal.GetLastWin32Error());
            }
            return result;
        }

        [DllImport(Hid, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HidD_SetOutputReport(IntPtr hidDeviceObject, byte[] reportBuffer, int reportBufferLength);

        /// <summary>
        /// Sends the referenced buffer as an output report.
        /// </summary>
        public static bool HidD_SetOutputReport(IntPtr hidDeviceObject, ref byte[] reportBuffer, int reportBufferLength)
        {
            bool result = HidD_SetOutputReport(hidDeviceObject, reportBuffer, reportBufferLength);
            if (!result)
            {
                LogFailure("HidD_SetOutputReport", Marshal.GetLastWin32Error());
            }
            return result;
        }
        #endregion hid
    }
}

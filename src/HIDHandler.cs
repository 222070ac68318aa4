/*
 * Wraps the SetupAPI and HID calls in DLLImports to find HID interfaces, open them, and move
 * reports and strings in and out. Enumeration keeps its device information set in the shared
 * SetupDIData singleton, destroying the previous set before creating a new one, so only the latest
 * set stays alive. FindDevice builds on FindKnownHidDevices and FindKnownDevicesByGUID, which call
 * OpenHidDevice for each interface. The transfer methods then take their lengths from the device's
 * Caps. Most methods first hand this class's log file and severity to DLLImports.
 */
using IXVEVO.Vision.HW.SetupDI;
using IXVEVO.Vision.Utils.Logging;
using IXVEVO.Vision.Utils.MgrFile;

using System;
using System.Runtime.InteropServices;
using System.Text;

using Resources;

namespace IXVEVO.Vision.HW.Cntrl
{
    public static class HIDHandler
    {
        #region Fields
        /// <summary>
        /// One logger serves the whole static class and is created at type initialization. Its file
        /// name and severity are pushed to DLLImports before the native calls.
        /// </summary>
        private static ILogger LogOut = new LoggerEngine(
            StringTable.GetText20(), 
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + StringTable.GetText2(), 
            ReturnCodes.Code);
        #endregion Fields

        // Public Methods

        public static bool ConnectToDevice(IntPtr deviceHandle)
        {
            return false;
        }

        public static HID_DEVICE ConvertFromDeviceNode(DeviceNode inComing)
        {
            HID_DEVICE hidDevice = new HID_DEVICE();

            return hidDevice;
        }

        /// <summary>
        /// Asks Windows for the HID interface class GUID, then enumerates present devices of that
        /// class. It replaces the caller's array and returns the number of interfaces enumerated.
        /// </summary>
        public static int FindKnownHidDevices(ref HID_DEVICE[] HidDevices)
        {
            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            Guid hidGuid = new Guid();
            DLLImports.HidD_GetHidGuid(ref hidGuid);

            return FindKnownDevicesByGUID(ref HidDevices, hidGuid);
        }

        public static int FindKnownDevicesByGUID(ref HID_DEVICE[] HidDevices, Guid inComingGUID)
        {
            int memberIndex;
            Int32 requiredSize;

            SP_DEVICE_INTERFACE_DATA deviceInfoData = new SP_DEVICE_INTERFACE_DATA();
            SP_DEVICE_INTERFACE_DETAIL_DATA deviceInfoDetailData = new SP_DEVICE_INTERFACE_DETAIL_DATA();

            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            // Releases the set from any earlier enumeration before replacing it, so SetupDIData
            // holds only one set at a time.
            DLLImports.SetupDiDestroyDeviceInfoList(SetupDIData.GetInstance().HardwareDeviceInfo);
            SetupDIData.GetInstance().HardwareDeviceInfo = DLLImports.SetupDiGetClassDevs(ref inComingGUID, IntPtr.Zero, IntPtr.Zero,
                                                                            ConstantsDefined.DIGCF_PRESENT | ConstantsDefined.DIGCF_DEVICEINTERFACE);

            deviceInfoData.cbSize = Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DATA));

            // FindNumberDevices also destroys and rebuilds the shared set for the same GUID, so
            // the loop below walks the set it created rather than the one from the lines above.
            // The array gets one slot per interface counted there.
            HidDevices = new HID_DEVICE[FindNumberDevices(inComingGUID)];

            // Enumeration is by index: interfaces 0, 1, 2 and so on are requested until the call
            // returns false. With three interfaces the loop opens slots 0 to 2, stops at index 3,
            // and returns 3.
            for (memberIndex = 0; DLLImports.SetupDiEnumDeviceInterfaces(SetupDIData.GetInstance().HardwareDeviceInfo,
                                                                         IntPtr.Zero,
                                                                         ref inComingGUID, memberIndex, ref deviceInfoData); memberIndex++)
            {
                // Find out required buffer size. Just ignore the error.
                requiredSize = 0;
                // This first call passes no buffer and a zero size only to learn requiredSize. The
                // second call below reuses that value as its buffer size.
                DLLImports.SetupDiGetDeviceInterfaceDetail(
                    SetupDIData.GetInstance().HardwareDeviceInfo, ref deviceInfoData, IntPtr.Zero, 0, ref requiredSize, IntPtr.Zero
                    );

                //************************************
                // Size of structure in memory
                // Please do not change or payload memory will overflow 
                //************************************
                if (IntPtr.Size == 8) // for 64 bit operating systems
                {
                    deviceInfoDetailData.cbSize = 8;
                }
                else if (IntPtr.Size == 4) // for 32 bit systems
                {
                    deviceInfoDetailData.cbSize = 5;
                }

                // deviceInfoDetailData now has complete detail filled in.
                DLLImports.SetupDiGetDeviceInterfaceDetail(SetupDIData.GetInstance().HardwareDeviceInfo, ref deviceInfoData, ref deviceInfoDetailData, requiredSize, ref requiredSize, IntPtr.Zero);

                // Opens the device at the reported path into the matching slot, filling its
                // handle, attributes and caps.
                OpenHidDevice(deviceInfoDetailData.DevicePath, ref HidDevices[memberIndex]);
            }
            return memberIndex;
        }

        /// <summary>
        /// Counts interfaces without opening them. A null argument selects the HID class GUID. With
        /// no matching devices the first enumeration call fails and 0 is returned.
        /// </summary>
        public static int FindNumberDevices(Guid? deviceGuid = null)
        {
            int index = 0;

            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            Guid hidGuid = new Guid();
            DLLImports.HidD_GetHidGuid(ref hidGuid);
            // The HID GUID is fetched even when a GUID is supplied; ?? then keeps the supplied
            // one.
            hidGuid = deviceGuid ?? hidGuid;

            DLLImports.SetupDiDestroyDeviceInfoList(SetupDIData.GetInstance().HardwareDeviceInfo);
            SetupDIData.GetInstance().HardwareDeviceInfo = DLLImports.SetupDiGetClassDevs(ref hidGuid, IntPtr.Zero, IntPtr.Zero,
                                                                            ConstantsDefined.DIGCF_PRESENT | ConstantsDefined.DIGCF_DEVICEINTERFACE);

            SP_DEVICE_INTERFACE_DATA deviceInfoData = new SP_DEVICE_INTERFACE_DATA();

            deviceInfoData.cbSize = Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DATA));

            index = 0;
            while (DLLImports.SetupDiEnumDeviceInterfaces(SetupDIData.GetInstance().HardwareDeviceInfo, IntPtr.Zero, ref hidGuid, index, ref deviceInfoData))
            {
                index++;
            }

            return index;
        }

        /// <summary>
        /// Returns the first opened device whose vendor and product IDs match those parsed from
        /// deviceID, or a new default HID_DEVICE when none match.
        /// </summary>
        public static HID_DEVICE FindDevice(String deviceID)
        {
            short[] VidPid;
            HID_DEVICE deviceToReturn = new HID_DEVICE();
            bool deviceFound = false;
            int index = 0;

            HID_DEVICE[] HidDevicesToCheck = new HID_DEVICE[FindNumberDevices()];

            // get the vid and pid as an array
            VidPid = Formatting.GetVidAndPidValuesAsUintArray(deviceID);

            if (FindKnownHidDevices(ref HidDevicesToCheck) > 0)
            {
                while ((!deviceFound) && (index < HidDevicesToCheck.Length))
                {
                    // VidPid[0] is compared with VendorID and VidPid[1] with ProductID. The loop
                    // stops at the first match, so later devices with the same IDs are closed
                    // below.
                    if ((HidDevicesToCheck[index].Attributes.VendorID == VidPid[0]) && (HidDevicesToCheck[index].Attributes.ProductID == VidPid[1]))
                    {
                        deviceFound = true;
                        deviceToReturn = HidDevicesToCheck[index];
                    }
                    index++;
                }
                // Only the returned device stays open.
                foreach (HID_DEVICE device in HidDevicesToCheck)
                {
                    if (device.HidDevice != deviceToReturn.HidDevice)
                    {
                        DLLImports.CloseHandle(device.HidDevice);
                    }
                }
            }
            // When enumeration finds nothing, nothing is closed and a new default HID_DEVICE comes
            // back.
            return deviceToReturn;
        }

        /// <summary>
        /// Fills the given slot in place with the path, a read/write handle, attributes, preparsed
        /// data and capabilities.
        /// </summary>
        public static void OpenHidDevice(String DevicePath, ref HID_DEVICE HidDevice)
        {
            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            HidDevice.DevicePath = DevicePath;

            // Closes whatever handle the slot already holds, so reopening an entry does not leave
            // its old handle open.
            DLLImports.CloseHandle(HidDevice.HidDevice);

            // Shared read and write access lets other openers keep the device open. Flags 0 means
            // the handle is not opened for overlapped I/O.
            HidDevice.HidDevice = DLLImports.CreateFile(HidDevice.DevicePath, EFileAccess.GenericRead | EFileAccess.GenericWrite,
                             EFileShare.Read | EFileShare.Write, IntPtr.Zero, ECreationDisposition.OpenExisting,
                             0, IntPtr.Zero);

            HidDevice.Caps = new HIDP_CAPS();

            HidDevice.Attributes = new HIDD_ATTRIBUTES();

            // The attributes hold the vendor and product IDs that FindDevice matches on.
            DLLImports.HidD_GetAttributes(HidDevice.HidDevice, ref HidDevice.Attributes);

            // If preparsed data cannot be obtained, the method returns with Caps still zeroed and
            // InputDataLength and OutputDataLength unchanged.
            if (!DLLImports.HidD_GetPreparsedData(HidDevice.HidDevice, ref HidDevice.Ppd))
            {
                DLLImports.HidD_FreePreparsedData(ref HidDevice.Ppd);
                HidDevice.Ppd = IntPtr.Zero;
                return;
            }

            // When HidP_GetCaps returns nonzero, the preparsed data is released, but the lengths
            // below are still copied from Caps.
            if (DLLImports.HidP_GetCaps(HidDevice.Ppd, ref HidDevice.Caps) != 0)
            {
                DLLImports.HidD_FreePreparsedData(ref HidDevice.Ppd);
                HidDevice.Ppd = IntPtr.Zero;
            }
            HidDevice.InputDataLength = HidDevice.Caps.InputReportByteLength;
            HidDevice.OutputDataLength = HidDevice.Caps.OutputReportByteLength;
        }

        public static void GetInputReport(HID_DEVICE HidDevice, Byte[] inComingReport)
        {
            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            // Reads InputReportByteLength bytes, as set by OpenHidDevice, whatever the array's own
            // length.
            DLLImports.HidD_GetInputReport(HidDevice.HidDevice, ref inComingReport, HidDevice.Caps.InputReportByteLength);
        }

        public static Byte[] SetOutputReport(HID_DEVICE HidDevice)
        {
            // Sends an all-zero output report sized from Caps and returns that buffer.
            Byte[] buffer = new Byte[HidDevice.Caps.OutputReportByteLength];

            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            DLLImports.HidD_SetOutputReport(HidDevice.HidDevice, ref buffer, HidDevice.Caps.OutputReportByteLength);
            return buffer;
        }

        #region Managed Handlers

        public static string GetManufacturerString(HID_DEVICE HidDevice)
        {

            StringBuilder rtnString = new StringBuilder(string.Empty);
            bool gotAllCharacters = false;
            int index = 0;
            char[] buffer = new char[Constants4KHidD.BUFFER_4K_SIZE - 3];    // 4k minus the 3 smallest size ints  getString can account for.
            int fourK_size = Constants4KHidD.BUFFER_4K_SIZE - 3;

            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            if (DLLImports.HidD_GetManufacturerString(HidDevice.HidDevice, buffer, fourK_size) == true)
            {
                // Copies characters up to the first NUL or the end of the buffer. For example,
                // 'A','B',0 yields "AB"; a failed call leaves the result empty.
                while ((!gotAllCharacters) && (index < fourK_size))
                {
                    if (buffer[index] == 0)
                    {
                        gotAllCharacters = true;
                    }
                    else
                    {
                        rtnString.Append(buffer[index]);
                        index++;
                    }
                }
            }
            return rtnString.ToString();
        }

        public static string GetProductString(HID_DEVICE HidDevice)
        {

            StringBuilder rtnString = new StringBuilder(string.Empty);
            bool gotAllCharacters = false;
            int index = 0;
            char[] buffer = new char[Constants4KHidD.BUFFER_4K_SIZE - 3];    // 4k minus the 3 smallest size ints  getString can account for.
            int fourK_size = Constants4KHidD.BUFFER_4K_SIZE - 3;

            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            // Uses the same NUL-terminated copy as GetManufacturerString, here for the product
            // string.
            if (DLLImports.HidD_GetProductString(HidDevice.HidDevice, buffer, fourK_size) == true)
            {
                while ((!gotAllCharacters) && (index < fourK_size))
                {
                    if (buffer[index] == 0)
                    {
                        gotAllCharacters = true;
                    }
                    else
                    {
                        rtnString.Append(buffer[index]);
                        index++;
                    }
                }
            }
            return rtnString.ToString();
        }

        public static string GetSerialNumberString(HID_DEVICE HidDevice)
        {

            StringBuilder rtnString = new StringBuilder(string.Empty);
            bool gotAllCharacters = false;
            int index = 0;
            char[] buffer = new char[Constants4KHidD.BUFFER_4K_SIZE - 3];    // 4k minus the 3 smallest size ints  getString can account for.
            int fourK_size = Constants4KHidD.BUFFER_4K_SIZE - 3;

            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            // The same copy again for the serial number. An empty result covers both a failed call
            // and an empty string.
            if (DLLImports.HidD_GetSerialNumberString(HidDevice.HidDevice, buffer, fourK_size) == true)
            {
                while ((!gotAllCharacters) && (index < fourK_size))
                {
                    if (buffer[index] == 0)
                    {
                        gotAllCharacters = true;
                    }
                    else
                    {
                        rtnString.Append(buffer[index]);
                        index++;
                    }
                }
            }
            return rtnString.ToString();
        }

        public static byte[] GetFeature(HID_DEVICE HidDevice)
        {
            byte[] rtnBuffer;

            // The buffer is sized from Caps and returned whether or not HidD_GetFeature succeeds.
            int dataLength = HidDevice.Caps.FeatureReportByteLength;
            rtnBuffer = new byte[dataLength];

            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            DLLImports.HidD_GetFeature(HidDevice.HidDevice, rtnBuffer, dataLength);

            return rtnBuffer;
        }

        public static bool SetFeature(HID_DEVICE HidDevice, byte[] inComing)
        {
            bool rtnBool = false;

            // The report length sent is the array's length narrowed to UInt16, so a 70000-byte
            // array wraps to 4464. A null array throws NullReferenceException here.
            HidDevice.Caps.FeatureReportByteLength = (UInt16)(inComing.Length);

            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            if (DLLImports.HidD_SetFeature(HidDevice.HidDevice, inComing, HidDevice.Caps.FeatureReportByteLength) == true)
            {
                rtnBool = true;
            }

            return rtnBool;
        }

        public static byte[] GetInputReport(HID_DEVICE HidDevice)
        {
            byte[] rtnBuffer;

            // Returns a fresh buffer of InputReportByteLength bytes; the native result is not
            // checked.
            int dataLength = HidDevice.Caps.InputReportByteLength;
            rtnBuffer = new byte[dataLength];
            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            DLLImports.HidD_GetInputReport(HidDevice.HidDevice, rtnBuffer, dataLength);

            return rtnBuffer;
        }

        public static bool SetOutputReport(HID_DEVICE HidDevice, byte[] inComing)
        {
            bool rtnBool = false;

            // As in SetFeature, the length sent is inComing.Length narrowed to UInt16.
            HidDevice.Caps.OutputReportByteLength = (UInt16)(inComing.Length);

            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            if (DLLImports.HidD_SetOutputReport(HidDevice.HidDevice, inComing, HidDevice.Caps.OutputReportByteLength) == true)
            {
                rtnBool = true;
            }

            return rtnBool;
        }

        public static bool Read(HID_DEVICE HidDevice, byte[] reportToDevice)
        {
            // A zero overlapped pointer, with the non-overlapped handle from OpenHidDevice, makes
            // this a blocking read.
            return Read(HidDevice, reportToDevice, IntPtr.Zero);
        }

        public static bool Read(HID_DEVICE HidDevice, byte[] reportToDevice, IntPtr overlapped)
        {
            bool rtnBool = false;

            // The read size comes from the buffer's length, stored in OutputReportByteLength. The
            // method returns true only when ReadFile succeeds, and the byte count read is not
            // returned.
            HidDevice.Caps.OutputReportByteLength = (UInt16)(reportToDevice.Length);

            UInt32 bytesRead = 0;

            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            if (DLLImports.ReadFile(HidDevice.HidDevice, reportToDevice, HidDevice.Caps.OutputReportByteLength, ref bytesRead, overlapped) == true)
            {
                rtnBool = true;
            }
            return rtnBool;
        }

        public static byte[] Write(HID_DEVICE HidDevice, byte[] reportToDevice = null)
        {
            return Write(HidDevice, IntPtr.Zero, reportToDevice);
        }

        // Writes reportToDevice, or a zero-filled output report when none is given.
        public static byte[] Write(HID_DEVICE HidDevice, IntPtr overlapped, byte[] reportToDevice = null)
        {
            byte[] rtnBytes = reportToDevice ?? new byte[HidDevice.Caps.OutputReportByteLength];
            UInt32 BytesWritten = 0;

            DLLImports.SetLogFileName(LogOut.GetLogFileName());
            DLLImports.SetLogSeverity((int)LogOut.SystemSeverityLevel());

            // The write size is the buffer's own length, so a caller-supplied report may differ
            // from OutputReportByteLength.
            DLLImports.WriteFile(HidDevice.HidDevice, rtnBytes, (uint)rtnBytes.Length, ref BytesWritten, overlapped);

            // OutputDataLength records the byte count only when something was written; a zero
            // count leaves it as it was.
            if (BytesWritten > 0)
            {
                HidDevice.OutputDataLength = (int)BytesWritten;
            }

            // Returns the buffer that was sent, including the generated zero buffer when none was
            // given.
            return rtnBytes;
        }
        #endregion Managed Handlers
    }
}

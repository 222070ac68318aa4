using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Win32.SafeHandles;

namespace IXVEVO.Vision.HW.SetupDI
{
    /// <summary>
    /// A device information set, destroyed when the handle is released.
    /// </summary>
    public class SafeDeviceInfoSetHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeDeviceInfoSetHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return DLLImports.SetupDiDestroyDeviceInfoList(handle);
        }
    }

    /// <summary>
    /// Walks the devices of a device information set.
    /// </summary>
    public class SetupDeviceInfo
    {
        // MAX_DEVICE_ID_LEN
        private const int MaxDeviceIdLength = 200;

        public List<SetupDiDeviceInfo> GetDeviceInfoData(SafeDeviceInfoSetHandle deviceInfoSet)
        {
            List<SetupDiDeviceInfo> devices = new List<SetupDiDeviceInfo>();
            SetupDiDeviceInfo deviceInfo = new SetupDiDeviceInfo { cbSize = Marshal.SizeOf(typeof(SetupDiDeviceInfo)) };
            for (int index = 0; DLLImports.SetupDiEnumDeviceInfo(deviceInfoSet, index, ref deviceInfo); index++)
            {
                devices.Add(deviceInfo);
            }
            return devices;
        }

        /// <summary>
        /// The index of the device whose instance ID is the one given, else -1.
        /// </summary>
        public int GetIndexOfInstance(SafeDeviceInfoSetHandle deviceInfoSet, List<SetupDiDeviceInfo> devices, string instanceID)
        {
            for (int index = 0; index < devices.Count; index++)
            {
                SetupDiDeviceInfo deviceInfo = devices[index];
                StringBuilder deviceInstanceId = new StringBuilder(MaxDeviceIdLength);
                int requiredSize;
                if (DLLImports.SetupDiGetDeviceInstanceId(deviceInfoSet, ref deviceInfo, deviceInstanceId, MaxDeviceIdLength, out requiredSize)
                    && string.Equals(deviceInstanceId.ToString(), instanceID, StringComparison.OrdinalIgnoreCase))
                {
                    return index;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Holds the device interface set that the HID handler works on.
    /// </summary>
    public class SetupDIData
    {
        private static readonly SetupDIData instance = new SetupDIData();

        private SetupDIData()
        {
        }

        public static SetupDIData GetInstance()
        {
            return instance;
        }

        public IntPtr HardwareDeviceInfo { get; set; }
    }
}

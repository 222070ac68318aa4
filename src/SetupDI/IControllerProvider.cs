/*
 * Declares the surface a host program works through: device identity properties, power state,
 * enable state, registry and SMBIOS reads, a JSON connector call and logger settings. It also
 * defines the shape of a device attached to a controller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using IXVEVO.Vision.Utils.Logging;

using Microsoft.Win32;

namespace IXVEVO.Vision.HW.SetupDI
{
    /// <summary>
    /// What a calling program sees of a controller provider.
    /// </summary>
    public interface IControllerProvider
    {
        LoggerEventSvc LogEventSender { get; set; }
        int ControllerNumber { get; set; }
        /// <summary>
        /// The example program sets DeviceID, DeviceInstanceID and ClassGUID before it calls
        /// SetEnabledState.
        /// </summary>
        string DeviceID { get; set; }
        string DeviceInstanceID { get; set; }
        string ClassGUID { get; set; }
        /// <summary>
        /// Keyed by text, with each entry holding the devices attached under that key.
        /// </summary>
        Dictionary<string, IList<IControllerAttachedItem>> ControllerDictionary { get; set; }

        Guid GetActivePowerScheme();
        /// <summary>
        /// The result is nullable, so a caller must handle null as well as true and false.
        /// </summary>
        bool? IsOnline();
        bool SetEnabledState(bool enabledState);

        RegistryKey GetClassRegistryKey(string classGUID);
        RegistryKey GetKeyFromDeviceInstanceIDPath(string path);
        object GetSystemInformationValue(string keyName);
        object GetClassRegistryValue(string classGUID, string keyName);
        object GetDeviceInstanceIDPathRegistryValue(string path, string keyName);
        PropertyItem GetDeviceInstanceIDPathPropertyItemFromRegistry(string path, string keyName);
        string SetTypeFromRegType(string inComing);

        string GetHPFamily();
        bool IsFamilyConsumer();
        bool IsHPManufactured();
        /// <summary>
        /// The example calls this with an SMBIOS table type name and a field name, such as
        /// "BIOSInformation" and "BIOS Version".
        /// </summary>
        string GetSMBIOSValue(string keyName, string fieldName);

        string GetSystemInformationValuesWFusion(string keyName);
        string GetClassRegistryValueWFusion(string classGUID, string keyName);
        string GetDeviceInstanceIDPathRegistryValueWFusion(string path, string keyName);
        PropertyItem GetDeviceInstanceIDPathPropertyItemFromRegistryWFusion(string path, string keyName);
        Task<string> CDXConnectionThroughController(string jsonRequest);

        string GetLogFileName();
        /// <summary>
        /// Returns the severity as an int, where ILogger returns it as LogType.
        /// </summary>
        int SystemSeverityLevel();
        void SetLogFileName(string inComing);
        void SetLogSeverity(int inComing);
    }

    /// <summary>
    /// A device attached to a controller.
    /// </summary>
    public interface IControllerAttachedItem
    {
        string Name { get; set; }
        string DeviceID { get; set; }
        string ParentID { get; set; }
        string HwPath { get; set; }
        string DeviceDescription { get; set; }
        uint DevInst { get; set; }
    }
}

/*
 * Declares the Windows SetupAPI, HID, power and file-access structures and constants that P/Invoke
 * calls fill or read, laid out sequentially so their fields follow the native order. Size fields
 * such as cbSize are set by the caller before a call, as GetDeviceInfoData does with
 * Marshal.SizeOf, and Windows checks them against its own layout. Enum and constant values are
 * passed straight to native calls or compared with their results, so each has to equal the Windows
 * value.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.Vision.HW.SetupDI
{
    // Windows' structures, flags and constants, with the values Windows defines.

    /// <summary>SP_DEVINFO_DATA</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SetupDiDeviceInfo
    {
        /// <summary>
        /// Set to Marshal.SizeOf(typeof(SetupDiDeviceInfo)) before the first call, since SetupAPI
        /// rejects a mismatched size; GetDeviceInfoData sets it once and reuses the struct for
        /// every index.
        /// </summary>
        public int cbSize;
        public Guid ClassGuid;
        public int DevInst;
        /// <summary>
        /// IntPtr keeps this field pointer-sized, so the struct is 28 bytes in a 32-bit process
        /// (4+16+4+4) and 32 in a 64-bit one, matching the native ULONG_PTR.
        /// </summary>
        public IntPtr Reserved;
    }

    /// <summary>SP_PROPCHANGE_PARAMS, its class install header (Size, DiFunction) included.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PropertyChangeParameters
    {
        /// <summary>
        /// Windows expects this to hold the size of the class install header alone, Size plus
        /// DiFunction, 8 bytes, not the size of the whole structure.
        /// </summary>
        public int Size;
        public DiFunction DiFunction;
        /// <summary>
        /// Enable or Disable; with Scope set to Global the change applies in all hardware profiles.
        /// </summary>
        public StateChangeAction StateChange;
        public Scopes Scope;
        public int HwProfile;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVICE_INTERFACE_DATA
    {
        /// <summary>
        /// Set to Marshal.SizeOf of this struct before SetupDiEnumDeviceInterfaces fills it, as
        /// with SetupDiDeviceInfo.
        /// </summary>
        public int cbSize;
        public Guid InterfaceClassGuid;
        public int Flags;
        public IntPtr Reserved;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SP_DEVICE_INTERFACE_DETAIL_DATA
    {
        /// <summary>
        /// Windows wants the size of the native structure's fixed part here, 8 in a 64-bit process
        /// and 6 for the Unicode form in a 32-bit one, not Marshal.SizeOf of this managed struct.
        /// </summary>
        public int cbSize;
        /// <summary>
        /// CharSet.Auto makes this UTF-16 on Windows, so 256 characters take 512 bytes; a path of
        /// more than 255 characters is cut, because the last slot holds the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DevicePath;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DEVPROPKEY
    {
        public Guid fmtid;
        public uint pid;
    }

    /// <summary>
    /// Vendor and product IDs are USHORT in Windows; they are read as short here so that they
    /// compare equal with the short values taken from a device ID.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HIDD_ATTRIBUTES
    {
        /// <summary>
        /// HidD_GetAttributes reads this as the struct size, which Marshal.SizeOf gives as 12: an
        /// int, three shorts and two bytes of padding.
        /// </summary>
        public int Size;
        public short VendorID;
        /// <summary>
        /// Example: product ID 0xC52B is 50475 as a USHORT but reads here as -15061, the same value
        /// ReadHexPart's unchecked cast gives for "PID_C52B".
        /// </summary>
        public short ProductID;
        public short VersionNumber;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HIDP_CAPS
    {
        public ushort Usage;
        public ushort UsagePage;
        /// <summary>
        /// The report lengths include the report ID byte, so a read buffer needs
        /// InputReportByteLength bytes even for a device without report IDs.
        /// </summary>
        public ushort InputReportByteLength;
        public ushort OutputReportByteLength;
        public ushort FeatureReportByteLength;
        /// <summary>
        /// The seventeen reserved values keep the count fields below at their native offsets; a
        /// different SizeConst shifts every one of them.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public ushort[] Reserved;
        public ushort NumberLinkCollectionNodes;
        public ushort NumberInputButtonCaps;
        public ushort NumberInputValueCaps;
        public ushort NumberInputDataIndices;
        public ushort NumberOutputButtonCaps;
        public ushort NumberOutputValueCaps;
        public ushort NumberOutputDataIndices;
        public ushort NumberFeatureButtonCaps;
        public ushort NumberFeatureValueCaps;
        public ushort NumberFeatureDataIndices;
    }

    /// <summary>
    /// An opened HID device: its path, file handle, preparsed data, capabilities and attributes.
    /// </summary>
    public struct HID_DEVICE
    {
        public string DevicePath;
        /// <summary>
        /// The handle from CreateFile, closed with CloseHandle; Ppd holds preparsed data from
        /// HidD_GetPreparsedData, released with HidD_FreePreparsedData.
        /// </summary>
        public IntPtr HidDevice;
        public IntPtr Ppd;
        public HIDP_CAPS Caps;
        public HIDD_ATTRIBUTES Attributes;
        public int InputDataLength;
        public int OutputDataLength;
    }

    /// <summary>
    /// A node of the device tree.
    /// </summary>
    public class DeviceNode
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEM_POWER_STATUS
    {
        /// <summary>
        /// Filled by GetSystemPowerStatus; an ACLineStatus of 255 means unknown and matches neither
        /// ACStatus value.
        /// </summary>
        public byte ACLineStatus;
        public byte BatteryFlag;
        /// <summary>
        /// 255 means the charge is unknown; BatteryLifeTime is -1 when the remaining seconds are
        /// unknown or the machine is on AC power.
        /// </summary>
        public byte BatteryLifePercent;
        public byte SystemStatusFlag;
        public int BatteryLifeTime;
        public int BatteryFullLifeTime;
    }

    public enum ACStatus : byte
    {
        Offline = 0,
        Online = 1
    }

    [Flags]
    public enum SetupDiGetClassDevsFlags
    {
        DiGCF_PRESENT = 0x2
    }

    public static class ConstantsDefined
    {
        public const int DIGCF_PRESENT = 0x2;
        /// <summary>
        /// Combined with DIGCF_PRESENT, 0x2 | 0x10 = 0x12, SetupDiGetClassDevs lists only present
        /// devices, and its GUID then names an interface class rather than a setup class.
        /// </summary>
        public const int DIGCF_DEVICEINTERFACE = 0x10;
    }

    public static class Constants4KHidD
    {
        public const int BUFFER_4K_SIZE = 4096;
    }

    public enum DiFunction
    {
        /// <summary>
        /// DIF_PROPERTYCHANGE: with PropertyChangeParameters it makes SetupDiCallClassInstaller
        /// apply the enable or disable.
        /// </summary>
        DiFuncChange = 0x12
    }

    public enum Scopes
    {
        Global = 1
    }

    public enum StateChangeAction
    {
        Enable = 1,
        Disable = 2
    }

    [Flags]
    public enum EFileAccess : uint
    {
        /// <summary>
        /// Combined as GenericRead | GenericWrite, 0xC0000000, for a handle that reads input
        /// reports and writes output reports.
        /// </summary>
        GenericRead = 0x80000000,
        GenericWrite = 0x40000000
    }

    [Flags]
    public enum EFileShare : uint
    {
        /// <summary>
        /// Read | Write, 3, lets other handles to the same device stay open alongside this one.
        /// </summary>
        Read = 1,
        Write = 2
    }

    public enum ECreationDisposition : uint
    {
        /// <summary>
        /// OPEN_EXISTING: CreateFile fails instead of creating anything when the device path is
        /// gone.
        /// </summary>
        OpenExisting = 3
    }

    /// <summary>
    /// The SetupAPI errors (APPLICATION_ERROR_MASK | ERROR_SEVERITY_ERROR | n).
    /// </summary>
    public enum SetupApiError
    {
        /// <summary>
        /// Marshal.GetLastWin32Error returns an int, so the unchecked casts make these members
        /// negative and directly comparable with it; the codes go up by one from 0xE0000200 to
        /// 0xE0000245.
        /// </summary>
        NoAssociatedClass = unchecked((int)0xE0000200),
        ClassMismatch = unchecked((int)0xE0000201),
        DuplicateFound = unchecked((int)0xE0000202),
        NoDriverSelected = unchecked((int)0xE0000203),
        KeyDoesNotExist = unchecked((int)0xE0000204),
        InvalidDevinstName = unchecked((int)0xE0000205),
        InvalidClass = unchecked((int)0xE0000206),
        DevinstAlreadyExists = unchecked((int)0xE0000207),
        DevinfoNotRegistered = unchecked((int)0xE0000208),
        InvalidRegProperty = unchecked((int)0xE0000209),
        NoInf = unchecked((int)0xE000020A),
        NoSuchDevinst = unchecked((int)0xE000020B),
        CantLoadClassIcon = unchecked((int)0xE000020C),
        InvalidClassInstaller = unchecked((int)0xE000020D),
        DiDoDefault = unchecked((int)0xE000020E),
        DiNoFileCopy = unchecked((int)0xE000020F),
        InvalidHwProfile = unchecked((int)0xE0000210),
        NoDeviceSelected = unchecked((int)0xE0000211),
        DevinfoListLocked = unchecked((int)0xE0000212),
        DevinfoDataLocked = unchecked((int)0xE0000213),
        DiBadPath = unchecked((int)0xE0000214),
        NoClassInstallParams = unchecked((int)0xE0000215),
        FileQueueLocked = unchecked((int)0xE0000216),
        BadServiceInstallSect = unchecked((int)0xE0000217),
        NoClassDriverList = unchecked((int)0xE0000218),
        NoAssociatedService = unchecked((int)0xE0000219),
        NoDefaultDeviceInterface = unchecked((int)0xE000021A),
        DeviceInterfaceActive = unchecked((int)0xE000021B),
        DeviceInterfaceRemoved = unchecked((int)0xE000021C),
        BadInterfaceInstallSect = unchecked((int)0xE000021D),
        NoSuchInterfaceClass = unchecked((int)0xE000021E),
        InvalidReferenceString = unchecked((int)0xE000021F),
        InvalidMachineName = unchecked((int)0xE0000220),
        RemoteCommFailure = unchecked((int)0xE0000221),
        MachineUnavailable = unchecked((int)0xE0000222),
        NoConfigMgrServices = unchecked((int)0xE0000223),
        InvalidPropPageProvider = unchecked((int)0xE0000224),
        NoSuchDeviceInterface = unchecked((int)0xE0000225),
        DiPostProcessingRequired = unchecked((int)0xE0000226),
        InvalidCoinstaller = unchecked((int)0xE0000227),
        NoCompatDrivers = unchecked((int)0xE0000228),
        NoDeviceIcon = unchecked((int)0xE0000229),
        InvalidInfLogConfig = unchecked((int)0xE000022A),
        DiDontInstall = unchecked((int)0xE000022B),
        InvalidFilterDriver = unchecked((int)0xE000022C),
        NonWindowsNtDriver = unchecked((int)0xE000022D),
        NonWindowsDriver = unchecked((int)0xE000022E),
        NoCatalogForOemInf = unchecked((int)0xE000022F),
        DevInstallQueueNonNative = unchecked((int)0xE0000230),
        NotDisableable = unchecked((int)0xE0000231),
        CantRemoveDevinst = unchecked((int)0xE0000232),
        InvalidTarget = unchecked((int)0xE0000233),
        DriverNonNative = unchecked((int)0xE0000234),
        InWow64 = unchecked((int)0xE0000235),
        SetSystemRestorePoint = unchecked((int)0xE0000236),
        IncorrectlyCopiedInf = unchecked((int)0xE0000237),
        SceDisabled = unchecked((int)0xE0000238),
        UnknownException = unchecked((int)0xE0000239),
        PnpRegistryError = unchecked((int)0xE000023A),
        RemoteRequestUnsupported = unchecked((int)0xE000023B),
        NotAnInstalledOemInf = unchecked((int)0xE000023C),
        InfInUseByDevices = unchecked((int)0xE000023D),
        DiFunctionObsolete = unchecked((int)0xE000023E),
        NoAuthenticodeCatalog = unchecked((int)0xE000023F),
        AuthenticodeDisallowed = unchecked((int)0xE0000240),
        AuthenticodeTrustedPublisher = unchecked((int)0xE0000241),
        AuthenticodeTrustNotEstablished = unchecked((int)0xE0000242),
        AuthenticodePublisherNotTrusted = unchecked((int)0xE0000243),
        SignatureOsAttributeMismatch = unchecked((int)0xE0000244),
        OnlyValidateViaAuthenticode = unchecked((int)0xE0000245)
    }
}

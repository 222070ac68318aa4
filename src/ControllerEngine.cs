/*
 * Enables or disables one present Plug and Play device through SetupAPI, keeps a keyed store of
 * attached items, and parses the raw SMBIOS table into hardware properties. SetEnabledState checks
 * the stored identifiers, opens the set of present devices of the class, finds the one whose
 * instance ID matches and asks the class installer for a property change, closing the device set
 * on every path. Log events raised by the engine's logger are forwarded to a replaceable event
 * service. The nested SMBIOSDiscovery singleton reads the table once through WMI or CIM when first
 * used, walks it structure by structure and hands each known structure type to a handler that
 * fills its properties and lists.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using SetupApi = IXVEVO.Vision.HW.SetupDI.DLLImports;
using IXVEVO.Vision.HW.SetupDI;
using System.Runtime.InteropServices;
using IXVEVO.Vision.Utils.Logging;

namespace IXVEVO.Vision.HW.Cntrl
{
    /// <summary>
    /// Each instance is bound to one device through the IDs given at construction, while the
    /// dictionary methods work on the store reached through ControllerData.GetInstance() rather
    /// than on per-instance state.
    /// </summary>
    public class ControllerEngine
    {
        /// <summary>
        /// Every method logs through this logger, and its events are relayed to logEventSndr by the
        /// handlers the constructor subscribes.
        /// </summary>
        private ILogger LogOut;
        /// <summary>
        /// Target of the relayed log events; it can be replaced through LogEventSender.
        /// </summary>
        private LoggerEventSvc logEventSndr;
        private string _deviceID;
        private string _deviceInstanceID;
        /// <summary>
        /// Must parse as a GUID string. An empty string, the constructor default, makes
        /// SetEnabledState return false without touching any device.
        /// </summary>
        private string _classGuid;
        private uint _devInst;
        private DEVPROPKEY DEVPKEY_Device_DeviceDesc;
        private DEVPROPKEY DEVPKEY_Device_HardwareIds;
        public LogItem ResultItem { get; set; }

        /// <summary>
        /// An empty logFileName selects a fixed log file under the current user's local application
        /// data folder; any other value is passed to the logger as given.
        /// </summary>
        public ControllerEngine(string deviceId, string deviceInstanceID, string classGuid = "", uint devInst = 0, string logFileName = "")
        {
            if ( logFileName != "" )
            {
                LogOut = new LoggerEngine("HwCntlLib", logFileName, ReturnCodes.Code);
            }
            else
            {
                LogOut = new LoggerEngine("HwCntlLib", 
                            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)
                                    + @"\IXVEVO\Sure Inventory\HW_Cell_Diagnostics_Log.txt",
                    ReturnCodes.Code);
            }
            _deviceID = deviceId;
            _deviceInstanceID = deviceInstanceID;
            _classGuid = classGuid;
            _devInst = devInst;
            // logEventSndr is created before the subscriptions below, so the relay has a target as
            // soon as the logger can raise an event.
            logEventSndr = new LoggerEventSvc();
            LogOut.EventSender.Notify += OnNotifyHandler;
            LogOut.EventSender.Result += OnResultHandler;
            LogOut.EventSender.Error += OnErrorHandler;
            LogOut.EventSender.Warning += OnWarningHandler;
            LogOut.EventSender.PercentageUpdate += OnPercentageUpdateHandler;
            ResultItem = new LogItem();
        }

        /// <summary>
        /// Each handler reads logEventSndr at the moment the event fires, so a service installed
        /// later through LogEventSender receives every event raised after that.
        /// </summary>
        private void OnNotifyHandler(object source, LoggerEventArgs
                args)
        {
            logEventSndr.OnNotify(args);
        }

        private void OnResultHandler(object source, LoggerEventArgs args)
        {
            logEventSndr.OnResult(args);
        }

        private void OnErrorHandler(object source, LoggerEventArgs args)
        {
            logEventSndr.OnError(args);
        }

        private void OnWarningHandler(object source, LoggerEventArgs args)
        {
            logEventSndr.OnWarning(args);
        }

        private void OnPercentageUpdateHandler(object source, LoggerEventArgs args)
        {
            logEventSndr.OnPercentageUpdate(args);
        }

        /// <summary>
        /// Setting this replaces the relay target, and listeners attached to the old service stop
        /// receiving events from this engine.
        /// </summary>
        public LoggerEventSvc LogEventSender
        {
            get
            {
                return logEventSndr;
            }
            set
            {
                logEventSndr = value;
            }
        }

        /// <summary>
        /// Returns false without logging an error when the device ID or instance ID is null or the
        /// class GUID is empty; otherwise the result is that of the SetupAPI change.
        /// </summary>
        public bool SetEnabledState(bool enabledState)
        {
            LogOut.Dbg3(0, "ControllerEngine:SetEnabledState", 0);
            
            var result = false;
            if(_deviceID != null && _deviceInstanceID != null && _classGuid != "")
            {
                result = GetDeviceByInstanceIDAndSetState(enabledState);
            }
            return result;
        }

        /// <summary>
        /// The default of true is not relied on here, since the only caller, SetEnabledState,
        /// always passes its flag.
        /// </summary>
        private bool GetDeviceByInstanceIDAndSetState(bool enable = true)
        {
            LogOut.Dbg3(0, "ControllerEngine:GetDeviceByInstanceIDAndSetState", 0);
            bool returnVal = false;
            int instanceIndex = 0;
            SafeDeviceInfoSetHandle deviceInfoSet = null;

            try
            {
                // A class GUID string that doesn't parse throws FormatException here; the finally
                // block then runs with deviceInfoSet still null and skips the cleanup.
                var classGuid = new Guid(_classGuid);
                // Args: PnPGuid, null, null, DiGetClassFlags.DiGCF_PRESENT
                SetupApi.SetLogFileName(LogOut.GetLogFileName());
                // DiGCF_PRESENT limits the set to devices currently present, so a device that
                // isn't attached is not found and the method returns false.
                deviceInfoSet = SetupApi.SetupDiGetClassDevs(ref classGuid, null, IntPtr.Zero, SetupDiGetClassDevsFlags.DiGCF_PRESENT);

                SetupDeviceInfo setupDeviceInfo = new SetupDeviceInfo();
                var deviceInfoData = setupDeviceInfo.GetDeviceInfoData(deviceInfoSet);

                // -1 means no element of deviceInfoData carries _deviceInstanceID, and the result
                // then stays false.
                instanceIndex = setupDeviceInfo.GetIndexOfInstance(deviceInfoSet, deviceInfoData, _deviceInstanceID);
                if (instanceIndex != -1)
                {
                    // Get a matching device info structure by InstanceID.
                    returnVal = SetEnabledStateOfInstance(deviceInfoSet, deviceInfoData[instanceIndex], enable);
                }
            }
            finally
            {
                // Closing and disposing in finally releases the device information set whether the
                // lookup succeeds, finds nothing or throws.
                if (deviceInfoSet != null)
                {
                    if (!deviceInfoSet.IsClosed)
                    {
                        deviceInfoSet.Close();
                    }
                    deviceInfoSet.Dispose();
                }

            }

            return returnVal;
        }

        /// <summary>
        /// Two SetupAPI steps in a fixed order: first the property change parameters are stored on
        /// the element, then the class installer is run with the same function code and reads those
        /// stored parameters.
        /// </summary>
        private bool SetEnabledStateOfInstance(SafeDeviceInfoSetHandle deviceInfoSet, SetupDiDeviceInfo deviceInfoObject, bool enable)
        {
            LogOut.Dbg3(0, "ControllerEngine:SetEnabledStateOfInstance", 0);

            // Size 8 goes into the header inside the structure, while the full structure size from
            // Marshal.SizeOf is passed separately to SetupDiSetClassInstallParams.
            PropertyChangeParameters propChangeParams = new PropertyChangeParameters
            {
                Size = 8,
                DiFunction = DiFunction.DiFuncChange,
                Scope = Scopes.Global
            };

            // Set the state of the enabled change to tell the DIF to enable or disable
            if (enable)
            {
                propChangeParams.StateChange = StateChangeAction.Enable;
            }
            else
            {
                propChangeParams.StateChange = StateChangeAction.Disable;
            }
            
            // Set the class install params to enable or disable a device.
            SetupApi.SetLogFileName(LogOut.GetLogFileName());
            // A failure here is only logged with code 21. Execution continues to the class
            // installer call, and that call's outcome alone decides the return value.
            if (!SetupApi.SetupDiSetClassInstallParams(deviceInfoSet, ref deviceInfoObject, ref propChangeParams, Marshal.SizeOf(propChangeParams)))
            {
                LogOut.Error(21, string.Format("Unable to enable/disable ({0}, {1}) to the SetupDi class install parameters.",
                      _deviceID, _deviceInstanceID), 0);
            }

            // Call the ClassInstaller.
            if (!SetupApi.SetupDiCallClassInstaller(DiFunction.DiFuncChange, deviceInfoSet, ref deviceInfoObject))
            {
                // The last error is read straight after the failing call, before any logging call
                // can overwrite it.
                var lastError = Marshal.GetLastWin32Error();
                if(lastError == (int)SetupApiError.NotDisableable)
                {
                    LogOut.Error(22, string.Format("Unable to enable/disable ({0}, {1}). Try running the utility in a command prompt with Administrator privileges.", 
                        _deviceID, _deviceInstanceID), 0);
                    return false;
                }
                else if(lastError >= (int)SetupApiError.NoAssociatedClass && lastError <= (int)SetupApiError.OnlyValidateViaAuthenticode)
                {
                    // Codes inside the SetupApiError range from NoAssociatedClass to
                    // OnlyValidateViaAuthenticode are logged by enum name. NotDisableable is
                    // tested before this range check, so it keeps its own message.
                    LogOut.Error(23, string.Format("Unable to Disable/Enable device. SetupApiError={0}.", (SetupApiError)lastError),0);
                    return false;
                }
                // Any other code is logged as a plain number, and this message reads the last
                // error a second time.
                LogOut.Error(24, string.Format("Unable to enable/disable ({0}, {1}), Last Pinvoke Win32Error={2}", 
                    _deviceID, _deviceInstanceID, Marshal.GetLastWin32Error()),0);
                return false;
            }
            return true;
        }

        //----------- IController Dictionary members ----------
        protected bool NotInDictionary(string key, IControllerAttachedItem value)
        {
            // Returns true when the key is absent or when no item in its list is Equal to value,
            // so duplicates are judged by Equals rather than by reference alone.
            LogOut.Dbg3(0, "ControllerEngine:NotInDictionary", 0);
            bool result = true;

            if (ContainsKey(key))
            {
                foreach (var item in ControllerData.GetInstance().ControllerDictionary[key])
                {
                    if (item.Equals(value))
                    {
                        result = false;
                    }
                }
            }
            return result;
        } 

        /// <summary>
        /// Drops the key together with its whole item list; an absent key is ignored.
        /// </summary>
        public void Remove(string key)
        {
            LogOut.Dbg3(0, "ControllerEngine:Remove", 0);
            if (ContainsKey(key))
            {
                ControllerData.GetInstance().ControllerDictionary.Remove(key);
            }
        }

        /// <summary>
        /// A null value is ignored, and so is a value already in the key's list. The list for a key
        /// is created on its first add, so a key stored through this method never lacks a list.
        /// </summary>
        public void Add(string key, IControllerAttachedItem value)
        {
            LogOut.Dbg3(0, "ControllerEngine:Add", 0);
            if (value != null && NotInDictionary(key, value))
            {
                if (!ContainsKey(key))
                {
                    ControllerData.GetInstance().ControllerDictionary[key] = new List<IControllerAttachedItem>();
                }
                ControllerData.GetInstance().ControllerDictionary[key].Add(value);
            }
        }

        /// <summary>
        /// Never returns null. A missing key yields a new empty list that is not stored, so items
        /// added to it don't reach the dictionary, and the existing keys are logged in brackets:
        /// keys a and b give "[a][b]".
        /// </summary>
        public IList<IControllerAttachedItem> Get(string key)
        {
            LogOut.Dbg3(0, "ControllerEngine:Get", 0);
            LogOut.Dbg2(0, string.Format("Entered to get Value with key: {0}.", key), 0);
            IList<IControllerAttachedItem> value = null;

            if (ControllerData.GetInstance().ControllerDictionary.ContainsKey(key))
            {
                value = ControllerData.GetInstance().ControllerDictionary[key];
                LogOut.Dbg2(0, string.Format("return value has {0} items.", value.Count), 0);
            }
            else
            {
                var keylist = new System.Text.StringBuilder(string.Empty);
                foreach (var item in ControllerData.GetInstance().ControllerDictionary)
                {
                    keylist.Append("[");
                    keylist.Append(item.Key);
                    keylist.Append("]");
                }
                LogOut.Dbg2(0, String.Format("Returning a new Instance. ActionKeys[{0}].", keylist), 0);
                value = new List<IControllerAttachedItem>();
            }

            return value;
        }

        public bool ContainsKey(string key)
        {
            LogOut.Dbg3(0, "ControllerEngine:ContainsKey", 0);
            bool result = false;

            if (ControllerData.GetInstance().ControllerDictionary.ContainsKey(key))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// One entry per type 17 structure, filled by handleMemoryDevices. Size is text because it
        /// can also be "Unknown" or "Not Supported", and Speed stays 0 for structures whose length
        /// byte is 21 or less.
        /// </summary>
        public struct Memory
        {
            public string Size;
            public string Location;
            public string Type;
            public UInt16 TypeDetail;
            public UInt16 Speed;
            public Byte Rank;
            public string Manufacturer;
            public string PartNumber;
        }
        /// <summary>
        /// One entry per type 4 structure, appended by handleProcessorInfo; CPUStep holds the first
        /// four bytes of the processor ID in hex.
        /// </summary>
        public struct Processor
        {
            public int NumOfCores;
            public UInt16 ExternalClock;
            public UInt16 CurclockSpeed;
            public UInt16 MaxClockSpeed;
            public uint ModelID;
            public uint FamilyID;
            public string IsHyperthreaded;
            public string IsIa32eAvailable;
            public string CPUStep;
            public string ProcessorVersion;
            public string TXTCapability;
            public string VTCapability;
            public string Manufacturer;
            public int EnabledCores;
        }
        /// <summary>
        /// Built from the type 0 structure by handleBiosInformation. BiosROMSize is a decimal count
        /// of kilobytes, and Length is the structure's formatted length byte.
        /// </summary>
        public struct SysBios
        {
            public string Size;
            public string Type;
            public string Length;
            public UInt16 Handle;
            public string Vendor;
            public string BiosVersion;
            public UInt16 BiosStartingAddress;
            public string BiosReleaseDate;
            public string BiosROMSize;
            public Int64 BiosCharacteristics;
            public string BiosCharacteristicsExtension;
            public string SystemBiosMajorRelease;
            public string SystemBiosMinorRelease;
            public string FirmwareMajorRelease;
            public string FirmwareMinorRelease;
        }
        /// <summary>
        /// All parsing happens in the private constructor, which runs once when Instance is
        /// initialized, and the results are read through the properties below. An exception thrown
        /// while parsing surfaces as a TypeInitializationException.
        /// </summary>
        public class SMBIOSDiscovery
        {
            public static SMBIOSDiscovery Instance { get; } = new SMBIOSDiscovery();
            /// <summary>
            /// Holds the raw table of the last query row. Every offset the handlers use is relative
            /// to the start index of one structure within this array.
            /// </summary>
            private byte[] _data;

            /// <summary>
            /// Each result row replaces _data. The loop then moves i from one structure to the next
            /// using the index that parsePartialData returns, until i reaches the row's Size, and
            /// the lists keep growing across rows.
            /// </summary>
            private void SerialiseData()
            {
                var searcher = new System.Management.ManagementObjectSearcher(@"root\WMI", "SELECT * FROM MSSMBios_RawSMBiosTables");
                foreach (System.Management.ManagementObject queryObj in searcher.Get())
                {
                    _data = queryObj["SMBiosData"] as byte[];
                    // The cast unboxes, so the Size value must be a boxed uint; any other type
                    // throws InvalidCastException.
                    var count = (uint)queryObj["Size"];

                    for (int i = 0; i < count;)
                    {
                        i = parsePartialData(i);
                    }
                }
            }
            /// <summary>
            /// Performs the same walk as SerialiseData, but through a local CIM session.
            /// </summary>
            private void SerialiseDataAlt()
            {
                using (var session = Microsoft.Management.Infrastructure.CimSession.Create(null))
                foreach (Microsoft.Management.Infrastructure.CimInstance queryObj in session.QueryInstances(@"root\WMI", "WQL", "SELECT * FROM MSSMBios_RawSMBiosTables"))
                {
                    _data = queryObj.CimInstanceProperties["SMBiosData"].Value as byte[];
                    var count = (uint)queryObj.CimInstanceProperties["Size"].Value;

                    for (int i = 0; i < count;)
                    {
                        i = parsePartialData(i);
                    }
                }
            }
            private SMBIOSDiscovery()
            {
                // The lists must exist before either walk starts, because the handlers append to
                // them.
                ProcessorInfo = new List<Processor>();
                L1Cache = new List<string>();
                L2Cache = new List<string>();
                L3Cache = new List<string>();
                ECC = new List<string>();
                NumOfMemoryDevices = new List<uint>();
                SystemMemory = new List<Memory>();
                OEMStrings = new List<string>();

                // Arm64 processes take the CIM path and return early; all others use
                // System.Management.
                if(RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64)
                {
                    SerialiseDataAlt();
                    return;
                }
                SerialiseData();
            }

            public string UUID { get; private set; }
            public string Manufacturer { get; private set; }
            public string ProductName { get; private set; }
            public string Version { get; private set; }
            public string SerialNumber { get; private set; }
            public string AssetTag { get; private set; }
            public string SKUNumber { get; private set; }
            public string ComputerFamily { get; private set; }
            public string Product { get; private set; }
            public string SystemBoardCTNumber { get; private set; }
            public byte Chassis { get; private set; }
            public List<Processor> ProcessorInfo { get; }
            /// <summary>
            /// ActualProccesorCount counts type 4 structures whose status byte at offset 24 has bit
            /// 0x40 set, while LogicalProcessorCount counts every type 4 structure.
            /// </summary>
            public int ActualProccesorCount { get; private set; }
            public int LogicalProcessorCount { get; private set; }
            public List<string> L1Cache { get; }
            public List<string> L2Cache { get; }
            public List<string> L3Cache { get; }
            public List<string> ECC { get; }
            public List<uint> NumOfMemoryDevices { get; }
            public List<Memory> SystemMemory { get; }
            /// <summary>
            /// Counts type 17 structures whose type string differs from the table's "Unknown"
            /// entry.
            /// </summary>
            public int MemoryDevicesCount { get; private set; }
            public Byte DDADualChannelMemory { get; private set; }
            public List<string> OEMStrings { get; }
            public SysBios Bios { get; private set; }
            private Byte getByte(byte[] sMBiosData, int index)
            {
                return sMBiosData[index];
            }
            /// <summary>
            /// Reads little-endian: bytes 0x34 then 0x12 at index give 0x1234. getDword and
            /// getQword build on this the same way, low half first, so bytes 01 02 03 04 read as
            /// the dword 0x04030201.
            /// </summary>
            private UInt16 getWord(byte[] sMBiosData, int index)
            {
                return (ushort)(((uint)sMBiosData[index + 1] << 8) + sMBiosData[index]);
            }
            private UInt32 getDword(byte[] sMBiosData, int index)
            {
                return ((uint)getWord(sMBiosData, index + 2) << 16) + getWord(sMBiosData, index);
            }
            private Int64 getQword(byte[] sMBiosData, int index)
            {
                return ((long)getDword(sMBiosData, index + 4) << 32) + getDword(sMBiosData, index);
            }
            /// <summary>
            /// Reads the 16 UUID bytes from offset 8 of the type 1 structure. The first three
            /// fields are read little-endian and printed as numbers, and the rest are printed byte
            /// by byte, so bytes 78 56 34 12 at the start give a string beginning "12345678-".
            /// </summary>
            private string GetUUID(int index)
            {
                const int STARTINDEX = 8;

                int start_index = index + STARTINDEX;
                var time_low = getDword(_data, start_index);
                var time_mid = getWord(_data, start_index + 4);
                var time_high_and_version = getWord(_data, start_index + 6);
                var clock_seq_hi = getByte(_data, start_index + 8);
                var clock_seq_low = getByte(_data, start_index + 9);
                var node = String.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
                    getByte(_data, start_index + 10), getByte(_data, start_index + 11),
                    getByte(_data, start_index + 12), getByte(_data, start_index + 13),
                    getByte(_data, start_index + 14), getByte(_data, start_index + 15));

                return String.Format("{0:X8}-{1:X4}-{2:X4}-{3:X2}{4:X2}-{5}", time_low, time_mid,
                    time_high_and_version, clock_seq_hi, clock_seq_low, node);
            }
            /// <summary>
            /// Reverses the byte order of the first three groups of UUID by moving character pairs,
            /// and drops the hyphens to give 32 hex characters: a UUID starting
            /// "12345678-9ABC-DEF0" yields "78563412BC9AF0DE" followed by the rest. UUID must
            /// already be set by a parsed type 1 structure, or ToCharArray throws.
            /// </summary>
            public string GetUUIDWireFormat()
            {
                var rawNative = UUID.ToCharArray();
                var destOrder = new int[] { 6, 7, 4, 5, 2, 3, 0, 1, 11, 12, 9, 10, 16, 17, 14, 15, 19, 20, 21, 22, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35 };
                var rawWire = new char[destOrder.Length];
                Array.Clear(rawWire, 0, destOrder.Length);

                for (int x = 0; x < destOrder.Length; x++)
                {
                    rawWire[x] = rawNative[destOrder[x]];
                }

                return new string(rawWire);
            }
            /// <summary>
            /// Parses one structure starting at index: byte 0 is the type, byte 1 the formatted
            /// length, and the string set follows the formatted part. Strings are stored from
            /// strTable[1] upward to match the one-based string numbers in the fields, so a string
            /// number of 0 reads the null in strTable[0]. Returns the index of the next structure.
            /// </summary>
            int parsePartialData(int index)
            {
                int tableType = _data[index];
                int offset = _data[index + 1];
                int count = 1;
                string[] strTable = new string[256];

                if (tableType == 1)
                {
                    // For type 1 the UUID is taken here, in addition to the other type 1 fields
                    // that handleSystemInformation sets.
                    this.UUID = GetUUID(index);
                }

                char c1 = (char)_data[index + offset];
                char c2 = (char)_data[index + offset + 1];
                var start_index = index + offset;
                // Two zero bytes right after the formatted part mean an empty string set. The loop
                // is then skipped, and count stays 1.
                if (c1 != 0 || c2 != 0)
                {
                    while (count < 256)
                    {
                        int end_index;
                        // Finds the terminating zero of the current string, and the bytes before
                        // it are decoded with Encoding.Default.
                        for (end_index = start_index; _data[end_index] != 0; ++end_index) ;
                        if (_data[start_index] != 0)
                        {
                            strTable[count] = System.Text.Encoding.Default.GetString(_data, start_index, end_index - start_index);
                        }
                        // Moves start_index onto the terminator. c2 then holds the byte after it,
                        // so a second zero there means the string set ends.
                        while (_data[start_index] != 0)
                        {
                            ++start_index;
                            c1 = (char)_data[start_index];
                            c2 = (char)_data[start_index + 1];
                        }
                        // Example with string bytes "AB\0C\0\0": "AB" goes to slot 1, the scan
                        // stops on its zero with c2 = 'C', start_index moves to 'C' and count
                        // becomes 2. "C" then goes to slot 2, c1 and c2 are both zero, and the
                        // loop ends with count 2.
                        if (c1 == 0 && c2 == 0) break;
                        start_index += 1;
                        c1 = (char)_data[start_index];
                        c2 = (char)_data[start_index + 1];
                        ++count;
                    }
                }
                // start_index sits on the first zero of the closing pair, so stepping past both
                // zeros gives the start of the next structure. An empty set at index + offset
                // returns index + offset + 2.
                start_index += 1;
                var next = start_index + 1;
                start_index = next;
                // The type-to-handler map is rebuilt on every call. Unlisted types get no handler,
                // but their strings are still walked, so the returned index is right for them too.
                var actions = new Dictionary<int, Action<int, string[], int>>
                {
                    { 1, handleSystemInformation },
                    { 2, handleBaseBoard },
                    { 3, handleChassis },
                    { 4, handleProcessorInfo},
                    { 7, handleCache},
                    { 16, handleMemoryArrays},
                    { 17, handleMemoryDevices},
                    { 208, handleDdaDualChannel},
                    { 0, handleBiosInformation },
                    { 11, handleOemStrings }
                };

                if (actions.ContainsKey(tableType))
                {
                    // Handlers receive the structure start, the string slots and count; they read
                    // fields by offset from index and look strings up by the number stored in a
                    // field.
                    actions[tableType].Invoke(index, strTable, count);
                }

                return next;
            }

            /// <summary>
            /// Appends each non-blank string of the set in order, skipping slot 0 and unused slots,
            /// which are null. Any exception inside is replaced by a general Exception with a fixed
            /// message.
            /// </summary>
            void handleOemStrings(int index, string[] strTable, int count)
            {
                try
                {
                    foreach (var item in strTable)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            OEMStrings.Add(item);
                        }
                    }
                }
                catch
                {
                    throw new Exception("Failed to parse the OEM information.");
                }
            }
            void handleSystemInformation(int index, string[] strTable, int count)
            {
                // Offsets 4 to 8, 25 and 26 hold string numbers, each resolved through strTable,
                // so a number of 0 gives null.
                Manufacturer = strTable[_data[index + 4]];
                ProductName = strTable[_data[index + 5]];
                Version = strTable[_data[index + 6]];
                SerialNumber = strTable[_data[index + 7]];
                AssetTag = strTable[_data[index + 8]];
                SKUNumber = strTable[_data[index + 25]];
                ComputerFamily = strTable[_data[index + 26]];
            }

            void handleBaseBoard(int index, string[] strTable, int count)
            {
                var product = strTable[_data[index + 5]];
                // Keeps at most the first four characters, so "ABCDEFG" becomes "ABCD"; a null
                // string leaves Product null through the ?. operator.
                Product = product?.Substring(0, Math.Min(4, product.Length));
                SystemBoardCTNumber = strTable[_data[index + 7]];
            }

            void handleChassis(int index, string[] strTable, int count)
            {
                // Bit 7 of the type byte at offset 5 is masked off, so 0x83 is stored as 0x03.
                var mask = (1 << 7);
                var typeMinusMask = _data[index + 5] & ~mask;
                Chassis = (byte)typeMinusMask;
            }

            void handleProcessorInfo(int index, string[] strTable, int count)
            {
                DecodeProcessStep(_data[index + 6]);
                // Reads the first four bytes of the processor ID at offset 8, and CPUStep prints
                // them as eight hex digits: 0x0001A2B3 becomes "0001A2B3".
                var ProcID = getDword(_data, index + 8);
                // NumOfCores and EnabledCores come from single bytes at offsets 35 and 36, so each
                // ranges from 0 to 255. ModelID runs a CIM query for each type 4 structure.
                ProcessorInfo.Add(new Processor
                {
                    NumOfCores = _data[index + 35],
                    FamilyID = _data[index + 6],
                    Manufacturer = strTable[_data[index + 7]],
                    ProcessorVersion = strTable[_data[index + 16]],
                    ModelID = GetProcessorModel(),
                    CPUStep = $"{ProcID:X8}",
                    ExternalClock = getWord(_data, index + 18),
                    MaxClockSpeed = getWord(_data, index + 20),
                    CurclockSpeed = getWord(_data, index + 22),
                    EnabledCores = _data[index + 36]
                });
                //ProcStatus
                if ((_data[index + 24] & 0x40) > 0)
                {
                    ActualProccesorCount++;
                }
                LogicalProcessorCount++;
            }
            /// <summary>
            /// Returns the number parsed from the first physical processor with a non-blank Name,
            /// or 0 when there is none. Each processor structure gets its value from this same
            /// query.
            /// </summary>
            uint GetProcessorModel()
            {
                using (var session = Microsoft.Management.Infrastructure.CimSession.Create(null))
                foreach (Microsoft.Management.Infrastructure.CimInstance queryObj in session.QueryInstances(@"root\cimv2", "WQL", "Select Name from MSFT_PhysicalProcessor"))
                {
                    var procName = queryObj.CimInstanceProperties["Name"].Value as string;
                    if (!string.IsNullOrWhiteSpace(procName))
                        return GetIntelGen(procName);
                }
                return 0;
            }

            private uint GetIntelGen(string CPUString)
            {
                if (String.IsNullOrWhiteSpace(CPUString))
                {
                    return 0;
                }

                // The lazy prefix makes the first run of three or more digits the capture, taken
                // whole: "X7-1234K" gives 1234, while "AB 12" has no such run and gives 0. A run
                // too long for uint fails TryParse and also gives 0.
                var match = System.Text.RegularExpressions.Regex.Match(CPUString, @".*?(\d{3,})\w*.*", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                uint ModelNumber;
                if (match.Success && uint.TryParse(match.Groups[1].Value, out ModelNumber))
                {
                    return ModelNumber;
                }
                return 0;
            }

            /// <summary>
            /// Maps one byte to a step label. Bytes 0x84, 0x87, 0x8a and 0xee share "Q1", and any
            /// unlisted byte yields text naming its hex value.
            /// </summary>
            private string DecodeProcessStep(byte CPUStep)
            {
                switch (CPUStep)
                {
                    case 0x2:
                        return "A0";
                    case 0x3:
                        return "A1";
                    case 0x4:
                        return "A2";
                    case 0x5:
                        return "A3";
                    case 0x6:
                        return "A4";
                    case 0x7:
                        return "A5";
                    case 0x8:
                        return "A6";
                    case 0x9:
                        return "A7";
                    case 0xa:
                        return "A8";
                    case 0xb:
                        return "A9";
                    case 0xc:
                        return "B0";
                    case 0xd:
                        return "B1";
                    case 0xe:
                        return "B2";
                    case 0xf:
                        return "R0";
                    case 0x10:
                        return "B0+";
                    case 0x11:
                        return "P0";
                    case 0x12:
                        return "P1";
                    case 0x82:
                        return "N0";
                    case 0x83:
                        return "Q0";
                    case 0x84:
                    case 0x87:
                    case 0x8a:
                    case 0xee:
                        return "Q1";
                    case 0x85:
                        return "N1";
                    case 0xb0:
                        return "S0";
                    case 0xb1:
                        return "S1";
                    case 0xb2:
                        return "G0";
                    case 0xb3:
                        return "G1";
                    case 0xb5:
                        return "W0";
                    case 0xb6:
                        return "V0";
                    case 0xb7:
                        return "W1";
                    case 0xb8:
                        return "V1";
                    case 0xb9:
                        return "V2";
                    default:
                        return "Unknown Step - Other - 0x" + $"{CPUStep:X2}" + ": Not Supported";
                }
            }

            void handleCache(int index, string[] strTable, int count)
            {
                // The low three bits of the configuration at offset 5 give the level minus one: 0
                // fills L1Cache, 1 fills L2Cache and 2 fills L3Cache. Higher levels are not
                // recorded.
                byte cacheLevel = (byte)(_data[index + 5] & 0x7);
                string Size;

                // A size at offsets 9 and 10 whose two bytes sum to zero is reported as not
                // supported for its level.
                if (_data[index + 9] + _data[index + 10] == 0)
                {

                    if (cacheLevel == 0)
                    {
                        L1Cache.Add("L1 not Supported");
                    }
                    else if (cacheLevel == 1)
                    {
                        L2Cache.Add("L2 not Supported");
                    }
                    else if (cacheLevel == 2)
                    {
                        L3Cache.Add("L3 not Supported");
                    }
                }
                else
                {
                    Size = decodeCacheSize(_data[index + 9], _data[index + 10]);
                    if (cacheLevel == 0)
                    {
                        L1Cache.Add(Size);
                    }
                    else if (cacheLevel == 1)
                    {
                        L2Cache.Add(Size);
                    }
                    else if (cacheLevel == 2)
                    {
                        L3Cache.Add(Size);
                    }
                }
            }
            /// <summary>
            /// Bits 0 to 14 count blocks, and bit 15 picks the block size of 1K or 64K, so the
            /// result is in K. For example, ls 0x00 with ms 0x02 gives 512, and with ms 0x81 gives
            /// 256 * 64 = 16384.
            /// </summary>
            string decodeCacheSize(byte ls, byte ms)
            {
                UInt16 cacheValue = (UInt16)(ls + (ms & 0x7F) * 256);    // cache number of blocks
                int granularity = 1;         // 1 = 1K
                if ((ms & 0x80) > 0)
                {                    // 1 = 64K
                    granularity = 64;
                }
                return (cacheValue * granularity).ToString();
            }

            void handleMemoryArrays(int index, string[] strTable, int count)
            {
                // Memory Error Correction codes, from 01h.
                string[] errorCorrectionTypes = new string[] { "Memory Type Unknown", "Other", "Unknown", "None", "Parity", "Single-bit ECC", "Multi-bit ECC", "CRC" };
                // The code byte at offset 6 indexes errorCorrectionTypes, so 3 gives "None", and a
                // code at or past the table's end maps to "Memory Type Unknown".
                var TypeStr = GetMemoryType(errorCorrectionTypes, errorCorrectionTypes.Length, _data[index + 6]);
                ECC.Add(TypeStr);
                uint MaxMemoryCapabilityVal = getDword(_data, index + 7);
                uint MaxMemoryCapability = MaxMemoryCapabilityVal;
                if (MaxMemoryCapabilityVal != 0x80000000 && MaxMemoryCapability > 1023)
                {
                    MaxMemoryCapability /= 1024;
                    if (MaxMemoryCapability > 1023)
                    {
                        MaxMemoryCapability /= 1024;
                    }
                }
                // The word at offset 13 is appended to NumOfMemoryDevices, one entry per type 16
                // structure.
                uint NumOfMemoryDevicesVal = getWord(_data, index + 13);
                NumOfMemoryDevices.Add(NumOfMemoryDevicesVal);
            }
            /// <summary>
            /// Returns the table entry when index is below max, and the fixed unknown text
            /// otherwise. Both call sites pass a byte, so index is never negative.
            /// </summary>
            string GetMemoryType(string[] memoryTypeString, int max, int index)
            {
                string memoryType = "Memory Type Unknown";
                if (index < max)
                {
                    memoryType = memoryTypeString[index];
                }

                return memoryType;
            }
            void handleMemoryDevices(int index, string[] strTable, int count)
            {
                // Memory Type codes, from 01h; memoryTypeStr[2] is "Unknown", the type of an empty slot.
                string[] memoryTypeStr = new string[] { "Memory Type Unknown", "Other", "Unknown", "DRAM", "EDRAM", "VRAM", "SRAM", "RAM", "ROM", "FLASH", "EEPROM", "FEPROM", "EPROM",
                    "CDRAM", "3DRAM", "SDRAM", "SGRAM", "RDRAM", "DDR", "DDR2", "DDR2 FB-DIMM", "Reserved", "Reserved", "Reserved", "DDR3", "FBD2", "DDR4", "LPDDR", "LPDDR2",
                    "LPDDR3", "LPDDR4", "Logical non volatile", "HBM", "HBM2", "DDR5", "LPDDR5", "HBM3" };
                // Rank is the low four bits of the byte at offset 27.
                var MemRankIndex = (index + 27);
                uint MemRankVal = (uint)(_data[MemRankIndex] & 0xF);
                // This first read is replaced below when the structure is long enough, and it is
                // not stored otherwise.
                uint SpeedVal = getWord(_data, index + 10);
                string SizeVal;
                var SizeValTmp = getWord(_data, index + 12);
                // 0xFFFF means unknown, 0 means not supported, and 0x7FFF points to the extended
                // size dword at offset 28 with its top bit cleared. Any other value keeps bits 0
                // to 14, so 0x2000 gives "8192" and 0x8400 gives "1024", with bit 15 dropped.
                if (SizeValTmp == 0xFFFF)
                {
                    SizeVal = "Unknown";
                }
                else if (SizeValTmp == 0x0)
                {
                    SizeVal = "Not Supported";
                }
                else if (SizeValTmp == 0x7FFF)
                {
                    var ExtendedSize = getDword(_data, index + 28);
                    ExtendedSize = ExtendedSize & 0x7FFFFFFF;
                    SizeVal = ExtendedSize.ToString();
                }
                else
                {
                    var MemSizeVal = SizeValTmp & 0x7FFF;
                    SizeVal = MemSizeVal.ToString();
                }

                // An empty location string becomes "Unknown".
                var Location = strTable[_data[index + 16]].Length > 0 ?
                    strTable[_data[index + 16]] : "Unknown";
                var Type = GetMemoryType(memoryTypeStr, memoryTypeStr.Length, _data[index + 18]);
                var TypeDetail = getWord(_data, index + 19);
                var memory = new Memory
                {
                    Size = SizeVal,
                    Rank = (byte)MemRankVal,
                    Location = Location,
                    Type = Type,
                    TypeDetail = TypeDetail
                };
                // The speed word at offset 21 is read only when the length byte exceeds 21;
                // shorter structures leave Speed at 0.
                if (_data[index + 1] > 21)
                {
                    SpeedVal = getWord(_data, index + 21);
                    memory.Speed = (UInt16)SpeedVal;
                }
                // Manufacturer and part number fall back to "Unknown" when the string number gives
                // null or an empty string.
                var Manufacturer = strTable[_data[index + 23]];
                memory.Manufacturer = Manufacturer != null && Manufacturer.Length > 0 ?
                    Manufacturer : "Unknown";
                var PartNumber = strTable[_data[index + 26]];
                memory.PartNumber = PartNumber != null && PartNumber.Length > 0 ? PartNumber : "Unknown";
                SystemMemory.Add(memory);
                // Only a type string equal to memoryTypeStr[2] is left out of MemoryDevicesCount.
                if (Type != memoryTypeStr[2])
                {
                    MemoryDevicesCount++;
                }
            }

            void handleDdaDualChannel(int index, string[] strTable, int count)
            {
                // Type 208 structure, whose byte at offset 4 is stored as read.
                DDADualChannelMemory = _data[index + 4];
            }

            void handleBiosInformation(int index, string[] strTable, int count)
            {
                // Handle is the word at offset 2, and the characteristics are the qword at offset
                // 10, both read little-endian.
                UInt16 handle = getWord(_data, index + 2);
                var characteristics = getQword(_data, index + 10);
                // The ROM size uses the short form unless the byte at offset 9 is 0xFF and the
                // length is at least 0x1A. Byte 0x0F gives (15 + 1) * 64 = 1024, while 0xFF with
                // extended word 0x4010 gives 16 * 1048576 = 16777216.
                Bios = new SysBios
                {
                    Length = _data[index + 1].ToString(),
                    Handle = handle,
                    Vendor = strTable[_data[index + 4]],
                    BiosVersion = strTable[_data[index + 5]],
                    BiosReleaseDate = strTable[_data[index + 8]],
                    // In K: 64K * (n + 1), or for FFh the extended size at 18h (bits 13:0, in MB, or in GB when bits 15:14 are 01b).
                    BiosROMSize = (_data[index + 9] != 0xFF || _data[index + 1] < 0x1A ? (_data[index + 9] + 1) * 64L
                        : (getWord(_data, index + 0x18) & 0x3FFF) * (getWord(_data, index + 0x18) >> 14 == 1 ? 1024L * 1024 : 1024)).ToString(),
                    BiosCharacteristics = characteristics
                };
            }
        }
    }
}

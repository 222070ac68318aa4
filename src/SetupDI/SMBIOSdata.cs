/*
 * Reads every SMBIOS structure out of the raw table blobs that WMI returns and looks up string
 * fields by name. GetTables walks each blob one structure at a time. ReadTable splits each
 * structure into its formatted section and the string set that follows. GetRequiredField maps a
 * field name to its offset through StringFields, reads the one-based string number stored there
 * and returns that string.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;

using IXVEVO.Vision.HW.Cntrl;

namespace IXVEVO.Vision.HW.SetupDI
{
    /// <summary>
    /// Reads the raw firmware (SMBIOS) tables through WMI and gives the text of their string fields.
    /// </summary>
    public class SMBIOSdata
    {
        // Offsets, in the formatted section, of the string fields that the SMBIOS specification
        // names, by structure type.
        private static readonly Dictionary<int, Dictionary<string, int>> StringFields = new Dictionary<int, Dictionary<string, int>>
        {
            [0] = new Dictionary<string, int> { ["Vendor"] = 0x04, ["BIOS Version"] = 0x05, ["BIOS Release Date"] = 0x08 },
            [1] = new Dictionary<string, int>
            {
                ["Manufacturer"] = 0x04, ["Product Name"] = 0x05, ["Version"] = 0x06, ["Serial Number"] = 0x07,
                ["SKU Number"] = 0x19, ["Family"] = 0x1A
            },
            [2] = new Dictionary<string, int>
            {
                ["Manufacturer"] = 0x04, ["Product"] = 0x05, ["Version"] = 0x06, ["Serial Number"] = 0x07,
                ["Asset Tag"] = 0x08, ["Location in Chassis"] = 0x0A
            },
            [3] = new Dictionary<string, int> { ["Manufacturer"] = 0x04, ["Version"] = 0x06, ["Serial Number"] = 0x07, ["Asset Tag Number"] = 0x08 },
            [4] = new Dictionary<string, int>
            {
                ["Socket Designation"] = 0x04, ["Processor Manufacturer"] = 0x07, ["Processor Version"] = 0x10,
                ["Serial Number"] = 0x20, ["Asset Tag"] = 0x21, ["Part Number"] = 0x22
            },
            [17] = new Dictionary<string, int>
            {
                ["Device Locator"] = 0x10, ["Bank Locator"] = 0x11, ["Manufacturer"] = 0x17, ["Serial Number"] = 0x18,
                ["Asset Tag"] = 0x19, ["Part Number"] = 0x1A
            }
        };

        /// <summary>
        /// Each call queries WMI again and builds new tables; nothing is cached between calls.
        /// </summary>
        public List<SMBIOStable> GetTables()
        {
            List<SMBIOStable> tables = new List<SMBIOStable>();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM MSSMBios_RawSMBiosTables");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                byte[] data = (byte[])queryObj["SMBiosData"];
                // The walk is bounded by the reported Size and advances only by what ReadTable
                // returns, each step moving past one whole structure.
                uint size = (uint)queryObj["Size"];
                for (int index = 0; index < size;)
                {
                    index = ReadTable(data, index, tables);
                }
            }
            return tables;
        }

        // Adds the structure that starts at index and gives the index of the next one.
        private static int ReadTable(byte[] data, int index, List<SMBIOStable> tables)
        {
            // Each structure starts with a four-byte header: the type at offset 0, the
            // formatted-section length at 1 and a 16-bit handle at 2.
            SMBIOStable table = new SMBIOStable
            {
                m_bTableType = data[index],
                m_bFormattedSectionLength = data[index + 1],
                m_wHandle = BitConverter.ToInt16(data, index + 2)
            };
            // The formatted length includes the header, so the strings begin that many bytes after
            // index. The copied section therefore keeps the StringFields offsets relative to the
            // structure start.
            int start = index + table.m_bFormattedSectionLength;
            table.p_bFormattedSection = new byte[table.m_bFormattedSectionLength];
            Array.Copy(data, index, table.p_bFormattedSection, 0, table.m_bFormattedSectionLength);

            // The strings follow, each ended by a NUL, the set ended by one more NUL (two NULs when
            // there are none).
            List<string> strings = new List<string>();
            // A structure without strings ends in two NULs: data[start] is 0, position moves to
            // start+1, which is also 0, the loop is skipped, and the increment below leaves
            // position at start+2.
            int position = data[start] == 0 ? start + 1 : start;
            while (data[position] != 0)
            {
                // Each string runs to its next NUL; for the bytes AB, NUL, C, NUL, NUL at start,
                // the loop adds "AB" and "C" and stops at the final NUL.
                int end = Array.IndexOf(data, (byte)0, position);
                strings.Add(Encoding.Default.GetString(data, position, end - position));
                position = end + 1;
            }
            // Stepping over the closing NUL of the set makes position the index of the next
            // structure, which is where the caller continues.
            position++;
            table.p_bUnformattedSection = new byte[position - start];
            Array.Copy(data, start, table.p_bUnformattedSection, 0, position - start);
            table.p_sStrings = strings.ToArray();
            tables.Add(table);
            return position;
        }

        /// <summary>
        /// The text of the named string field of the table: empty where the field names no string,
        /// null where the table has no such field.
        /// </summary>
        public string GetRequiredField(SMBIOStable table, string fieldName)
        {
            Dictionary<string, int> fields;
            int offset;
            // Each of these cases gives null: a type missing from StringFields, a null field name
            // (checked before the lookup, which throws on a null key), an unknown field, or an
            // offset past a shorter formatted section.
            if (!StringFields.TryGetValue(table.m_bTableType, out fields) || fieldName == null
                || !fields.TryGetValue(fieldName, out offset) || offset >= table.p_bFormattedSection.Length)
            {
                return null;
            }
            // Worked case: asked for "Manufacturer", a type 1 table reads the byte at 0x04, and a
            // value of 2 returns p_sStrings[1], since string numbers start at 1 and 0 means no
            // string.
            int stringNumber = table.p_bFormattedSection[offset];
            if (stringNumber == 0)
            {
                return string.Empty;
            }
            // A string number beyond the strings actually read gives null instead of an exception.
            return stringNumber <= table.p_sStrings.Length ? table.p_sStrings[stringNumber - 1] : null;
        }
    }

    public static class SMBIOSTableType
    {
        /// <summary>
        /// The SMBIOS structure types, in type-number order from 0 with none left out, so that a
        /// value's index in Enum.GetValues equals its type number.
        /// </summary>
        public enum SMBIOSTableTypes
        {
            /// <summary>
            /// The example passes names such as "BIOSInformation" and "SystemInformation" to
            /// GetSMBIOSValue as text.
            /// </summary>
            BIOSInformation = 0,
            SystemInformation = 1,
            BaseboardInformation = 2,
            SystemEnclosure = 3,
            ProcessorInformation = 4,
            MemoryControllerInformation = 5,
            MemoryModuleInformation = 6,
            CacheInformation = 7,
            PortConnectorInformation = 8,
            SystemSlots = 9,
            OnBoardDevicesInformation = 10,
            OEMStrings = 11,
            SystemConfigurationOptions = 12,
            BIOSLanguageInformation = 13,
            GroupAssociations = 14,
            SystemEventLog = 15,
            PhysicalMemoryArray = 16,
            MemoryDevice = 17,
            MemoryErrorInformation32 = 18,
            MemoryArrayMappedAddress = 19,
            MemoryDeviceMappedAddress = 20,
            BuiltInPointingDevice = 21,
            PortableBattery = 22,
            SystemReset = 23,
            HardwareSecurity = 24,
            SystemPowerControls = 25,
            VoltageProbe = 26,
            CoolingDevice = 27,
            TemperatureProbe = 28,
            ElectricalCurrentProbe = 29,
            OutOfBandRemoteAccess = 30,
            BootIntegrityServices = 31,
            SystemBootInformation = 32,
            MemoryErrorInformation64 = 33,
            ManagementDevice = 34,
            ManagementDeviceComponent = 35,
            ManagementDeviceThresholdData = 36,
            MemoryChannel = 37,
            IPMIDeviceInformation = 38,
            SystemPowerSupply = 39,
            AdditionalInformation = 40,
            OnboardDevicesExtendedInformation = 41,
            ManagementControllerHostInterface = 42,
            TPMDevice = 43,
            ProcessorAdditionalInformation = 44,
            FirmwareInventoryInformation = 45,
            StringProperty = 46
        }
    }
}

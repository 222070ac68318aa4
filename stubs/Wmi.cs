/*
 * Stand-in for WMI, in an assembly of its own name: the members of System.Management and
 * Microsoft.Management.Infrastructure that HwCntlLib calls, answering the two classes it queries.
 * MSSMBios_RawSMBiosTables: SMBiosData and Size from the raw SMBIOS table file that the setting
 * HWCNTL_SMBIOS_TABLE names (default /sys/firmware/dmi/tables/DMI). MSFT_PhysicalProcessor: Name
 * from the "model name" lines of the cpuinfo file that HWCNTL_CPUINFO names (default /proc/cpuinfo).
 * A file that is missing gives no instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            query = queryString;
        }

        public IEnumerable<ManagementObject> Get()
        {
            return WmiHost.QueryInstances(query).Select(properties => new ManagementObject(properties)).ToList();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => properties[propertyName];
    }

    internal static class WmiHost
    {
        internal static IEnumerable<Dictionary<string, object>> QueryInstances(string query)
        {
            string className = Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            switch (className.ToUpperInvariant())
            {
                case "MSSMBIOS_RAWSMBIOSTABLES":
                    string tableFile = Setting("HWCNTL_SMBIOS_TABLE", "/sys/firmware/dmi/tables/DMI");
                    if (!File.Exists(tableFile))
                    {
                        return Enumerable.Empty<Dictionary<string, object>>();
                    }
                    byte[] data = File.ReadAllBytes(tableFile);
                    return new[] { new Dictionary<string, object> { ["SMBiosData"] = data, ["Size"] = (uint)data.Length } };
                case "MSFT_PHYSICALPROCESSOR":
                    string cpuFile = Setting("HWCNTL_CPUINFO", "/proc/cpuinfo");
                    if (!File.Exists(cpuFile))
                    {
                        return Enumerable.Empty<Dictionary<string, object>>();
                    }
                    return File.ReadAllLines(cpuFile)
                        .Where(line => line.StartsWith("model name", StringComparison.Ordinal) && line.Contains(":"))
                        .Select(line => line.Substring(line.IndexOf(':') + 1).Trim())
                        .Distinct()
                        .Select(name => new Dictionary<string, object> { ["Name"] = name });
                default:
                    throw new NotSupportedException("Invalid class: " + className);
            }
        }

        private static string Setting(string name, string defaultValue)
        {
            return Environment.GetEnvironmentVariable(name) ?? defaultValue;
        }
    }
}

namespace Microsoft.Management.Infrastructure
{
    using System.Management;

    public class CimSession : IDisposable
    {
        public static CimSession Create(string computerName)
        {
            return new CimSession();
        }

        public IEnumerable<CimInstance> QueryInstances(string namespaceName, string queryDialect, string queryExpression)
        {
            return WmiHost.QueryInstances(queryExpression).Select(properties => new CimInstance(properties)).ToList();
        }

        // Each query reads its files and closes them, so a session holds nothing to release.
        public void Dispose()
        {
        }
    }

    public class CimInstance
    {
        internal CimInstance(Dictionary<string, object> properties)
        {
            CimInstanceProperties = properties.ToDictionary(property => property.Key, property => new CimProperty(property.Value));
        }

        public Dictionary<string, CimProperty> CimInstanceProperties { get; }
    }

    public class CimProperty
    {
        internal CimProperty(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}

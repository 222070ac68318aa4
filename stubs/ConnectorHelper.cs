/*
 * Stand-in for the connector service. It answers a registry request contract from the registry of
 * this machine (under Mono, Mono's own registry): the key that the request's PathName names under
 * HKEY_LOCAL_MACHINE. The answer is the request with RegistryData holding that key's values as text
 * (empty for an unknown key) and, where the request's RegistryData names a value, ReturnMessage
 * holding that value's property item (Name, Value, Type) as JSON, or JSON null when it is missing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Win32;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Hp.Bridge.Client.SDKs.CDXConnectorSDK
{
    public static class ConnectorHelper
    {
        public static Task<string> CDXConnection(string json)
        {
            return Task.Run(() => Answer(json));
        }

        private static string Answer(string json)
        {
            JObject contract = JObject.Parse(json);
            JObject coreData = (JObject)contract["CoreData"];
            JObject access = (JObject)coreData.SelectToken("DeviceInfo.RegistryAccessData");
            string path = (string)access?["PathName"];
            string valueName = (access?["RegistryData"] as JObject)?.Properties().Select(property => property.Name).FirstOrDefault();

            JObject values = new JObject();
            using (RegistryKey key = path == null ? null : Registry.LocalMachine.OpenSubKey(path))
            {
                foreach (string name in key?.GetValueNames() ?? new string[0])
                {
                    values[name] = Text(key.GetValue(name));
                }
                if (valueName != null)
                {
                    object value = key?.GetValue(valueName);
                    JObject item = value == null ? null
                        : new JObject { ["Name"] = valueName, ["Value"] = Text(value), ["Type"] = value.GetType().FullName };
                    coreData["ReturnMessage"] = item == null ? "null" : item.ToString(Formatting.None);
                }
            }
            if (access != null)
            {
                access["RegistryData"] = values;
            }
            return contract.ToString(Formatting.None);
        }

        // A value as text: a multi-string's lines joined by '\n', binary data as hex pairs.
        private static string Text(object value)
        {
            string[] lines = value as string[];
            if (lines != null)
            {
                return string.Join("\n", lines);
            }
            byte[] bytes = value as byte[];
            return bytes != null ? BitConverter.ToString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

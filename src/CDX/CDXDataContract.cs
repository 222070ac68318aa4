using System.Collections.Generic;

using Newtonsoft.Json;

namespace IXVEVO.Vision.Models.CDX
{
    /// <summary>
    /// A request to, or an answer from, the connector service, sent as JSON. A new contract has
    /// every level created.
    /// </summary>
    public class CDXDataContract
    {
        public CoreData CoreData { get; set; } = new CoreData();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public void Deserialize(string json)
        {
            JsonConvert.PopulateObject(json, this);
        }
    }

    public class CoreData
    {
        public string TaskName { get; set; }
        public string ReturnMessage { get; set; }
        public DeviceInfo DeviceInfo { get; set; } = new DeviceInfo();
    }

    public class DeviceInfo
    {
        public RegistryAccessData RegistryAccessData { get; set; } = new RegistryAccessData();
    }

    public class RegistryAccessData
    {
        public string PathName { get; set; }
        public Dictionary<string, string> RegistryData { get; set; } = new Dictionary<string, string>();
    }
}

/*
 * Values are seeded into a test registry under keys built from a string-table prefix and a caller
 * part, then read back through the provider's lookup methods and through a raw serialized request.
 * Found values come back as text, and missing ones come back as "Text0" or a null item. xUnit
 * builds a new instance for each test, so the constructor reseeds the registry and Dispose
 * releases it every time.
 */
using IXVEVO.Vision.HW.Cntrl;
using IXVEVO.Vision.HW.SetupDI;
using IXVEVO.Vision.Models.CDX;

using Microsoft.Win32;

using Xunit;

namespace HwCntlLib.Tests
{
    /// <summary>
    /// Requests go through the connector stand-in, which reads the key that the request's path names:
    /// a string-table prefix (its key, "TextN") joined to the caller's part.
    /// </summary>
    public class ConnectorTests : System.IDisposable
    {
        private const string ClassGuid = "{6d3a0b7e-21c4-4f0e-9a57-0b1c2d3e4f51}";
        private const string InstancePath = @"\TESTBUS\DEV_1\0000";

        private readonly TestRegistry registry = new TestRegistry();
        private readonly ControllerProvider provider = new ControllerProvider();

        public ConnectorTests()
        {
            registry.Write("Text221", "SystemManufacturer", "Test Maker");
            registry.Write("Text225" + ClassGuid, "Class", "TestClass");
            registry.Write("Text228" + InstancePath, "DeviceDesc", "Test device");
            // Stored as a DWord, so the reads below expect the number back as the text "132".
            registry.Write("Text228" + InstancePath, "Capabilities", 132, RegistryValueKind.DWord);
        }

        public void Dispose()
        {
            registry.Dispose();
        }

        [Fact]
        public void RegistryValuesComeThroughTheConnector()
        {
            Assert.Equal("Test Maker", provider.GetSystemInformationValuesWFusion("SystemManufacturer"));
            Assert.Equal("TestClass", provider.GetClassRegistryValueWFusion(ClassGuid, "Class"));
            Assert.Equal("Test device", provider.GetDeviceInstanceIDPathRegistryValueWFusion(InstancePath, "DeviceDesc"));
            Assert.Equal("132", provider.GetDeviceInstanceIDPathRegistryValueWFusion(InstancePath, "Capabilities"));

            PropertyItem item = provider.GetDeviceInstanceIDPathPropertyItemFromRegistryWFusion(InstancePath, "Capabilities");
            Assert.Equal("Capabilities", item.Name);
            Assert.Equal("132", item.Value);
            // Compared against the provider's own mapping for "DWord", so the test holds whatever
            // type that mapping yields.
            Assert.Equal(provider.SetTypeFromRegType("DWord"), item.Type);
        }

        [Fact]
        public void MissingValuesAnswerTheDefault()
        {
            Assert.Equal("Text0", provider.GetSystemInformationValuesWFusion("Missing"));
            Assert.Equal("Text0", provider.GetClassRegistryValueWFusion("{00000000-0000-0000-0000-000000000000}", "Class"));
            Assert.Equal("Text0", provider.GetDeviceInstanceIDPathRegistryValueWFusion(InstancePath, "Missing"));
            // Unlike the string lookups, the item lookup gives null rather than the default text
            // when the value is missing.
            Assert.Null(provider.GetDeviceInstanceIDPathPropertyItemFromRegistryWFusion(InstancePath, "Missing"));
        }

        [Fact]
        public async System.Threading.Tasks.Task RawRequestsPassThroughTheController()
        {
            CDXDataContract request = new CDXDataContract();
            request.CoreData.TaskName = "ReadKey";
            // Built the same way as the key seeded for the class GUID, so the answer should carry
            // that key's "Class" value.
            request.CoreData.DeviceInfo.RegistryAccessData.PathName = "Text225" + ClassGuid;

            CDXDataContract answer = new CDXDataContract();
            // The request goes out as serialized text, and the reply is read into a fresh
            // contract.
            answer.Deserialize(await provider.CDXConnectionThroughController(request.Serialize()));

            Assert.Equal("ReadKey", answer.CoreData.TaskName);
            Assert.Equal("TestClass", answer.CoreData.DeviceInfo.RegistryAccessData.RegistryData["Class"]);
        }
    }
}

/*
 * Tests ControllerProvider's registry readers against values that TestRegistry writes under
 * HKEY_LOCAL_MACHINE. They cover class keys, device instance keys, property items built from
 * registry values, the mapping from value kind to type name, and SystemInformation values. Writing
 * under HKEY_LOCAL_MACHINE needs rights to create keys there.
 */
using IXVEVO.Vision.HW.Cntrl;
using IXVEVO.Vision.HW.SetupDI;

using Microsoft.Win32;

using Xunit;

namespace HwCntlLib.Tests
{
    /// <summary>
    /// xUnit calls Dispose after each test on that test's instance, so the keys a test creates are
    /// removed before the next one runs.
    /// </summary>
    public class RegistryTests : System.IDisposable
    {
        private const string ClassGuid = "{6d3a0b7e-21c4-4f0e-9a57-0b1c2d3e4f50}";
        private const string InstancePath = @"TESTBUS\VID_1234&PID_5678\0000";

        private readonly TestRegistry registry = new TestRegistry();
        private readonly ControllerProvider provider = new ControllerProvider();

        public void Dispose()
        {
            registry.Dispose();
        }

        [Fact]
        public void ClassKeyAndValueAreRead()
        {
            // The class key is the braced GUID under Control\Class.
            registry.Write(@"SYSTEM\CurrentControlSet\Control\Class\" + ClassGuid, "Class", "TestClass");

            // The returned key belongs to the caller, so it is disposed here.
            using (RegistryKey key = provider.GetClassRegistryKey(ClassGuid))
            {
                Assert.Equal("TestClass", key.GetValue("Class"));
            }
            Assert.Equal("TestClass", provider.GetClassRegistryValue(ClassGuid, "Class"));
            // A value that is missing from an existing key gives null.
            Assert.Null(provider.GetClassRegistryValue(ClassGuid, "UpperFilters"));
            // A class GUID with no key gives null rather than throwing.
            Assert.Null(provider.GetClassRegistryKey("{00000000-0000-0000-0000-000000000000}"));
        }

        [Fact]
        public void DeviceKeyValueAndPropertyItemAreRead()
        {
            string keyPath = @"SYSTEM\CurrentControlSet\Enum\" + InstancePath;
            registry.Write(keyPath, "DeviceDesc", "Test device");
            // The DWord is read back as a boxed int, so it compares equal to 132.
            registry.Write(keyPath, "Capabilities", 132, RegistryValueKind.DWord);
            registry.Write(keyPath, "HardwareID", new[] { "TESTBUS\\A", "TESTBUS\\B" }, RegistryValueKind.MultiString);

            using (RegistryKey key = provider.GetKeyFromDeviceInstanceIDPath(InstancePath))
            {
                Assert.Equal("Test device", key.GetValue("DeviceDesc"));
            }
            Assert.Equal(132, provider.GetDeviceInstanceIDPathRegistryValue(InstancePath, "Capabilities"));

            PropertyItem capabilities = provider.GetDeviceInstanceIDPathPropertyItemFromRegistry(InstancePath, "Capabilities");
            Assert.Equal("Capabilities", capabilities.Name);
            // Value is the string form of the registry value, and Type is its full .NET type name.
            Assert.Equal("132", capabilities.Value);
            Assert.Equal("System.Int32", capabilities.Type);
            PropertyItem hardwareIds = provider.GetDeviceInstanceIDPathPropertyItemFromRegistry(InstancePath, "HardwareID");
            // The parts of a multi-string value are joined with "\n".
            Assert.Equal("TESTBUS\\A\nTESTBUS\\B", hardwareIds.Value);
            Assert.Equal("System.String[]", hardwareIds.Type);

            Assert.Null(provider.GetDeviceInstanceIDPathRegistryValue(InstancePath, "Missing"));
            Assert.Null(provider.GetDeviceInstanceIDPathPropertyItemFromRegistry(InstancePath, "Missing"));
            // A missing value and a missing instance key both give null for the property item.
            Assert.Null(provider.GetDeviceInstanceIDPathPropertyItemFromRegistry(@"TESTBUS\NONE\0000", "DeviceDesc"));
        }

        [Theory]
        [InlineData("String", "System.String")]
        [InlineData("ExpandString", "System.String")]
        [InlineData("MultiString", "System.String[]")]
        [InlineData("DWord", "System.Int32")]
        [InlineData("QWord", "System.Int64")]
        [InlineData("Binary", "System.Byte[]")]
        [InlineData("None", null)]
        public void RegistryKindsMapToTheTypesTheyAreReadAs(string kind, string type)
        {
            Assert.Equal(type, provider.SetTypeFromRegType(kind));
        }

        [Fact]
        public void SystemInformationValueIsRead()
        {
            // The value name exists only for this test. Values are written and read under
            // Control\SystemInformation.
            registry.Write(@"SYSTEM\CurrentControlSet\Control\SystemInformation", "TestSystemProductName", "Test PC");

            Assert.Equal("Test PC", provider.GetSystemInformationValue("TestSystemProductName"));
            Assert.Null(provider.GetSystemInformationValue("TestMissingName"));
        }
    }
}

/*
 * Each test writes a host description with TestHost, which sets HWCNTL_HOST. It then calls
 * ControllerProvider for the AC line status, the active power scheme, or enabling and disabling a
 * network-class device. The provider field is created before each test's host. The device tests
 * also read the description back, because a successful state change rewrites the device's line in
 * it.
 */
using System;
using System.Collections.Generic;

using IXVEVO.Vision.HW.Cntrl;
using IXVEVO.Vision.Utils.Logging;

using Xunit;

namespace HwCntlLib.Tests
{
    public class PowerAndDeviceTests
    {
        private const string NetClass = "{4d36e972-e325-11ce-bfc1-08002be10318}";
        private const string NicInstance = @"PCI\VEN_8086&DEV_15BB&SUBSYS_8575103C&REV_10\3&11583659&0&FE";

        private readonly ControllerProvider provider = new ControllerProvider();

        /// <summary>
        /// A value of 1 means online and 0 means offline. The value 255, or no ac line at all,
        /// gives null for unknown.
        /// </summary>
        [Theory]
        [InlineData("ac|1", true)]
        [InlineData("ac|0", false)]
        [InlineData("ac|255", null)]
        [InlineData("# no power status", null)]
        public void IsOnlineFollowsTheAcLine(string line, bool? online)
        {
            // Only the environment variable that the constructor sets matters here, so the
            // TestHost object is not kept.
            new TestHost(line);
            Assert.Equal(online, provider.IsOnline());
        }

        [Fact]
        public void ActivePowerSchemeIsTheDescribedOneElseEmpty()
        {
            new TestHost("scheme|381b4222-f694-41f0-9685-ff5bb260df2e");
            Assert.Equal(new Guid("381b4222-f694-41f0-9685-ff5bb260df2e"), provider.GetActivePowerScheme());

            new TestHost("ac|1");
            // With no scheme line the result is Guid.Empty, not an exception.
            Assert.Equal(Guid.Empty, provider.GetActivePowerScheme());
        }

        [Fact]
        public void SetEnabledStateDisablesAndEnablesTheDevice()
        {
            // There are three devices in the same class: the target, another enabled adapter, and
            // one marked fixed, which cannot be disabled.
            TestHost host = new TestHost("device|" + NetClass + "|" + NicInstance + "|enabled",
                "device|" + NetClass + "|PCI\\VEN_10EC&DEV_8168\\01|enabled", "device|" + NetClass + "|PCI\\VEN_8086&DEV_1502\\00|fixed");
            // DeviceID, DeviceInstanceID and ClassGUID are all set before SetEnabledState, which
            // acts on the instance named here.
            provider.DeviceID = @"PCI\VEN_8086&DEV_15BB";
            provider.DeviceInstanceID = NicInstance;
            provider.ClassGUID = NetClass;

            Assert.True(provider.SetEnabledState(false));
            Assert.Contains(NicInstance + "|disabled", host.Text);
            // Only the target's line changes. The other adapter in the class stays enabled.
            Assert.Contains("DEV_8168\\01|enabled", host.Text);
            Assert.True(provider.SetEnabledState(true));
            Assert.Contains(NicInstance + "|enabled", host.Text);

            provider.DeviceInstanceID = @"PCI\VEN_8086&DEV_0000\00";
            // An instance that the description does not list gives false.
            Assert.False(provider.SetEnabledState(false));
            // The class installer refuses a device that cannot be disabled.
            provider.DeviceInstanceID = @"PCI\VEN_8086&DEV_1502\00";
            Assert.False(provider.SetEnabledState(false));
            provider.DeviceInstanceID = null;
            Assert.False(provider.SetEnabledState(false));
            // By this point the first disable has been undone, so "disabled" would appear only if
            // a failed call had changed a line.
            Assert.DoesNotContain("disabled", host.Text);
        }

        [Fact]
        public void EngineMessagesReachTheProvidersLogEventSender()
        {
            new TestHost("device|" + NetClass + "|" + NicInstance + "|enabled");
            provider.DeviceID = @"PCI\VEN_8086&DEV_15BB";
            provider.DeviceInstanceID = NicInstance;
            provider.ClassGUID = NetClass;
            List<string> heard = new List<string>();
            // The handler collects the text of every item raised through the provider's sender.
            provider.LogEventSender.Notify += (sender, e) => heard.Add(e.Item.Text);

            Assert.True(provider.SetEnabledState(false));
            Assert.Contains("ControllerEngine:SetEnabledStateOfInstance", heard);
        }
    }
}

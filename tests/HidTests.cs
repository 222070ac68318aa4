/*
 * Tests HIDHandler against a host description that lists two HID devices, each backed by a file in
 * the host folder. The constructor fills the receiver's file with sixteen ASCII bytes and leaves
 * the keypad's empty. The tests enumerate the devices, find one by hardware ID, read its strings,
 * round-trip feature and output/input reports, and read and write the device file. Each test
 * instance makes its own TestHost, so file writes in one test do not reach another.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using IXVEVO.Vision.HW.Cntrl;
using IXVEVO.Vision.HW.SetupDI;

using Xunit;

namespace HwCntlLib.Tests
{
    public class HidTests
    {
        /// <summary>
        /// Each hid line gives a device file name, vendor and product IDs, maker, product and
        /// serial strings, and three lengths. The assertions read those lengths as input, output
        /// and feature report sizes: 8, 8 and 16 for the receiver, and 4, 2 and 0 for the keypad.
        /// </summary>
        private readonly TestHost host = new TestHost(
            "hid|receiver.dev|046D|C52B|Test Maker|Test Receiver|RCV-0001|8|8|16",
            "hid|keypad.dev|1234|0042|Keypad Maker|Test Keypad|KP-7|4|2|0");

        public HidTests()
        {
            // The files are written in the constructor body, after the host field initializer has
            // created the folder.
            File.WriteAllText(Path.Combine(host.Folder, "receiver.dev"), "0123456789ABCDEF");
            File.WriteAllText(Path.Combine(host.Folder, "keypad.dev"), string.Empty);
        }

        private static HID_DEVICE Receiver()
        {
            // The hardware ID carries the receiver's VID and PID. The interface and instance parts
            // after them are not what the lookup matches.
            return HIDHandler.FindDevice(@"HID\VID_046D&PID_C52B&MI_00\7&1F0B6A3&0&0000");
        }

        [Fact]
        public void HidDevicesAreEnumeratedWithAttributesAndCaps()
        {
            HID_DEVICE[] devices = null;

            Assert.Equal(2, HIDHandler.FindNumberDevices());
            Assert.Equal(2, HIDHandler.FindKnownHidDevices(ref devices));
            Assert.Equal(Path.Combine(host.Folder, "receiver.dev"), devices[0].DevicePath);
            Assert.Equal(0x046D, devices[0].Attributes.VendorID);
            // ProductID is a short, so 0xC52B (50475, above 32767) is compared as its wrapped
            // value, −15061.
            Assert.Equal(unchecked((short)0xC52B), devices[0].Attributes.ProductID);
            Assert.Equal(16, devices[0].Caps.FeatureReportByteLength);
            Assert.Equal(8, devices[0].InputDataLength);
            Assert.Equal(0x42, devices[1].Attributes.ProductID);
            Assert.Equal(2, devices[1].OutputDataLength);

            Guid hidGuid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");
            // The HID class GUID matches both devices. An unknown GUID matches none and leaves an
            // empty array rather than null.
            Assert.Equal(2, HIDHandler.FindKnownDevicesByGUID(ref devices, hidGuid));
            Assert.Equal(0, HIDHandler.FindKnownDevicesByGUID(ref devices, Guid.NewGuid()));
            Assert.Empty(devices);
        }

        [Fact]
        public void FindDeviceMatchesVendorAndProductIds()
        {
            Assert.Equal(Path.Combine(host.Folder, "receiver.dev"), Receiver().DevicePath);
            // The keypad's ID has no interface part and a short instance suffix, yet it still
            // resolves by VID and PID.
            HID_DEVICE keypad = HIDHandler.FindDevice(@"HID\VID_1234&PID_0042\1");
            Assert.Equal(Path.Combine(host.Folder, "keypad.dev"), keypad.DevicePath);
            // The stand-in hands out the lowest free handle, so a handle left open to the receiver
            // moves the keypad's next one.
            DLLImports.CloseHandle(keypad.HidDevice);
            Assert.Equal(keypad.HidDevice, HIDHandler.FindDevice(@"HID\VID_1234&PID_0042\1").HidDevice);

            // The PID differs from the receiver's by one. A failed lookup returns a default
            // HID_DEVICE with a null path and a zero handle.
            HID_DEVICE absent = HIDHandler.FindDevice(@"HID\VID_046D&PID_C52C\1");
            Assert.Null(absent.DevicePath);
            Assert.Equal(IntPtr.Zero, absent.HidDevice);
        }

        [Fact]
        public void DeviceStringsAreRead()
        {
            HID_DEVICE receiver = Receiver();
            Assert.Equal("Test Maker", HIDHandler.GetManufacturerString(receiver));
            Assert.Equal("Test Receiver", HIDHandler.GetProductString(receiver));
            Assert.Equal("RCV-0001", HIDHandler.GetSerialNumberString(receiver));
            // A default device with no handle gives an empty string, not null.
            Assert.Equal(string.Empty, HIDHandler.GetProductString(new HID_DEVICE()));
        }

        [Fact]
        public void FeatureReportIsSetThenRead()
        {
            HID_DEVICE receiver = Receiver();
            // Sixteen bytes, 1 to 16, fill the receiver's 16-byte feature report exactly.
            byte[] feature = Enumerable.Range(1, 16).Select(value => (byte)value).ToArray();

            Assert.True(HIDHandler.SetFeature(receiver, feature));
            Assert.Equal(feature, HIDHandler.GetFeature(receiver));
            Assert.False(HIDHandler.SetFeature(new HID_DEVICE(), feature));
        }

        [Fact]
        public void OutputReportIsSetAndInputReportReadInBothForms()
        {
            HID_DEVICE receiver = Receiver();
            // Eight bytes match the receiver's 8-byte input and output lengths.
            byte[] report = { 0x10, 0xFF, 0x81, 0x00, 0x00, 0x00, 0x01, 0x02 };

            Assert.True(HIDHandler.SetOutputReport(receiver, report));
            // The input report reads back what the output report wrote. The overload with a buffer
            // fills the caller's 8-byte array with the same bytes.
            Assert.Equal(report, HIDHandler.GetInputReport(receiver));
            byte[] input = new byte[8];
            HIDHandler.GetInputReport(receiver, input);
            Assert.Equal(report, input);

            // The overload without a report sends eight zero bytes and returns them, so the next
            // input read is all zeros as well.
            Assert.Equal(new byte[8], HIDHandler.SetOutputReport(receiver));
            Assert.Equal(new byte[8], HIDHandler.GetInputReport(receiver));
        }

        [Fact]
        public void ReadAndWriteGoThroughTheDeviceFile()
        {
            HID_DEVICE receiver = Receiver();
            byte[] read = new byte[4];

            Assert.True(HIDHandler.Read(receiver, read));
            Assert.Equal("0123", Encoding.ASCII.GetString(read));
            // The read leaves the file position at 4. The eight zero bytes overwrite "456789AB"
            // and "wxyz" then overwrites "CDEF", which gives the 16-byte content checked below.
            Assert.Equal(new byte[8], HIDHandler.Write(receiver));
            byte[] report = Encoding.ASCII.GetBytes("wxyz");
            Assert.Equal(report, HIDHandler.Write(receiver, report));
            Assert.Equal("0123\0\0\0\0\0\0\0\0wxyz", File.ReadAllText(Path.Combine(host.Folder, "receiver.dev")));
            // Reading through a default device with no handle fails instead of throwing.
            Assert.False(HIDHandler.Read(new HID_DEVICE(), read));
        }
    }
}

/*
 * Runs the library against the local machine in a fixed order and prints each result. It reads the
 * power state and SMBIOS fields through a ControllerProvider, then the same firmware data through
 * ControllerEngine.SMBIOSDiscovery.Instance, then the HID devices found. Last, it disables and
 * then re-enables one device named by IDs.
 */
using System;

using IXVEVO.Vision.HW.Cntrl;
using IXVEVO.Vision.HW.SetupDI;

namespace HwCntlLib.Example
{
    /// <summary>
    /// Calls the library as a host program does and prints what each call returns.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            ControllerProvider provider = new ControllerProvider();
            Console.WriteLine("On AC power:         " + provider.IsOnline());
            Console.WriteLine("Active power scheme: " + provider.GetActivePowerScheme());
            Console.WriteLine("System maker:        " + provider.GetSMBIOSValue("SystemInformation", "Manufacturer"));
            Console.WriteLine("BIOS version:        " + provider.GetSMBIOSValue("BIOSInformation", "BIOS Version"));

            // The firmware values here come from a static instance, not from the provider object
            // made above.
            ControllerEngine.SMBIOSDiscovery smbios = ControllerEngine.SMBIOSDiscovery.Instance;
            Console.WriteLine("UUID:                " + smbios.UUID);
            Console.WriteLine("Product:             " + smbios.ProductName + ", board " + smbios.Product + ", chassis type " + smbios.Chassis);

            HID_DEVICE[] devices = null;
            // The array is filled through the reference, and the loop below is bounded by the
            // returned count.
            int count = HIDHandler.FindKnownHidDevices(ref devices);
            Console.WriteLine("HID devices:         " + count);
            for (int index = 0; index < count; index++)
            {
                Console.WriteLine(string.Format("  {0:X4}:{1:X4} {2} ({3})", devices[index].Attributes.VendorID, devices[index].Attributes.ProductID,
                    HIDHandler.GetProductString(devices[index]), devices[index].DevicePath));
            }

            // These three properties are set before the SetEnabledState calls, and together they
            // name a single device instance.
            provider.DeviceID = @"PCI\VEN_8086&DEV_15BB";
            provider.DeviceInstanceID = @"PCI\VEN_8086&DEV_15BB&SUBSYS_8575103C&REV_10\3&11583659&0&FE";
            provider.ClassGUID = "{4d36e972-e325-11ce-bfc1-08002be10318}";
            // Disabling comes first and enabling second, so when both return true the device ends
            // as it began.
            Console.WriteLine("Disable network card: " + provider.SetEnabledState(false));
            Console.WriteLine("Enable network card:  " + provider.SetEnabledState(true));
        }
    }
}

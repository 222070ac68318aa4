/*
 * Checks how firmware tables are read, using the table and cpuinfo files that SmbiosTables writes
 * and names through environment variables. Single string fields are read through
 * ControllerProvider.GetSMBIOSValue, and decoded values through the process-wide SMBIOSDiscovery
 * instance. Every expected value is one that SmbiosTables.Build writes. A test that needs a
 * different table sets the variable itself and builds a private discovery through reflection,
 * because the shared instance keeps whatever it read first.
 */
using System;
using System.IO;
using System.Linq;

using IXVEVO.Vision.HW.Cntrl;

using Xunit;

namespace HwCntlLib.Tests
{
    public class FirmwareTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets a new provider. The
        /// field initializer runs before the constructor body, so the provider exists before Use
        /// sets the table variables.
        /// </summary>
        private readonly ControllerProvider provider = new ControllerProvider();

        public FirmwareTests()
        {
            // Use points both variables at files written once per process. Resetting them for
            // every test undoes the table variable that BaseboardProductShorterThanFourIsKept
            // changes.
            SmbiosTables.Use();
        }

        [Fact]
        public void SmbiosValueIsTheNamedStringFieldOfTheNamedTable()
        {
            Assert.Equal("Test Maker", provider.GetSMBIOSValue("SystemInformation", "Manufacturer"));
            Assert.Equal("SKU_1234", provider.GetSMBIOSValue("SystemInformation", "SKU Number"));
            // Build's default board product is "8724 Board". The read here returns the full
            // string, unlike the shortened Product property that discovery exposes.
            Assert.Equal("8724 Board", provider.GetSMBIOSValue("BaseboardInformation", "Product"));
            Assert.Equal("T70 Ver. 01.02.03", provider.GetSMBIOSValue("BIOSInformation", "BIOS Version"));
            Assert.Equal("TM16G3200", provider.GetSMBIOSValue("MemoryDevice", "Part Number"));
        }

        [Fact]
        public void SmbiosValueEdges()
        {
            // An unknown table name reads as the enum's zero value, the BIOS table.
            Assert.Equal("Test BIOS Vendor", provider.GetSMBIOSValue("NoSuchTable", "Vendor"));
            // A field whose string number is 0 names no string.
            Assert.Equal(string.Empty, provider.GetSMBIOSValue("ProcessorInformation", "Serial Number"));
            // An unknown field name gives null. A known field whose string number is 0 gives an
            // empty string instead.
            Assert.Null(provider.GetSMBIOSValue("SystemInformation", "No Such Field"));
            // No such table in the data.
            Assert.Null(provider.GetSMBIOSValue("PortableBattery", "Manufacturer"));
        }

        [Fact]
        public void DiscoveryReadsEveryHandledTable()
        {
            ControllerEngine.SMBIOSDiscovery smbios = ControllerEngine.SMBIOSDiscovery.Instance;

            Assert.Equal(SmbiosTables.Uuid, smbios.UUID);
            // The wire format is the UUID's bytes as stored in the table, with the first three
            // fields byte-reversed: 00112233 becomes 33221100, 4455 becomes 5544 and 6677 becomes
            // 7766, while 8899AABBCCDDEEFF is unchanged.
            Assert.Equal("33221100554477668899AABBCCDDEEFF", smbios.GetUUIDWireFormat());
            Assert.Equal(new[] { "Test Maker", "Test Book 840", "SBKPF", "5CG0000XYZ", "SKU_1234", "Test Family" },
                new[] { smbios.Manufacturer, smbios.ProductName, smbios.Version, smbios.SerialNumber, smbios.SKUNumber, smbios.ComputerFamily });
            // Discovery keeps only the first four characters of the baseboard product, so "8724
            // Board" becomes "8724". The next test shows that a shorter product is kept whole.
            Assert.Equal("8724", smbios.Product);
            Assert.Equal("PXXXX0000", smbios.SystemBoardCTNumber);
            // The table stores the chassis as 0x8A. 10 is that byte with its top lock bit cleared.
            Assert.Equal(10, smbios.Chassis);

            // Assert.Single fails unless the table yields exactly one processor. Build writes one
            // processor structure.
            ControllerEngine.Processor processor = Assert.Single(smbios.ProcessorInfo);
            Assert.Equal("Test Processor Maker", processor.Manufacturer);
            Assert.Equal("Test Processor Version", processor.ProcessorVersion);
            Assert.Equal("000906A4", processor.CPUStep);
            Assert.Equal(new[] { 10, 10, 100, 4800, 1800, 0xC6 },
                new[] { processor.NumOfCores, processor.EnabledCores, processor.ExternalClock, processor.MaxClockSpeed, processor.CurclockSpeed, (int)processor.FamilyID });
            // 1265 matches the digits in SmbiosTables.CpuName, which Use publishes through
            // HWCNTL_CPUINFO rather than through the table.
            Assert.Equal(1265u, processor.ModelID);
            Assert.Equal(1, smbios.ActualProccesorCount);
            Assert.Equal(1, smbios.LogicalProcessorCount);

            // Cache sizes are kilobyte counts kept as strings. The L3 cache of 12 MiB gives 12 ×
            // 1024 = 12288.
            Assert.Equal(new[] { "192" }, smbios.L1Cache);
            Assert.Equal(new[] { "1280" }, smbios.L2Cache);
            Assert.Equal(new[] { "12288" }, smbios.L3Cache);
            // The count 2 is the device count declared by the physical memory array. The table
            // holds only one memory device structure, which is why MemoryDevicesCount below is 1.
            Assert.Equal(new[] { 2u }, smbios.NumOfMemoryDevices);
            Assert.Equal(new[] { "None" }, smbios.ECC);

            ControllerEngine.Memory memory = Assert.Single(smbios.SystemMemory);
            Assert.Equal("16384", memory.Size);
            Assert.Equal("DIMM 0", memory.Location);
            Assert.Equal("DDR4", memory.Type);
            Assert.Equal(3200, memory.Speed);
            Assert.Equal(2, memory.Rank);
            Assert.Equal("Test Memory Maker", memory.Manufacturer);
            Assert.Equal("TM16G3200", memory.PartNumber);
            Assert.Equal(1, smbios.MemoryDevicesCount);

            Assert.Equal("Test BIOS Vendor", smbios.Bios.Vendor);
            Assert.Equal("T70 Ver. 01.02.03", smbios.Bios.BiosVersion);
            Assert.Equal("01/02/2026", smbios.Bios.BiosReleaseDate);
            // The ROM size byte is FFh, so the extended size of 32 MB is used, reported in
            // kilobytes as 32 × 1024 = 32768.
            Assert.Equal("32768", smbios.Bios.BiosROMSize);
            Assert.Equal(0x7F0B9880, smbios.Bios.BiosCharacteristics);
            Assert.Equal(new[] { "OEM string one", "OEM string two" }, smbios.OEMStrings.ToArray());
        }

        [Fact]
        public void BaseboardProductShorterThanFourIsKept()
        {
            // Reading Instance first makes sure the shared discovery is built from the default
            // table before the variable is changed.
            Assert.Equal("8724", ControllerEngine.SMBIOSDiscovery.Instance.Product);
            string table = Path.GetTempFileName();
            File.WriteAllBytes(table, SmbiosTables.Build("87"));
            // The temporary table stays set until the next test's constructor calls Use again.
            Environment.SetEnvironmentVariable("HWCNTL_SMBIOS_TABLE", table);

            // A discovery of its own, on this table: the shared instance is built once per process.
            object smbios = Activator.CreateInstance(typeof(ControllerEngine.SMBIOSDiscovery), true);
            // A two-character product is returned as is, with no padding or truncation.
            Assert.Equal("87", ((ControllerEngine.SMBIOSDiscovery)smbios).Product);
        }

        [Fact]
        public void FamilyChecksMatchNothingHere()
        {
            // Their comparison texts are hidden string-table entries, which match no firmware value.
            Assert.False(provider.IsFamilyConsumer());
            Assert.False(provider.IsHPManufactured());
        }
    }
}

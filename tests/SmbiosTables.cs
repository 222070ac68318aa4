using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace HwCntlLib.Tests
{
    /// <summary>
    /// Writes a raw SMBIOS table file (structures as the firmware lays them out) and a cpuinfo file,
    /// and points the WMI stand-in at them.
    /// </summary>
    public static class SmbiosTables
    {
        public const string Uuid = "00112233-4455-6677-8899-AABBCCDDEEFF";
        public const string CpuName = "Test CPU i7-1265U";

        private static readonly Lazy<string> folder = new Lazy<string>(Write);

        public static void Use()
        {
            Environment.SetEnvironmentVariable("HWCNTL_SMBIOS_TABLE", Path.Combine(folder.Value, "smbios.bin"));
            Environment.SetEnvironmentVariable("HWCNTL_CPUINFO", Path.Combine(folder.Value, "cpuinfo"));
        }

        private static string Write()
        {
            string path = Path.Combine(Path.GetTempPath(), "hwcntl-smbios-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            File.WriteAllBytes(Path.Combine(path, "smbios.bin"), Build());
            File.WriteAllText(Path.Combine(path, "cpuinfo"), "processor\t: 0\nmodel name\t: " + CpuName + "\n");
            return path;
        }

        public static byte[] Build(string boardProduct = "8724 Board")
        {
            List<byte> data = new List<byte>();
            // BIOS: vendor, version, starting segment, release date, ROM size (FFh: extended, 32 MB), characteristics.
            Add(data, 0, Bytes(1, 2, 0x00, 0xE0, 3, 0xFF, 0x80, 0x98, 0x0B, 0x7F, 0, 0, 0, 0, 0x03, 0x0D, 0x01, 0x02, 0xFF, 0xFF, 0x20, 0x00),
                "Test BIOS Vendor", "T70 Ver. 01.02.03", "01/02/2026");
            // System: strings, UUID (first three fields little-endian), wake-up type, SKU, family.
            Add(data, 1, Bytes(1, 2, 3, 4, 0x33, 0x22, 0x11, 0x00, 0x55, 0x44, 0x77, 0x66, 0x88, 0x99, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xFF, 6, 5, 6),
                "Test Maker", "Test Book 840", "SBKPF", "5CG0000XYZ", "SKU_1234", "Test Family");
            // Baseboard: maker, product, version, serial, asset tag, features, location, chassis, type, no handles.
            Add(data, 2, Bytes(1, 2, 3, 4, 5, 0x09, 6, 0x03, 0x00, 0x0A, 0), "Test Maker", boardProduct, "KBC 01", "PXXXX0000", "Board Tag", "Main");
            // Chassis: locked notebook (0x8A).
            Add(data, 3, Bytes(1, 0x8A, 2, 3, 4, 3, 3, 3, 3, 0, 0, 0, 0, 0, 1, 0, 0), "Test Maker", "Chassis V1", "CSN0001", "Chassis Tag");
            // Processor: socket, central, family 0xC6, maker, ID, version, voltage, clocks 100/4800/1800,
            // populated and enabled, L1/L2/L3 handles, serial, asset, part, 10 cores, 10 enabled, 12 threads.
            Add(data, 4, Bytes(1, 3, 0xC6, 2, 0xA4, 0x06, 0x09, 0x00, 0xFF, 0xFB, 0xEB, 0xBF, 3, 0x8B, 100, 0, 0xC0, 0x12, 0x08, 0x07, 0x41, 0x01,
                0, 0x10, 0, 0x11, 0, 0x12, 0, 0, 0, 10, 10, 12, 0xEC, 0x00, 0xC6, 0x00, 10, 0, 10, 0, 12, 0),
                "CPU0", "Test Processor Maker", "Test Processor Version");
            // Caches: L1 192K, L2 1280K, L3 12 MiB (64K granularity).
            Add(data, 7, Bytes(1, 0x80, 0x01, 0xC0, 0x00, 0xC0, 0x00, 0x20, 0, 0x20, 0, 0, 4, 3, 8), "L1 Cache");
            Add(data, 7, Bytes(1, 0x81, 0x01, 0x00, 0x05, 0x00, 0x05, 0x20, 0, 0x20, 0, 0, 5, 5, 7), "L2 Cache");
            Add(data, 7, Bytes(1, 0x82, 0x01, 0xC0, 0x80, 0xC0, 0x80, 0x20, 0, 0x20, 0, 0, 6, 5, 9), "L3 Cache");
            // Physical memory array: system board, system memory, no ECC (3), 64 GiB, 2 devices.
            Add(data, 16, Bytes(3, 3, 3, 0x00, 0x00, 0x00, 0x04, 0xFE, 0xFF, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0));
            // Memory device: 16384 MB, locator "DIMM 0", type DDR4 (1Ah), speed 3200, maker, serial, asset, part, rank 2.
            Add(data, 17, Bytes(0x00, 0x10, 0xFE, 0xFF, 64, 0, 64, 0, 0x00, 0x40, 0x0D, 0, 1, 2, 0x1A, 0x80, 0x00, 0x80, 0x0C, 3, 4, 5, 6, 2,
                0, 0, 0, 0, 0x80, 0x0C, 0xB0, 0x04, 0xB0, 0x04, 0xB0, 0x04),
                "DIMM 0", "BANK 0", "Test Memory Maker", "M0001", "Mem Tag", "TM16G3200");
            Add(data, 11, Bytes(2), "OEM string one", "OEM string two");
            Add(data, 127, Bytes());
            return data.ToArray();
        }

        private static byte[] Bytes(params int[] values)
        {
            return values.Select(value => (byte)value).ToArray();
        }

        private static void Add(List<byte> data, int type, byte[] formatted, params string[] strings)
        {
            int handle = data.Count;
            data.AddRange(new[] { (byte)type, (byte)(4 + formatted.Length), (byte)handle, (byte)(handle >> 8) });
            data.AddRange(formatted);
            foreach (string text in strings)
            {
                data.AddRange(Encoding.ASCII.GetBytes(text));
                data.Add(0);
            }
            if (strings.Length == 0)
            {
                data.Add(0);
            }
            data.Add(0);
        }
    }
}

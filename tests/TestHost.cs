using System;
using System.IO;

namespace HwCntlLib.Tests
{
    /// <summary>
    /// A host description for the stand-in of the Windows system libraries, written to a new folder
    /// and named by HWCNTL_HOST.
    /// </summary>
    public sealed class TestHost
    {
        public TestHost(params string[] lines)
        {
            Folder = Path.Combine(Path.GetTempPath(), "hwcntl-host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            DescriptionFile = Path.Combine(Folder, "host.txt");
            File.WriteAllLines(DescriptionFile, lines);
            Environment.SetEnvironmentVariable("HWCNTL_HOST", DescriptionFile);
        }

        public string Folder { get; }

        public string DescriptionFile { get; }

        public string Text => File.ReadAllText(DescriptionFile);
    }
}

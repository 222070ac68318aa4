/*
 * Checks that the log file name and severity set through a ControllerProvider also reach the
 * shared logger held by ControllerData. It also checks that the severity decides which
 * IsHPManufactured messages are written. The steps build on each other, so each assertion depends
 * on the settings made just before it.
 */
using System.IO;

using IXVEVO.Vision.HW.Cntrl;
using IXVEVO.Vision.Utils.Logging;

using Xunit;

namespace HwCntlLib.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LogSettingsReachBothLoggersAndTheSeverityFiltersMessages()
        {
            SmbiosTables.Use();
            string firstFile = Path.GetTempFileName();
            string secondFile = Path.GetTempFileName();
            // The shared logger is taken before the provider exists, so the assertions show that
            // the provider changes this same object.
            ILogger shared = ControllerData.GetInstance().LogOut;

            ControllerProvider provider = new ControllerProvider(firstFile);
            Assert.Equal(firstFile, provider.GetLogFileName());
            Assert.Equal(firstFile, shared.GetLogFileName());
            // A new provider starts at LogType.O and reports it as an int.
            Assert.Equal((int)LogType.O, provider.SystemSeverityLevel());
            Assert.Equal(LogType.O, shared.SystemSeverityLevel());

            // Errors only: IsHPManufactured's error lands, its normal messages do not.
            provider.SetLogSeverity(0);
            Assert.Equal(0, (int)shared.SystemSeverityLevel());
            provider.IsHPManufactured();
            string log = File.ReadAllText(firstFile);
            // At severity 0 the error entry is written and the normal entry is not.
            Assert.Contains("Text218", log);
            Assert.DoesNotContain("Text219", log);

            provider.SetLogFileName(secondFile);
            provider.SetLogSeverity(1);
            Assert.Equal(secondFile, provider.GetLogFileName());
            Assert.Equal(secondFile, shared.GetLogFileName());
            Assert.Equal(1, (int)shared.SystemSeverityLevel());
            provider.IsHPManufactured();
            Assert.Contains("Text219", File.ReadAllText(secondFile));
            // After the file is switched, new entries go only to the second file.
            Assert.DoesNotContain("Text219", File.ReadAllText(firstFile));
        }
    }
}

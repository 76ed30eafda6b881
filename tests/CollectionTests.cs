using System;
using System.IO;
using CSWinDiag;
using Xunit;

namespace CSWinDiag.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void MainWritesEverySectionInOrderThenMSInfoAndTheEndStamp()
        {
            TestFolders.UseNewFolder();

            Program.Main();

            string report = File.ReadAllText(GlobalConstants.basicInfoFilePath);
            Assert.StartsWith("***CSWINDIAG v1.8***" + Environment.NewLine + "Start Date/Time Stamp", report);
            Assert.Contains("Current user: ", report);
            int position = 0;
            // Each search starts where the previous section was found, so a section that is
            // missing or comes earlier gives -1. "18] WINDOWS" and "18] SENSOR" tell the two [18]
            // headers apart.
            foreach (string section in new[] { "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12", "13", "14", "15", "16", "17", "18] WINDOWS", "18] SENSOR", "19" })
            {
                position = report.IndexOf("***[" + section, position);
                Assert.True(position >= 0, "section [" + section + "] missing or out of order");
            }
            // The msinfo32 command must come after the last section header.
            Assert.Contains("msinfo32.exe /report " + GlobalConstants.msinfo32FilePath, report.Substring(position));
            // The msinfo32 output file must not remain after Main returns.
            Assert.False(File.Exists(GlobalConstants.msinfo32FilePath));
            // The report's last line must start with the end stamp.
            Assert.StartsWith("End Date/Time Stamp", report.Substring(report.LastIndexOf(Environment.NewLine) + Environment.NewLine.Length));
            Assert.True(File.Exists(GlobalConstants.miscFileDump + "\\Csagent.reg"));
            Assert.True(File.Exists(GlobalConstants.miscFileDump + "\\WinSystemEventLogs.evtx"));
        }

        [Fact]
        public void CopyMembersCollectFoundLogsAndSkipMissingFolders()
        {
            TestFolders.UseNewFolder();
            Directory.CreateDirectory(GlobalConstants.csCrashDumpDirectory);
            File.WriteAllText(GlobalConstants.csCrashDumpDirectory + "\\sensor.dmp", "dump");
            File.WriteAllText(GlobalConstants.csCrashDumpDirectory + "\\notes.txt", "not a dump");
            Directory.CreateDirectory(GlobalConstants.sysTempDirectory);
            File.WriteAllText(GlobalConstants.sysTempDirectory + "\\setup1.log", "setup");
            SystemFiles systemFiles = new SystemFiles();

            systemFiles.CopyCSCrashDumps();
            systemFiles.CopyWinTempSetupLogs();
            systemFiles.CopyCSLedgerLogs();

            // Only sensor.dmp is expected in the copy. notes.txt in the same folder must be left
            // behind.
            Assert.Equal(new[] { "sensor.dmp" }, Array.ConvertAll(Directory.GetFiles(GlobalConstants.miscFileDump + "\\crashdumps"), Path.GetFileName));
            Assert.Equal("setup", File.ReadAllText(GlobalConstants.miscFileDump + "\\" + Environment.MachineName + "_WinTempSetupLogs\\setup1.log"));
            // The ledger target folder must exist, and be empty, even though no ledger source
            // folder was created.
            Assert.Empty(Directory.GetFiles(GlobalConstants.miscFileDump + "\\" + Environment.MachineName + "_CSLedgerLogs"));
        }

        [Fact]
        public void SensorEventsAreWrittenAppendedUnderTheirHeaderAndDeleted()
        {
            TestFolders.UseNewFolder();
            string sensorEventsFile = GlobalConstants.cswdTempPath + "\\" + Environment.MachineName + "_SensorEvents.txt";
            SystemFiles systemFiles = new SystemFiles();

            systemFiles.ExportSensorEventLogs();
            Assert.True(File.Exists(sensorEventsFile));
            systemFiles.AddSensorEventLogEventsToBasicInfo();

            // The report must hold exactly the header and the command line, and no event text.
            Assert.Equal(new[] { "***[18] SENSOR EVENTS (Max 200 Events)***", "wevtutil.exe qe MeldeTor /c:200 /rd:true /f:text" }, File.ReadAllLines(GlobalConstants.basicInfoFilePath));
            // The temporary export must be deleted once it has been appended.
            Assert.False(File.Exists(sensorEventsFile));
        }
    }
}

using System;
using System.IO;
using System.Threading;

namespace CSWinDiag
{
    /// <summary>
    /// Runs one whole collection: the support report, the sensor events, the log copies and
    /// exports, and last the msinfo32 data.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            Directory.CreateDirectory(GlobalConstants.cswdTempPath);
            Directory.CreateDirectory(GlobalConstants.miscFileDump);
            SystemFiles systemFiles = new SystemFiles();

            // msinfo32 can take minutes, so it runs on its own thread while everything else is
            // collected, and is only waited for before its data is added to the report.
            Thread msInfo32Thread = new Thread(systemFiles.GetMSInfo32);
            msInfo32Thread.Start();

            Console.WriteLine("Collecting support data:");
            new CollateSensorInfo().WriteToFile_SensorInfo();
            systemFiles.ExportSensorEventLogs();
            systemFiles.AddSensorEventLogEventsToBasicInfo();

            Console.WriteLine(" - logs, registry exports and event logs...");
            systemFiles.CopyCSCrashDumps();
            systemFiles.CopyCSCustomSetupLog();
            systemFiles.CopyCSFirewallLogs();
            systemFiles.CopyCSLedgerLogs();
            systemFiles.CopyCSUserAppDataTempLogs();
            systemFiles.CopyUserTempSetupLogs();
            systemFiles.CopyCSWinTempLogs();
            systemFiles.CopyWinTempSetupLogs();
            systemFiles.CopyWinSetupAPILogs();
            systemFiles.exportCSDeviceControlSupportTroubleshootingData();
            systemFiles.exportCSDeviceControlSupportShowrules();
            systemFiles.exportMiscFiles();
            systemFiles.exportInstallerData();
            systemFiles.ExportWinAppLogs();
            systemFiles.ExportWinSysLogs();

            Console.WriteLine(" - waiting for msinfo32...");
            msInfo32Thread.Join();
            systemFiles.AddMSInfoToBasicInfo();

            Console.WriteLine("Output: " + GlobalConstants.cswdTempPath);
        }
    }
}

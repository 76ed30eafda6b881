using System;
using System.IO;

namespace CSWinDiag
{
    /// <summary>
    /// The folders, output paths and cloud endpoints that every part of the tool reads. They are
    /// fields, not constants, so they can be pointed at another folder before a run.
    /// </summary>
    public static class GlobalConstants
    {
        // The Windows folders come from the environment, which names them on every Windows host.
        public static string sys32Directory = Environment.GetEnvironmentVariable("SystemRoot") + "\\System32";
        public static string sysTempDirectory = Environment.GetEnvironmentVariable("SystemRoot") + "\\Temp";
        public static string programFiles = Environment.GetEnvironmentVariable("ProgramFiles");

        // All output of one run goes into this folder, named by machine so several hosts' output
        // can be gathered in one place.
        public static string cswdTempPath = Path.Combine(Path.GetTempPath(), "Security");
        public static string basicInfoFilePath = cswdTempPath + "\\" + Environment.MachineName + "_BasicInfo.txt";
        public static string miscFileDump = cswdTempPath + "\\" + Environment.MachineName + "_MiscFiles";
        public static string sensorUserAppDataTemp = miscFileDump + "\\" + Environment.MachineName + "_UserAppDataTemp";
        public static string msinfo32FilePath = cswdTempPath + "\\" + Environment.MachineName + "_msinfo32.txt";
        // The same file as msinfo32FilePath, quoted so msinfo32's command line keeps it whole.
        public static string msInfo32CmdLnExportPath = "\"" + msinfo32FilePath + "\"";
        public static string csCrashDumpDirectory = sys32Directory + @"\drivers\CrowdStrike\CrashDumps";

        public static string CustomerCID = new SensorHealthBasics().GetCID();

        // Each cloud is reached on port 443 through its main endpoint and its LFO endpoint.
        public static string CSCommercialCloud = "commercial.telemetry.example";
        public static string CSCommercialCloudLFO = "lfo.commercial.telemetry.example";
        public static string CSCommercial2Cloud = "commercial2.telemetry.example";
        public static string CSCommercial2CloudLFO = "lfo.commercial2.telemetry.example";
        public static string CSGov1Cloud = "gov1.telemetry.example";
        public static string CSGov1CloudLFO = "lfo.gov1.telemetry.example";
        public static string CSGov2Cloud = "gov2.telemetry.example";
        public static string CSGov2CloudLFO = "lfo.gov2.telemetry.example";
        public static string CSEUCloud = "eu.telemetry.example";
        public static string CSEUCloudLFO = "lfo.eu.telemetry.example";
    }
}

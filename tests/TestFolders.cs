using System;
using System.IO;
using CSWinDiag;
using Xunit;

// The tests share GlobalConstants and the registry, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CSWinDiag.Tests
{
    static class TestFolders
    {
        public static readonly string StubSystem32 = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "Windows", "System32"));

        /// <summary>
        /// Points the tool's output and Windows folders into a new temporary folder, with the
        /// System32 stand-in for Windows' tools, and returns that folder.
        /// </summary>
        public static string UseNewFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "SecurityTests", Guid.NewGuid().ToString("N"));
            GlobalConstants.cswdTempPath = root + "\\out";
            GlobalConstants.basicInfoFilePath = GlobalConstants.cswdTempPath + "\\" + Environment.MachineName + "_BasicInfo.txt";
            GlobalConstants.miscFileDump = GlobalConstants.cswdTempPath + "\\misc";
            GlobalConstants.sensorUserAppDataTemp = GlobalConstants.miscFileDump + "\\appdatatemp";
            GlobalConstants.msinfo32FilePath = GlobalConstants.cswdTempPath + "\\msinfo32.txt";
            GlobalConstants.msInfo32CmdLnExportPath = "\"" + GlobalConstants.msinfo32FilePath + "\"";
            GlobalConstants.sys32Directory = StubSystem32;
            GlobalConstants.sysTempDirectory = root + "\\Temp";
            GlobalConstants.programFiles = root + "\\Program Files";
            GlobalConstants.csCrashDumpDirectory = root + "\\CrashDumps";
            Directory.CreateDirectory(GlobalConstants.cswdTempPath);
            return root;
        }
    }
}

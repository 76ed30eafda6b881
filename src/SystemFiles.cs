/*
 * Collects diagnostic material into per-machine folders and a shared report file. Most methods
 * copy top-level files that match a wildcard from a system, temp or sensor folder into a folder
 * under GlobalConstants.miscFileDump, GlobalConstants.cswdTempPath or
 * GlobalConstants.sensorUserAppDataTemp, replacing same-named copies. The export methods run
 * reg.exe, netsh.exe, wevtutil.exe, msinfo32.exe or the device-control support tool, and wait for
 * each process to exit. ExportSensorEventLogs writes <cswdTempPath>\<machine>_SensorEvents.txt,
 * and AddSensorEventLogEventsToBasicInfo later appends that file to
 * GlobalConstants.basicInfoFilePath and deletes it, so the export must run first. Most methods
 * catch and discard every exception, so one failed step doesn't stop the steps that follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Microsoft.Win32;
using System.Diagnostics;

namespace CSWinDiag
{
    /// <summary>
    /// Holds no fields. Each method builds its paths from GlobalConstants and Environment, so the
    /// methods can be called in any order except where one reads a file that another writes.
    /// </summary>
    public class SystemFiles
    {
        /// <summary>
        /// Appends section [19] to the report: a header, then either the lines of msinfo32FilePath
        /// or a one-line placeholder, then an end stamp. The stamp is written on both paths, so it
        /// follows the MSINFO section whether or not the data was there. Only an exception skips
        /// it.
        /// </summary>
        public void AddMSInfoToBasicInfo()
        {
            //This task relies on there being a MSInfo32.exe task running to write out msinfo32 data to file.  The notify task collects that data and writes it to basic info
            //from the minute the notify task started until its complete.  It should collect most of it.
            try
            {
                string msinfoDataHeader = "***[19] MSINFO32 DATA GATHER***" + Environment.NewLine;
                // AppendAllText creates basicInfoFilePath if it doesn't exist yet, so this header
                // can be the first text in the file.
                File.AppendAllText(GlobalConstants.basicInfoFilePath, msinfoDataHeader);

                if (File.Exists(GlobalConstants.msinfo32FilePath))
                {
                    // ReadAllLines loads the whole file into memory before any line is appended.
                    string[] msinfodata = File.ReadAllLines(GlobalConstants.msinfo32FilePath);
                    // AppendAllLines writes a newline after every line, so the report stays
                    // line-aligned for whatever is appended next.
                    File.AppendAllLines(GlobalConstants.basicInfoFilePath, msinfodata);
                    // The file is deleted once its text is in the report, so a second call finds
                    // nothing and writes the placeholder instead of repeating the data.
                    File.Delete(GlobalConstants.msinfo32FilePath);
                }
                else
                {
                    File.AppendAllText(GlobalConstants.basicInfoFilePath, "MSINFO data doesn't exist. Maybe the user clicked cancel when it was running -or- some other issue exists." + Environment.NewLine);
                    
                }
                // Both stamps use the current culture's DateTime.ToString format, so the field
                // order on a given machine follows that culture's date pattern.
                string endDateTimeNow = "End Date/Time Stamp (D/M/Y H:M:S) " + DateTime.Now.ToString() + " (local)  /  " + DateTime.UtcNow.ToString() + " (UTC)";
                // The leading NewLine, added after text that already ends in a newline, leaves one
                // blank line before the stamp. No newline follows the stamp.
                File.AppendAllText(GlobalConstants.basicInfoFilePath, Environment.NewLine + endDateTimeNow);
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Appends section [18] to the report: the sensor event text written by
        /// ExportSensorEventLogs, or a placeholder if that file is absent. The file is then
        /// deleted, so it is consumed once.
        /// </summary>
        public void AddSensorEventLogEventsToBasicInfo()
        {
            try
            {
                // The 200 in the header matches the /c:200 count that ExportSensorEventLogs passes
                // to wevtutil.
                string sensorEventsHeader = "***[18] SENSOR EVENTS (Max 200 Events)***" + Environment.NewLine;
                File.AppendAllText(GlobalConstants.basicInfoFilePath, sensorEventsHeader);

                // The path is built the same way as at the end of ExportSensorEventLogs. For a
                // machine named PC01 it is <cswdTempPath>\PC01_SensorEvents.txt. Both places must
                // stay in step or this branch never finds the file.
                if (File.Exists(GlobalConstants.cswdTempPath+ "\\" + Environment.MachineName + "_SensorEvents.txt"))
                {
                    string[] sensorEventData = File.ReadAllLines(GlobalConstants.cswdTempPath + "\\" + Environment.MachineName + "_SensorEvents.txt");
                    File.AppendAllLines(GlobalConstants.basicInfoFilePath, sensorEventData);
                    // Deleting after the append means a failed append leaves the file in place,
                    // because the exception jumps to the catch before this line runs.
                    File.Delete(GlobalConstants.cswdTempPath + "\\" + Environment.MachineName + "_SensorEvents.txt");
                }
                else
                {
                    File.AppendAllText(GlobalConstants.basicInfoFilePath, "SensorEvents data doesn't exist."+ Environment.NewLine);

                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Copies every .dmp file from csCrashDumpDirectory into &lt;miscFileDump&gt;\crashdumps
        /// and replaces copies left by earlier runs.
        /// </summary>
        public void CopyCSCrashDumps()
        {
            try
            {
                // miscFileDump is created even when there are no dumps. The crashdumps subfolder
                // is created only when the source folder exists.
                Directory.CreateDirectory(GlobalConstants.miscFileDump);
                string destDirCSCrashDumps = GlobalConstants.miscFileDump + "\\crashdumps";
                string file = "*.dmp";
                string sourceDirCSCrashDumps = GlobalConstants.csCrashDumpDirectory;
                // sourceFile and destFile hold pattern paths only. The loop below rebuilds
                // destFile for each real file.
                string sourceFile = System.IO.Path.Combine(sourceDirCSCrashDumps, file);
                string destFile = System.IO.Path.Combine(destDirCSCrashDumps, file);

                if (Directory.Exists(sourceDirCSCrashDumps))
                {
                    Directory.CreateDirectory(destDirCSCrashDumps);
                    // The search covers only the top level of the folder. A three-character
                    // extension pattern such as *.dmp also matches longer extensions that begin
                    // with dmp.
                    var filePaths = Directory.GetFiles(sourceDirCSCrashDumps, file);
                    foreach (string filePath in filePaths)
                    {
                        file = System.IO.Path.GetFileName(filePath);
                        destFile = System.IO.Path.Combine(destDirCSCrashDumps, file);

                        // A copy that throws ends the whole loop through the outer catch, so files
                        // listed after it are not copied.
                        File.Copy(filePath, destFile, true);
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Reads the LastBundleLog value under HKLM\SOFTWARE\&lt;vendor&gt;\Setup and copies every
        /// file in that log's folder whose name starts with the log's base name. Each copy goes to
        /// sensorUserAppDataTemp with a LastBundleLog_ prefix.
        /// </summary>
        public void CopyCSCustomSetupLog()
        {
            try
            {
                string path = @"SOFTWARE\CrowdStrike\Setup";
                // The key is opened once and closed when the using block ends. The null test
                // guards against a missing Setup key.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, false))
                {
                    if (key != null)
                    {
                        // Returns without copying when the Setup key has no LastBundleLog value.
                        if (key.GetValueNames().Contains("LastBundleLog"))
                        {
                            string regValueLogDestination = key.GetValue("LastBundleLog").ToString();

                            //Remove any file extension in the fileName to enable a long wild card for search all files in CSBundles_Log directory with same base filename.
                            //  This will enable the collection of logs that are rotated
                            //   For example C:\Windows\Temp\CSBundle_INSTALL_8mvbs.log has logs archived with number, they also might be .txt.  Searching only the .log file will not capture.
                            string fileName = Path.GetFileName(regValueLogDestination);
                            // Cuts at the last dot, so "setup_ab.1.log" becomes "setup_ab.1". A
                            // name with no dot gives LastIndexOf -1, Remove throws, and the outer
                            // catch ends the method with nothing copied.
                            string fileNameNoExtension = fileName.Remove(fileName.LastIndexOf("."));

                            //Check if Custom bundlelog file exist before copying it.
                            if (File.Exists(regValueLogDestination))
                            {
                                // The destination is created only after the logged file is
                                // confirmed to exist.
                                Directory.CreateDirectory(GlobalConstants.sensorUserAppDataTemp);

                                string destDirCSInstallCustom = GlobalConstants.sensorUserAppDataTemp;
                                string filePatternToCollect = fileNameNoExtension + "*" + ".*";
                                string sourceDirCSInstallCustom = Path.GetDirectoryName(regValueLogDestination);
                                string sourceFile = Path.Combine(sourceDirCSInstallCustom, filePatternToCollect);
                                // sourceFile and destFile built here hold only the pattern form.
                                // The loop below replaces destFile for each match.
                                string destFile = Path.Combine(destDirCSInstallCustom, "LastBundleLog_" + filePatternToCollect);


                                if (Directory.Exists(sourceDirCSInstallCustom))
                                {
                                    // The search pattern is base name plus "*". With base
                                    // "setup_ab.1", it matches "setup_ab.1.log",
                                    // "setup_ab.1.log.2" and also "setup_ab.12.txt".
                                    var filePaths = Directory.GetFiles(sourceDirCSInstallCustom, fileNameNoExtension + "*");
                                    foreach (string filePath in filePaths)
                                    {
                                        filePatternToCollect = Path.GetFileName(filePath);
                                        // The prefix keeps these copies apart from the files that
                                        // CopyCSUserAppDataTempLogs copies into the same folder
                                        // under their own names. Without it, a same-named file
                                        // from either method would overwrite the other.
                                        destFile = Path.Combine(destDirCSInstallCustom, "LastBundleLog_" + filePatternToCollect);

                                        File.Copy(filePath, destFile, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies the firewall log and its rotated siblings (hbfw.log, hbfw.log.1 and so on) from
        /// the driver folder under System32 into
        /// &lt;miscFileDump&gt;\&lt;machine&gt;_CSFirewallLogs.
        /// </summary>
        public void CopyCSFirewallLogs()
        {
            try
            {
                // The destination is created before the source is checked, so an empty folder
                // remains when there is no driver folder.
                Directory.CreateDirectory(GlobalConstants.miscFileDump + "\\" + Environment.MachineName + "_CSFirewallLogs");
                string destDirCSFirewallLogs = GlobalConstants.miscFileDump + "\\" + Environment.MachineName + "_CSFirewallLogs";

                string file = "hbfw.log*";
                string sourceDirCSFirewallLogs = GlobalConstants.sys32Directory + @"\drivers\CrowdStrike";
                string sourceFile = System.IO.Path.Combine(sourceDirCSFirewallLogs, file);
                string destFile = System.IO.Path.Combine(destDirCSFirewallLogs, file);

                if (Directory.Exists(sourceDirCSFirewallLogs))
                {
                    // Copy all files in the Drivers\Crowdstrike folder to destination directory
                    var filePaths = Directory.GetFiles(sourceDirCSFirewallLogs, file);
                    foreach (string filePath in filePaths)
                    {
                        file = System.IO.Path.GetFileName(filePath);
                        destFile = System.IO.Path.Combine(destDirCSFirewallLogs, file);
                        // A file held open by its writer fails alone; the other files are still copied.
                        try { File.Copy(filePath, destFile, true); } catch { }
                    }
                }
            }
            catch
            {
            }
        }




        /// <summary>
        /// Copies files whose names start with LOG from the Ledger database folder under
        /// programFiles into &lt;miscFileDump&gt;\&lt;machine&gt;_CSLedgerLogs. Windows matching
        /// ignores case, so "log" and "LOG.old" match too.
        /// </summary>
        public void CopyCSLedgerLogs()
        {
            try
            {
                //687B-Create directory if doesn't exist
                Directory.CreateDirectory(GlobalConstants.miscFileDump + "\\" + Environment.MachineName + "_CSLedgerLogs");
                string destDirLedger = GlobalConstants.miscFileDump + "\\" + Environment.MachineName + "_CSLedgerLogs";

                string file = "LOG*";
                // The source is only read. Each copy is made with overwrite on, so repeated runs
                // replace earlier copies.
                string sourceDirctory = GlobalConstants.programFiles + @"\CrowdStrike\Extensibility\Ledger\Data\Database";
                string sourceFile = System.IO.Path.Combine(sourceDirctory, file);
                string destFile = System.IO.Path.Combine(destDirLedger, file);

                if (Directory.Exists(sourceDirctory))
                {
                    //Copy all files in the sourceDirctory folder to destination directory.
                    //Using array [] in case there are more than logfiles. i.e. json
                    var filePaths = Directory.GetFiles(sourceDirctory, file);

                    foreach (string filePath in filePaths)
                    {
                        file = System.IO.Path.GetFileName(filePath);
                        destFile = System.IO.Path.Combine(destDirLedger, file);
                        // A file held open by its writer fails alone; the other files are still copied.
                        try { File.Copy(filePath, destFile, true); } catch { }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies files whose names start with the pattern below from the temp folder of the
        /// account running this process into sensorUserAppDataTemp, keeping their names.
        /// </summary>
        public void CopyCSUserAppDataTempLogs()
        {
            try
            {
                //Copy files from C:\Users\<username>\AppData\Local\Temp\*crowdstrike*  Copy to AppDataTemp directory

                Directory.CreateDirectory(GlobalConstants.sensorUserAppDataTemp);

                string destDirCSUserAppDataTempLogs = GlobalConstants.sensorUserAppDataTemp;

                string file = @"crowdstrike*";
                // GetTempPath follows the TMP and TEMP variables of the current process, so an
                // elevated or service run reads that account's temp folder, not the signed-in
                // user's.
                string sourceDirCSUserAppDataTempLogs = System.IO.Path.GetTempPath();
                string sourceFile = System.IO.Path.Combine(sourceDirCSUserAppDataTempLogs, file);
                string destFile = System.IO.Path.Combine(destDirCSUserAppDataTempLogs, file);

                if (Directory.Exists(sourceDirCSUserAppDataTempLogs))
                {
                    // Only the top level of the temp folder is searched. Subfolders are not
                    // visited.
                    var filePaths = Directory.GetFiles(sourceDirCSUserAppDataTempLogs, file);
                    foreach (string filePath in filePaths)
                    {
                        file = System.IO.Path.GetFileName(filePath);
                        destFile = System.IO.Path.Combine(destDirCSUserAppDataTempLogs, file);
                        // Unlike the firewall and ledger copies, a single failed copy here ends
                        // the loop through the outer catch.
                        File.Copy(filePath, destFile, true);   // Copy the file
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Copies setup*.log from the current account's temp folder into
        /// &lt;miscFileDump&gt;\&lt;machine&gt;_UserTempSetupLogs.
        /// </summary>
        public void CopyUserTempSetupLogs()
        {
            try
            {
                //Copy user temp install logs/setup*.log

                Directory.CreateDirectory(GlobalConstants.miscFileDump + "\\" + Environment.MachineName + "_UserTempSetupLogs");
                string destDirCSUserTempSetupLogs = GlobalConstants.miscFileDump + "\\" + Environment.MachineName + "_UserTempSetupLogs";

                string file = "setup*.log";
                string sourceDirCSUserTempSetupLogs = System.IO.Path.GetTempPath();
                string sourceFile = System.IO.Path.Combine(sourceDirCSUserTempSetupLogs, file);
                string destFile = System.IO.Path.Combine(destDirCSUserTempSetupLogs, file);

                if (Directory.Exists(sourceDirCSUserTempSetupLogs))
                {
                    // The pattern matches names that begin with setup and end in .log, such as
                    // setup.log or setup_x64.log.
                    var filePaths = Directory.GetFiles(sourceDirCSUserTempSetupLogs, file);
                    foreach (string filePath in filePaths)
                    {
                        file = System.IO.Path.GetFileName(filePath);
                        destFile = System.IO.Path.Combine(destDirCSUserTempSetupLogs, file);
                        // A failed copy ends the loop and the method through the outer catch.
                        File.Copy(filePath, destFile, true);   // Copy the file
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies files whose names start with the pattern below from &lt;Windows&gt;\temp into
        /// &lt;cswdTempPath&gt;\&lt;machine&gt;_Sensor-WinTempLogs. This destination lies under
        /// cswdTempPath, not miscFileDump.
        /// </summary>
        public void CopyCSWinTempLogs()
        {
            try
            {
                //Copy windows temp falcon install logs crowdstrike*
                Directory.CreateDirectory(GlobalConstants.cswdTempPath + "\\" + Environment.MachineName + "_Sensor-WinTempLogs");
                string destDirCSWinTempLogs = GlobalConstants.cswdTempPath + "\\" + Environment.MachineName + "_Sensor-WinTempLogs";

                string file = "crowdstrike*";
                // GetFolderPath(Windows) yields the system's Windows folder, so the result doesn't
                // depend on the user's temp settings.
                string sourceDirCSWinTempLogs = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows) + @"\temp";
                string sourceFile = System.IO.Path.Combine(sourceDirCSWinTempLogs, file);
                string destFile = System.IO.Path.Combine(destDirCSWinTempLogs, file);

                if (Directory.Exists(sourceDirCSWinTempLogs))
                {
                    var filePaths = Directory.GetFiles(sourceDirCSWinTempLogs, file);
                    foreach (string filePath in filePaths)
                    {
                        file = System.IO.Path.GetFileName(filePath);
                        destFile = System.IO.Path.Combine(destDirCSWinTempLogs, file);
                        // An existing copy with the same name is replaced. An exception stops the
                        // remaining copies.
                        File.Copy(filePath, destFile, true);   // Copy the file
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies setup*.log from sysTempDirectory into
        /// &lt;miscFileDump&gt;\&lt;machine&gt;_WinTempSetupLogs.
        /// </summary>
        public void CopyWinTempSetupLogs()
        {
            try
            {
                //Copy windows temp  install logs - sometimes can be quite large because of the shared files tranfers installer does so ony use this from GATHER (not LITE)
                Directory.CreateDirectory(GlobalConstants.miscFileDump + "\\" + Environment.MachineName + "_WinTempSetupLogs");
                string destDirWinTempSetupLogs = GlobalConstants.miscFileDump + "\\" + Environment.MachineName + "_WinTempSetupLogs";

                    //687#- Add files inside directory c:\windows\temp\setup only                
                    string file = "setup*.log";
                    string sourceDirWinTempSetupLogs = GlobalConstants.sysTempDirectory;
                    string sourceFile = System.IO.Path.Combine(sourceDirWinTempSetupLogs, file);
                    string destFile = System.IO.Path.Combine(destDirWinTempSetupLogs, file);

                    if (Directory.Exists(sourceDirWinTempSetupLogs))
                    {   
                        // Only top-level files matching setup*.log are listed. Files in subfolders
                        // are not searched.
                        var filePaths = Directory.GetFiles(sourceDirWinTempSetupLogs, file);
                        foreach (string filePath in filePaths)
                        {
                            file = System.IO.Path.GetFileName(filePath);
                            destFile = System.IO.Path.Combine(destDirWinTempSetupLogs, file);
                            File.Copy(filePath, destFile, true);   // Copy the file
                        }
                    }
                





            }
            catch
            {
            }
        }


        /// <summary>
        /// Copies setupapi*.log files, such as setupapi.dev.log, from &lt;Windows&gt;\INF into
        /// &lt;cswdTempPath&gt;\&lt;machine&gt;_WinINFAPISetupLogs.
        /// </summary>
        public void CopyWinSetupAPILogs()
        {
            try
            {
                //Copy windows setupapi  install logs - sometimes can be quite large because of the shared files tranfers installer does so ony use this from GATHER (not LITE)
                Directory.CreateDirectory(GlobalConstants.cswdTempPath + "\\" + Environment.MachineName + "_WinINFAPISetupLogs");
                string destDirWinInfSetupAPILogs = GlobalConstants.cswdTempPath + "\\" + Environment.MachineName + "_WinINFAPISetupLogs";

                ///687- Add files inside directory c:\windows\INF                
                string file = "setupapi*.log";
                string sourceDirWinInfSetupAPILogs = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows) + @"\INF";
                string sourceFile = System.IO.Path.Combine(sourceDirWinInfSetupAPILogs, file);
                string destFile = System.IO.Path.Combine(destDirWinInfSetupAPILogs, file);

                if (Directory.Exists(sourceDirWinInfSetupAPILogs))
                {   
                    // GetFiles returns full paths. The loop keeps only the name part when building
                    // each destination.
                    var filePaths = Directory.GetFiles(sourceDirWinInfSetupAPILogs, file);
                    foreach (string filePath in filePaths)
                    {
                        file = System.IO.Path.GetFileName(filePath);
                        destFile = System.IO.Path.Combine(destDirWinInfSetupAPILogs, file);
                        File.Copy(filePath, destFile, true);   // Copy the file
                    }
                }





            }
            catch
            {
            }
        }


        /// <summary>
        /// Runs the device-control support tool in troubleshoot mode when its executable exists,
        /// with miscFileDump as its working directory. Nothing from its output is saved.
        /// </summary>
        public void exportCSDeviceControlSupportTroubleshootingData()
        {
            //687#- Export CSDeviceControlSupportTool troubleshooting data
            if (File.Exists(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\CrowdStrike\\CSDeviceControlSupportTool.exe"))
            {
                try
                {
                    string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\CrowdStrike";
                    // The customer CID from GlobalConstants comes first, followed by the command
                    // switch.
                    string argumentsCrowdStrike = GlobalConstants.CustomerCID + " -c troubleshoot";

                Process process_CSDeviceControlSupportTool = new Process
                    {

                        StartInfo =
                         {
                        FileName = path + "\\csdevicecontrolsupporttool.exe",
                        Arguments = argumentsCrowdStrike,
                        //WorkingDirectory and destination directory are the same for this command
                        WorkingDirectory = GlobalConstants.miscFileDump,
                        UseShellExecute = false,
                        RedirectStandardError = true,           //For shell exection false errors are not reported to screen - howeveer the command does exit with a return code
                        RedirectStandardOutput = true           //Code is warning not to redirect, but when not the screen gets a lot of output that can't be cleared from processo.standardoutput
                    }
                    };

                    // Start throws if the executable can't be launched. The catch ends the method
                    // quietly.
                    process_CSDeviceControlSupportTool.Start();
                    // The redirected output is read and discarded rather than saved. Reading it
                    // keeps a full pipe from blocking the tool, which would hang WaitForExit.
                    process_CSDeviceControlSupportTool.BeginOutputReadLine();
                    process_CSDeviceControlSupportTool.BeginErrorReadLine();
                    // WaitForExit has no timeout, so the caller blocks until the tool finishes.
                    process_CSDeviceControlSupportTool.WaitForExit();
                    // Close releases the process handle. It doesn't stop the tool, which has
                    // already exited at this point.
                    process_CSDeviceControlSupportTool.Close();
                }
                catch 
                {
                }
            }
        }

        /// <summary>
        /// Runs the support tool with the showrules command and saves its combined output and error
        /// text to &lt;miscFileDump&gt;\showrules.txt.
        /// </summary>
        public void exportCSDeviceControlSupportShowrules()
        {
            //687#- Export CSDeviceControlSupportTool show rules data
            if (File.Exists(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\CrowdStrike\\CSDeviceControlSupportTool.exe"))
            {
                try
                {
                    string path = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\CrowdStrike";
                    // The leading space only separates arguments and doesn't change how they are
                    // parsed.
                    string argumentsCrowdStrike = " " + GlobalConstants.CustomerCID + " -c showrules";
                    // With no WorkingDirectory set, the tool runs in this process's current
                    // directory. Its output reaches the file only through the captured streams.
                    Process process_CSDeviceControlSupportToolShowRules = new Process
                    {

                        StartInfo =
                                 {
                                   FileName = path + "\\csdevicecontrolsupporttool.exe",
                                   Arguments = argumentsCrowdStrike,
                                   UseShellExecute = false,
                                   //687 - By Removing the WorkDiectory, the redirection, we now can capture any reported errors
                                   RedirectStandardError = true,  //For shell exection false errors are not reported to screen - howeveer the command does exit with a return code
                                   RedirectStandardOutput = true  //Code is warning not to redirect, but when not the screen gets a lot of output that can't be cleared from processo.standardoutput
                                 }
                    };
                    process_CSDeviceControlSupportToolShowRules.Start();
                    // ReadToEnd returns only after the tool closes its output stream, so the error
                    // stream is read after the output stream is complete.
                    string standardStream = process_CSDeviceControlSupportToolShowRules.StandardOutput.ReadToEnd();
                    string errorStream = process_CSDeviceControlSupportToolShowRules.StandardError.ReadToEnd();
                    // By now both streams have ended, so this wait only collects the exit.
                    process_CSDeviceControlSupportToolShowRules.WaitForExit();
                    process_CSDeviceControlSupportToolShowRules.Close();
                    //Make sure there some data in a strim before attepting to write it out a file.
                    if (standardStream + errorStream != "")
                    {
                        // WriteAllText replaces any earlier showrules.txt. Error text follows the
                        // standard output in the same file. If both streams are empty, no file is
                        // written.
                        System.IO.File.WriteAllText(GlobalConstants.miscFileDump + "\\showrules.txt", standardStream + errorStream);
                    }




                }
                catch
                {
                }
            }
        }



        /// <summary>
        /// Exports ten registry keys with reg.exe, then runs two netsh wfp reports, all with
        /// miscFileDump as the working directory. Each output name is relative, so every file lands
        /// there.
        /// </summary>
        public void exportMiscFiles()
        {
            //2_17 fix ReportMiscFilesReturnCode collects reg and netsh data, and if the registry entry doesn't exist
            //     the process can error out and error would get caught and the code wouldn't continue execution.
            Directory.CreateDirectory(GlobalConstants.miscFileDump);
            string destDirReportMiscFileReturnCode = GlobalConstants.miscFileDump;

            // The CreateDirectory above sits outside this try, so a failure there reaches the
            // caller. Failures from here on are swallowed.
            try
            {
                // Each entry is a full reg.exe argument line whose last token is the output file.
                // Key paths that contain spaces are quoted so reg sees them as one argument.
                string[] keyname = {
                "export HKLM\\System\\CurrentControlSet\\Services\\CsAgent Csagent.reg",
                "export HKLM\\System\\CurrentControlSet\\Services\\CsFalconService CsFalconService.reg",
                "export HKLM\\System\\CurrentControlSet\\Services\\CsBoot CsBoot.reg",
                "export HKLM\\System\\CurrentControlSet\\Control\\Class\\{36FC9E60-C465-11CF-8056-444553540000} CSDeviceControlFilters.reg",
                "export HKLM\\System\\CurrentControlSet\\Services\\SharedAccess\\Defaults\\FirewallPolicy\\FirewallRules WinFirewallRules.reg",
                "export \"HKLM\\System\\CurrentControlSet\\Control\\Session Manager\\PendingFileRenameOperations\" PendingFileRenameOperations.reg",
                "export \"HKLM\\System\\CurrentControlSet\\Control\\Session Manager\\FileRenameOperations\" FileRenameOperations.reg",
                "export \"HKLM\\Software\\Microsoft\\Windows\\CurrentVersion\\WindowsUpdate\\Auto Update\\RebootRequired\" AutoUpdateRebootRequired.reg",
                "export HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer CurrentUserPoliciesExplorer.reg",
                "export HKCU\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Advanced CurrentUserExplorerAdvanced.reg"
                 };

                foreach (string name in keyname)
                {
                    // Output is redirected so nothing reaches the console. The exit code is never
                    // read, so a key that doesn't exist just leaves no .reg file and the loop
                    // moves on.
                    Process process_ReportMiscFilesRegKey = new Process
                    {

                        StartInfo =
                        {
                        FileName = GlobalConstants.sys32Directory + "\\reg.exe",
                        Arguments = name,
                        WorkingDirectory = destDirReportMiscFileReturnCode,
                        UseShellExecute = false,
                        CreateNoWindow = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true
                        }
                    };
                                      

                    process_ReportMiscFilesRegKey.Start();
                    // Each export finishes before the next starts, so the reg processes never run
                    // at once.
                    process_ReportMiscFilesRegKey.WaitForExit();
                    process_ReportMiscFilesRegKey.Close();

                }

                // No output file is named, so whatever files netsh writes by default go to the
                // working directory set below.
                string[] cmdlineparameter = { " wfp show filters verbose=ON", " wfp show state" };
                foreach (string cmdline in cmdlineparameter)
                {
                    Process process_ReportMiscFilesNetshEntry = new Process
                    {

                        StartInfo =
                                     {
                                     FileName = GlobalConstants.sys32Directory + "\\netsh.exe",
                                     Arguments = cmdline,
                                     WorkingDirectory = destDirReportMiscFileReturnCode,
                                     UseShellExecute = false,
                                     CreateNoWindow = false,
                                     RedirectStandardError = true,
                                     RedirectStandardOutput = true
                                     }
                    };

                    
                    // As with reg, a failing netsh run is not detected. Only a launch failure
                    // reaches the catch.
                    process_ReportMiscFilesNetshEntry.Start();
                    process_ReportMiscFilesNetshEntry.WaitForExit();
                    process_ReportMiscFilesNetshEntry.Close();
                }
              

            }


            catch
            {
            }

        }

        /// <summary>
        /// Exports installer-related registry keys with reg.exe into
        /// &lt;cswdTempPath&gt;\&lt;machine&gt;_InstallerData.
        /// </summary>
        public void exportInstallerData()
        {
            // This CreateDirectory is outside the try below, so an error here propagates to the
            // caller.
            Directory.CreateDirectory(GlobalConstants.cswdTempPath + "\\" + Environment.MachineName + "_InstallerData");
            string destDirInstallData = GlobalConstants.cswdTempPath + "\\" + Environment.MachineName + "_InstallerData";

            //* Export Installer related Registry Keys

            try
            {
                // /y overwrites existing files without a prompt. /reg:32 and /reg:64 pick the 32-
                // or 64-bit registry view, so each of the first three keys is exported twice under
                // matching 32 and 64 names. The .txt names still hold reg export text.
                string[] keyname = {
                    @"export HKLM\SOFTWARE\Classes\Installer Reg_HKLM_SW_Cls_Installer32.txt /y /reg:32", //687#
                    @"export HKLM\SOFTWARE\Classes\Installer Reg_HKLM_SW_Cls_Installer64.txt /y /reg:64", //687#
                    @"export HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer Reg_HKLM_SW_MS_Win_CV_Installer32.txt /y /reg:32", //687#
                    @"export HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer Reg_HKLM_SW_MS_Win_CV_Installer64.txt /y /reg:64", //687#
                    @"export HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall Reg_HKLM_SW_MS_Win_CV_Uninstall32.txt /y /reg:32", //687#
                    @"export HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall Reg_HKLM_SW_MS_Win_CV_Uninstall64.txt /y /reg:64", //687#
                    @"export HKLM\Software\Policies\Microsoft\Windows\Installer DisableMSI_hklm.reg",
                    @"export HKCU\Software\Policies\Microsoft\Windows\Installer DisableMSI_hkcu.reg"

                 };

                // Keys run in array order, one process at a time.
                foreach (string name in keyname)
                {
                    Process process_Installer = new Process
                    {
                        
                        StartInfo =
                                     {
                                         FileName = GlobalConstants.sys32Directory + "\\reg.exe",
                                         Arguments = name,
                                         WorkingDirectory = destDirInstallData,
                                         UseShellExecute = false,
                                         CreateNoWindow = false,
                                         RedirectStandardError = true,
                                         RedirectStandardOutput = true
                                     }
                    };


                    process_Installer.Start();
                    // The wait keeps the exports sequential. Exit codes are not checked, so an
                    // absent key only leaves its file missing.
                    process_Installer.WaitForExit();
                    process_Installer.Close();

                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Exports the Application event log, limited to recent events, to
        /// WinApplicationEventLogs.evtx in miscFileDump. It returns whatever wevtutil printed,
        /// standard output first, or "" if an exception occurs.
        /// </summary>
        public string ExportWinAppLogs()
        {
            try
            {
                //To make the search Specific and less than 8mb(ish) (Downsized to be more compatible with email)
                //timediff(@SystemTime) <= 432000000    => 5 dys, 604,800,000 => 7 days (ish), 259,200,000 => 3 days
                string argumentsWinLogs = "WinApplicationEventLogs.evtx /q:\"*[System[TimeCreated[timediff(@SystemTime) <= 432000000]]]\"";
                // The relative .evtx name is resolved against WorkingDirectory, which places the
                // file in miscFileDump.
                Process process_WindowsEventLogApplication = new Process
                {

                    StartInfo =
                                     {
                                         FileName = GlobalConstants.sys32Directory + "\\wevtutil.exe",
                                         WorkingDirectory = GlobalConstants.miscFileDump,
                                         Arguments = "epl Application " + argumentsWinLogs,
                                         UseShellExecute = false,
                                         RedirectStandardError = true,
                                         RedirectStandardOutput = true
                                     }
                };




                process_WindowsEventLogApplication.Start();
                // Standard output is read to the end before the error stream. Each read blocks
                // until wevtutil closes that stream.
                string standardAppLogStream = process_WindowsEventLogApplication.StandardOutput.ReadToEnd();
                string errorAppLogStream = process_WindowsEventLogApplication.StandardError.ReadToEnd();
                process_WindowsEventLogApplication.WaitForExit();
                // The caller receives both texts joined with no separator.
                return standardAppLogStream + errorAppLogStream;
            }
            catch
            {
                // An empty string is also a possible result of a run that printed nothing, so ""
                // alone doesn't show whether wevtutil ran.
                return "";
            }
        }

       /// <summary>
       /// Same as ExportWinAppLogs but for the System log, written to WinSystemEventLogs.evtx in
       /// miscFileDump with the same five-day window.
       /// </summary>
       public string ExportWinSysLogs()
        {
            try
            {

                // 432000000 ms is five days, matching the Application export.
                string argumentsWinLogs = "WinSystemEventLogs.evtx /q:\"*[System[TimeCreated[timediff(@SystemTime) <= 432000000]]]\"";
                Process process_WindowsEventLogSystem = new Process
                {

                    StartInfo =
                                     {
                                         FileName = GlobalConstants.sys32Directory + "\\wevtutil.exe",
                                         WorkingDirectory = GlobalConstants.miscFileDump,
                                         Arguments = "epl System " + argumentsWinLogs,
                                         UseShellExecute = false,
                                         RedirectStandardError = true,
                                         RedirectStandardOutput = true
                                     }
                };
               
               

               
                process_WindowsEventLogSystem.Start();
                string standardSysLogStream = process_WindowsEventLogSystem.StandardOutput.ReadToEnd();
                string errorSysLogStream = process_WindowsEventLogSystem.StandardError.ReadToEnd();
                process_WindowsEventLogSystem.WaitForExit();
                // Returns stdout then stderr text. The .evtx file itself stays in miscFileDump.
                return standardSysLogStream + errorSysLogStream;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Writes the newest 200 events of the sensor's own event log, as text, to the
        /// per-machine file that AddSensorEventLogEventsToBasicInfo adds to the report.
        /// </summary>
        public void ExportSensorEventLogs()
        {
            try
            {
                // qe queries the named log. /c:200 limits the count, /rd:true reads newest first,
                // and /f:text renders events as plain text. No WorkingDirectory is set, since all
                // output is captured through the streams.
                Process process_SensorEventLog = new Process
                {
                    StartInfo =
                                     {
                                         FileName = GlobalConstants.sys32Directory + "\\wevtutil.exe",
                                         Arguments = "qe MeldeTor /c:200 /rd:true /f:text",
                                         UseShellExecute = false,
                                         RedirectStandardError = true,
                                         RedirectStandardOutput = true
                                     }
                };

                process_SensorEventLog.Start();
                // Output is read fully before the error stream. Both must reach their end before
                // WaitForExit is called.
                string standardSensorLogStream = process_SensorEventLog.StandardOutput.ReadToEnd();
                string errorSensorLogStream = process_SensorEventLog.StandardError.ReadToEnd();
                process_SensorEventLog.WaitForExit();
                // WriteAllText replaces any earlier file. Error text is appended after the events,
                // so a failed query still leaves a file holding the error message for
                // AddSensorEventLogEventsToBasicInfo to add to the report.
                File.WriteAllText(GlobalConstants.cswdTempPath + "\\" + Environment.MachineName + "_SensorEvents.txt", standardSensorLogStream + errorSensorLogStream);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs msinfo32 with /report so it writes its report to msInfo32CmdLnExportPath, and
        /// blocks the calling thread until msinfo32 exits.
        /// </summary>
        public void GetMSInfo32()
        {
            //This will run in a seperate thread in parallel to this tool so that when this tool exits, the code continues to collect msinfo32 dara until the process finishes.
            try
            {
                // CreateNoWindow and the redirected streams keep msinfo32 from opening a console.
                // Nothing is read from the redirected streams.
                Process msInfo32Process = new Process()
                {
                    
                    StartInfo =  {
                      UseShellExecute = false,
                     CreateNoWindow = true,
                     RedirectStandardOutput = true,
                     RedirectStandardInput = true,
                     RedirectStandardError = true,
                     FileName = GlobalConstants.sys32Directory + "\\msinfo32.exe",
                     Arguments = "/report " + GlobalConstants.msInfo32CmdLnExportPath,
                     
                     }
                };

                msInfo32Process.Start();
                // WaitForExit has no timeout, so this call lasts as long as the msinfo32 report
                // takes.
                msInfo32Process.WaitForExit();
                // Close frees the process handle after exit. Any error from Start or the wait is
                // swallowed by the catch below.
                msInfo32Process.Close();
            }

            catch(Exception)
            {

            }
        }

    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace CSWinDiag
{
    /// <summary>
    /// The host and sensor checks of the support report. Each returns text for the report and
    /// catches its own exceptions, so one failed check never ends the report.
    /// </summary>
    public class SensorHealthBasics
    {
        /// <summary>
        /// Registry.GetValue needs the hive name in the path. The Backup checks append a subkey to
        /// this path.
        /// </summary>
        const string SensorRegPath = @"HKEY_LOCAL_MACHINE\SYSTEM\MeldeTor\{a123c27e-7df1-4eaf-a2d0-1112802c7c79}\Default";

        // Read at each call, so they follow GlobalConstants when it is pointed elsewhere.
        static string CSDriversDirectory { get { return GlobalConstants.sys32Directory + @"\drivers\CrowdStrike"; } }
        static string CSProgramFilesDirectory { get { return GlobalConstants.programFiles + @"\CrowdStrike"; } }

        /// <summary>
        /// Runs a program under System32 and returns its standard output and error joined.
        /// </summary>
        private string RunSys32Program(string program, string arguments)
        {
            try
            {
                // If the program is missing or cannot start, Start throws and the caller gets
                // "(EXCEPTION): " text instead of output.
                Process process = new Process
                {
                    StartInfo =
                                     {
                                         FileName = GlobalConstants.sys32Directory + "\\" + program,
                                         Arguments = arguments,
                                         UseShellExecute = false,
                                         RedirectStandardError = true,
                                         RedirectStandardOutput = true
                                     }
                };
                process.Start();
                // Standard output is read to its end before standard error, so the result holds
                // all output first, then all errors, never interleaved.
                string standardStream = process.StandardOutput.ReadToEnd();
                string errorStream = process.StandardError.ReadToEnd();
                // The streams are already at their end here, so this only waits for the process to
                // finish.
                process.WaitForExit();
                process.Close();
                return standardStream + errorStream;
            }
            catch (Exception ex)
            {
                return "(EXCEPTION): " + ex.Message;
            }
        }

        /// <summary>
        /// Reads one registry value as text: binary as upper-case hex, a list joined by commas.
        /// </summary>
        private string ReadRegistryValue(string keyName, string valueName)
        {
            try
            {
                // With a null default, a missing key and a missing value both give null, and both
                // are reported as "doesn't exist".
                object value = Registry.GetValue(keyName, valueName, null);
                if (value == null)
                {
                    return "Error - " + keyName + "\\" + valueName + " doesn't exist";
                }
                if (value is byte[])
                {
                    // For example, bytes AB 01 2F become "AB-01-2F", then "AB012F".
                    return BitConverter.ToString((byte[])value).Replace("-", "");
                }
                if (value is string[])
                {
                    return String.Join(",", (string[])value);
                }
                // A DWORD comes back as an int and prints in decimal, which CheckDotNet45 parses
                // back.
                return value.ToString();
            }
            catch (Exception ex)
            {
                return "(EXCEPTION): " + ex.Message;
            }
        }

        /// <summary>
        /// Lists a folder: each file's name, size and date when eachFile is set, then the count
        /// and total size.
        /// </summary>
        private string ListFolder(string directory, bool eachFile)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    return "Error - " + directory + " doesn't exist";
                }
                string listing = String.Empty;
                long totalSize = 0;
                // Only files directly in the folder are counted. Subfolders are neither listed nor
                // added to the total. An empty folder gives "0 files, 0 bytes".
                FileInfo[] files = new DirectoryInfo(directory).GetFiles();
                foreach (FileInfo file in files)
                {
                    totalSize += file.Length;
                    if (eachFile)
                    {
                        listing = listing + file.Name + "  " + file.Length + " bytes  " + file.LastWriteTime + Environment.NewLine;
                    }
                }
                return listing + directory + ": " + files.Length + " files, " + totalSize + " bytes";
            }
            catch (Exception ex)
            {
                return "(EXCEPTION): " + ex.Message;
            }
        }

        private string ListUninstallPrograms(string keyPath)
        {
            try
            {
                using (RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (uninstallKey == null)
                    {
                        return "Error - HKLM\\" + keyPath + " doesn't exist";
                    }
                    string programs = "HKLM\\" + keyPath + ":" + Environment.NewLine;
                    foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                    {
                        using (RegistryKey program = uninstallKey.OpenSubKey(subKeyName))
                        {
                            // Entries without a DisplayName are skipped. A missing DisplayVersion
                            // leaves an empty field after the name.
                            if (program != null && program.GetValue("DisplayName") != null)
                            {
                                programs = programs + program.GetValue("DisplayName") + "  " + program.GetValue("DisplayVersion") + Environment.NewLine;
                            }
                        }
                    }
                    return programs;
                }
            }
            catch (Exception ex)
            {
                return "(EXCEPTION): " + ex.Message;
            }
        }

        private string CheckRootCertificate(string certificateName)
        {
            try
            {
                X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                // Matching is on part of the subject name, and expired certificates count because
                // validOnly is false. Only the first match is reported.
                X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindBySubjectName, certificateName, false);
                store.Close();
                if (found.Count == 0)
                {
                    return "Error - " + certificateName + " doesn't exist";
                }
                return certificateName + ": present, thumbprint " + found[0].Thumbprint + ", expires " + found[0].NotAfter;
            }
            catch (Exception ex)
            {
                return "(EXCEPTION): " + ex.Message;
            }
        }

        // [01]
        public string GetCID()
        {
            return ReadRegistryValue(SensorRegPath, "CID");
        }

        public string GetAID()
        {
            return ReadRegistryValue(SensorRegPath, "AID");
        }

        public string GetCSAgentSysVersion()
        {
            try
            {
                string csAgentSys = CSDriversDirectory + "\\CSAgent.sys";
                if (!File.Exists(csAgentSys))
                {
                    return "Error - " + csAgentSys + " doesn't exist";
                }
                return FileVersionInfo.GetVersionInfo(csAgentSys).FileVersion;
            }
            catch (Exception ex)
            {
                return "(EXCEPTION): " + ex.Message;
            }
        }

        // [02]
        public string Check64BitOS()
        {
            return RunSys32Program("wmic.exe", "os get osarchitecture") + Environment.NewLine;
        }

        public string GetSysInfo()
        {
            return RunSys32Program("systeminfo.exe", "");
        }

        // [03]
        public string GetInstalled()
        {
            return ListUninstallPrograms(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
        }

        public string GetInstalled32()
        {
            return ListUninstallPrograms(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
        }

        public string GetRegisteredAVProds()
        {
            return RunSys32Program("wmic.exe", @"/namespace:\\root\SecurityCenter2 path AntiVirusProduct get displayName,productState");
        }

        // [04]
        public string CheckPSVersion()
        {
            return RunSys32Program(@"WindowsPowerShell\v1.0\powershell.exe", "-NoProfile -Command $PSVersionTable.PSVersion");
        }

        public string CheckPSLanguageMode()
        {
            return RunSys32Program(@"WindowsPowerShell\v1.0\powershell.exe", "-NoProfile -Command $ExecutionContext.SessionState.LanguageMode");
        }

        /// <summary>
        /// Maps the Release value to the .NET Framework version, by Microsoft's published table.
        /// </summary>
        public string Get45PlusFromRegistry()
        {
            try
            {
                object release = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", null);
                if (release == null)
                {
                    return @"Error - HKLM\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\Release doesn't exist";
                }
                // The two arrays are parallel and sorted from highest release down, so the first
                // entry the value reaches is the newest version it has. For example, 528039 first
                // reaches 461808 and reports "4.7.2".
                int[] releases = { 528040, 461808, 461308, 460798, 394802, 394254, 393295, 379893, 378675, 378389 };
                string[] versions = { "4.8 or later", "4.7.2", "4.7.1", "4.7", "4.6.2", "4.6.1", "4.6", "4.5.2", "4.5.1", "4.5" };
                for (int i = 0; i < releases.Length; i++)
                {
                    // A value that is not a DWORD fails this cast, and the catch reports the
                    // exception.
                    if ((int)release >= releases[i])
                    {
                        return ".NET Framework Version: " + versions[i];
                    }
                }
                return "No .NET Framework 4.5 or later version detected";
            }
            catch (Exception ex)
            {
                return "(EXCEPTION): " + ex.Message;
            }
        }

        public string CheckDotNet45()
        {
            string release = ReadRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release");
            int releaseNumber;
            // An error or exception text from ReadRegistryValue does not parse, so it is returned
            // unchanged.
            if (!int.TryParse(release, out releaseNumber))
            {
                return release + Environment.NewLine;
            }
            // 378389 is the lowest entry in the table in Get45PlusFromRegistry. The two checks
            // agree only while both use this value.
            return ".NET Framework 4.5 or later installed: " + (releaseNumber >= 378389) + Environment.NewLine;
        }

        // [05]
        public string GetDigiCertHAStatus()
        {
            return CheckRootCertificate("DigiCert High Assurance EV Root CA");
        }

        public string GetDigiCertAssuredStatus()
        {
            return CheckRootCertificate("DigiCert Assured ID Root CA");
        }

        // [06]
        public string GetDNSCacheType()
        {
            return ReadRegistryValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\Dnscache", "Type");
        }

        // [07]
        public string CheckBitLockerStatus()
        {
            return RunSys32Program("manage-bde.exe", "-status");
        }

        public string ListWinELAMBKUP()
        {
            return ListFolder(Environment.GetEnvironmentVariable("SystemRoot") + "\\ELAMBKUP", true);
        }

        public string CheckWinInstallerDir()
        {
            return ListFolder(Environment.GetEnvironmentVariable("SystemRoot") + "\\Installer", false);
        }

        public string CheckCSCrashDumpDir()
        {
            return ListFolder(GlobalConstants.csCrashDumpDirectory, false);
        }

        public string CheckLogonLogoffAuditSettings()
        {
            return RunSys32Program("auditpol.exe", "/get /category:\"Logon/Logoff\"");
        }

        public string GetOURegValue()
        {
            return "Distinguished-Name: " + ReadRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Group Policy\State\Machine", "Distinguished-Name");
        }

        public string GetSerialNumber()
        {
            return RunSys32Program("wmic.exe", "bios get serialnumber");
        }

        // [08] and [09]
        private string QueryServices(string command, params string[] services)
        {
            string status = String.Empty;
            foreach (string service in services)
            {
                // Runs sc.exe once per service and keeps the outputs in argument order. With no
                // services the result is empty.
                status = status + RunSys32Program("sc.exe", command + " " + service);
            }
            return status;
        }

        public string CheckCoreServices()
        {
            return QueryServices("query", "BFE", "CryptSvc", "Dnscache", "EventLog", "RpcSs", "Winmgmt");
        }

        public string CheckProxyServices()
        {
            return QueryServices("query", "WinHttpAutoProxySvc", "Dhcp");
        }

        // [10]
        public string TestOSToCloudConnection(string host)
        {
            try
            {
                using (TcpClient tcpClient = new TcpClient(host, 443))
                {
                    // The constructor connects synchronously, so reaching this line already means
                    // the connection on port 443 succeeded.
                    return host + ": Connected: " + tcpClient.Connected + ", SendBufferSize: " + tcpClient.SendBufferSize + ", ReceiveBufferSize: " + tcpClient.ReceiveBufferSize;
                }
            }
            catch (Exception ex)
            {
                return host + ": (EXCEPTION): " + ex.Message;
            }
        }

        public string CheckCiphers()
        {
            // Each value is a string list and is joined with commas by ReadRegistryValue.
            return "Host cipher suite order (Local): " + ReadRegistryValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Cryptography\Configuration\Local\SSL\00010002", "Functions") + Environment.NewLine
                + "Host cipher suite order (Policy): " + ReadRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Microsoft\Cryptography\Configuration\SSL\00010002", "Functions");
        }

        public string NetworkingChecks()
        {
            return RunSys32Program("ipconfig.exe", "/all") + RunSys32Program("route.exe", "print") + RunSys32Program("netsh.exe", "winhttp show proxy");
        }

        public string CheckUserProxySettings()
        {
            string internetSettings = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            return "User ProxyEnable: " + ReadRegistryValue(internetSettings, "ProxyEnable") + Environment.NewLine
                + "User ProxyServer: " + ReadRegistryValue(internetSettings, "ProxyServer") + Environment.NewLine
                + "User AutoConfigURL: " + ReadRegistryValue(internetSettings, "AutoConfigURL");
        }

        public string CheckCSSimpleStoreKeyProxy()
        {
            return "Sensor ProxyHost: " + ReadRegistryValue(SensorRegPath, "ProxyHost") + Environment.NewLine
                + "Sensor ProxyPort: " + ReadRegistryValue(SensorRegPath, "ProxyPort");
        }

        public string CheckCSSimpleStoreBackupProxy()
        {
            return "Sensor Backup ProxyHost: " + ReadRegistryValue(SensorRegPath + @"\Backup", "ProxyHost") + Environment.NewLine
                + "Sensor Backup ProxyPort: " + ReadRegistryValue(SensorRegPath + @"\Backup", "ProxyPort");
        }

        /// <summary>
        /// Walks the key and every subkey depth-first, writing each key's values before descending.
        /// Each subkey is disposed once it has been listed.
        /// </summary>
        private string ListKeyValues(RegistryKey key)
        {
            string values = key.Name + Environment.NewLine;
            foreach (string valueName in key.GetValueNames())
            {
                values = values + "  " + valueName + ": " + key.GetValue(valueName) + Environment.NewLine;
            }
            foreach (string subKeyName in key.GetSubKeyNames())
            {
                using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                {
                    values = values + ListKeyValues(subKey);
                }
            }
            return values;
        }

        public string GetSChannel()
        {
            try
            {
                using (RegistryKey protocols = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols"))
                {
                    if (protocols == null)
                    {
                        return @"Error - HKLM\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols doesn't exist";
                    }
                    return ListKeyValues(protocols);
                }
            }
            catch (Exception ex)
            {
                return "(EXCEPTION): " + ex.Message;
            }
        }

        // [11]
        public string CheckFalconServices()
        {
            // All query outputs come first, then all configuration outputs, for the same two
            // services.
            return QueryServices("query", "CsAgent", "CsFalconService") + QueryServices("qc", "CsAgent", "CsFalconService");
        }

        public string CheckDeviceControlUpperFilters()
        {
            return "UpperFilters: " + ReadRegistryValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Class\{36FC9E60-C465-11CF-8056-444553540000}", "UpperFilters");
        }

        public string CheckDeviceControlServices()
        {
            return QueryServices("query", "CSDeviceControl");
        }

        public string FilterDriverChecks()
        {
            return RunSys32Program("fltmc.exe", "filters") + RunSys32Program("fltmc.exe", "instances");
        }

        // [12]
        public string ListCSProgramFiles()
        {
            return ListFolder(CSProgramFilesDirectory, true);
        }

        public string ListCSDriverFiles()
        {
            return ListFolder(CSDriversDirectory, true);
        }

        public string ListCSDumpFiles()
        {
            return ListFolder(GlobalConstants.csCrashDumpDirectory, true);
        }

        // [14] and [15]
        public string TaskList()
        {
            return RunSys32Program("tasklist.exe", "/v");
        }

        /// <summary>
        /// Lists the processes that load each module the sensor keeps in its drivers folder.
        /// </summary>
        public string LoadedCSModulesChecks()
        {
            try
            {
                if (!Directory.Exists(CSDriversDirectory))
                {
                    return "Error - " + CSDriversDirectory + " doesn't exist";
                }
                string modules = String.Empty;
                foreach (string module in Directory.GetFiles(CSDriversDirectory, "*.dll"))
                {
                    // tasklist /m takes a module name, so the path is reduced to the file name.
                    // Only .dll files directly in the drivers folder are checked.
                    modules = modules + RunSys32Program("tasklist.exe", "/m " + Path.GetFileName(module));
                }
                return modules;
            }
            catch (Exception ex)
            {
                return "(EXCEPTION): " + ex.Message;
            }
        }

        public string AllServices()
        {
            return RunSys32Program("sc.exe", "query type= service state= all");
        }

        // [16]
        public string LastBootUpTime()
        {
            return RunSys32Program("wmic.exe", "os get lastbootuptime");
        }

        public string MSFTKBDetails()
        {
            return RunSys32Program("wmic.exe", "qfe list brief");
        }

        // [17] and [18]: the newest 200 events of the wanted levels, as text.
        public string GetWinAppLogErrs()
        {
            // Levels 1 to 3 are critical, error and warning. The System log query below leaves out
            // warnings.
            return RunSys32Program("wevtutil.exe", "qe Application /q:\"*[System[(Level=1 or Level=2 or Level=3)]]\" /c:200 /rd:true /f:text");
        }

        public string GetWinSysLogErrs()
        {
            return RunSys32Program("wevtutil.exe", "qe System /q:\"*[System[(Level=1 or Level=2)]]\" /c:200 /rd:true /f:text");
        }
    }
}

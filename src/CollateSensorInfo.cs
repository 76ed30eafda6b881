using System;
using System.IO;

namespace CSWinDiag
{
    /// <summary>
    /// Builds the support report by calling each check in a fixed order and appending its text
    /// under numbered section headers. Progress dots go to the console so the user can see the run
    /// is still going during the slow checks.
    /// </summary>
    public class CollateSensorInfo
        {
            /// <summary>
            /// Every check result is written as it is produced, so a check that hangs leaves the
            /// earlier sections already in the stream's buffer. An exception ends the report early:
            /// the catch below says so on the console, and the finally closes the file, which
            /// flushes the sections already written.
            /// </summary>
            public void WriteToFile_SensorInfo()      // This method WRITES OUT DATA TO FILE
            {
                StreamWriter streamWriter = null;
                try
                {
                    // The check objects are created once and reused for every section. The network
                    // checks run against each cloud endpoint in turn.
                    SensorHealthBasics sensorHealthBasics = new SensorHealthBasics();
                    SensorTags sensorTags = new SensorTags();
                    CSNetworkChecks csNetworkChecks = new CSNetworkChecks();
                    SecurityChecks securityChecks = new SecurityChecks();


                    // OpenOrCreate together with the seek to the end makes each run append to an
                    // existing report instead of truncating it. Without the seek, new text would
                    // overwrite the start of the previous report. FileShare.ReadWrite lets other
                    // code open the same file while this writer holds it.
                    streamWriter = new StreamWriter(new FileStream(GlobalConstants.basicInfoFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite));
                    // This must come before the first write. The stream position starts at 0 under
                    // OpenOrCreate.
                    streamWriter.BaseStream.Seek(0, SeekOrigin.End);

                    Console.Write(" - basic host details...");
                    streamWriter.WriteLine("***CSWINDIAG v1.8***");
                    // Local and UTC times are both recorded so support staff can line this report
                    // up with cloud-side logs. The format follows the host's current culture, so
                    // the D/M/Y label may not match the actual order.
                    streamWriter.WriteLine("Start Date/Time Stamp (D/M/Y H:M:S) " + DateTime.Now.ToString() + " (local)  /  " + DateTime.UtcNow.ToString() + " (UTC)");
                    // The user context is recorded early because many of the later registry,
                    // service and log reads depend on the rights of the account running the tool.
                    streamWriter.WriteLine(securityChecks.CurrentUser());
                    streamWriter.WriteLine("***[01] CUSTOMER AND SENSOR AID DETAILS***");
                    streamWriter.WriteLine("CID: " + sensorHealthBasics.GetCID());
                    streamWriter.WriteLine("AID: " + sensorHealthBasics.GetAID());
                    streamWriter.WriteLine("CSAgent.sys: " + sensorHealthBasics.GetCSAgentSysVersion());
                    streamWriter.WriteLine();

                    Console.Write(".");
                    streamWriter.WriteLine("***[02] MICROSOFT SYSTEM, HOTFIX, AND NIC DETAILS***");
                    streamWriter.WriteLine("Windows commands: 'wmic os get osarchitecture' & 'systeminfo'");
                    // Write, not WriteLine, so the system info that follows continues straight
                    // after this text with no added line break.
                    streamWriter.Write(sensorHealthBasics.Check64BitOS());
                    streamWriter.WriteLine(sensorHealthBasics.GetSysInfo());

                    Console.Write(".");
                    streamWriter.WriteLine("***[03] ADD/REMOVE PROGRAMS CHECK. NOTE: CHECK RUNNING PROCESSES/SERVICES AS SOME PRODUCTS MAY BE INSTALLED IN 'STEALTH' MODE.***");
                    // Both the native and the 32-bit uninstall lists are queried. On a 64-bit OS,
                    // each view shows only its own programs.
                    streamWriter.WriteLine(sensorHealthBasics.GetInstalled());
                    streamWriter.WriteLine(sensorHealthBasics.GetInstalled32());
                    streamWriter.WriteLine(sensorHealthBasics.GetRegisteredAVProds());

                    Console.Write("..");
                    streamWriter.WriteLine("***[04] REAL TIME RESPONSE POWERSHELL CHECKS (POWERSHELL 3.0 MINIMUM RECOMMENDED):");
                    streamWriter.WriteLine("PowerShell Version Check");
                    streamWriter.WriteLine(sensorHealthBasics.CheckPSVersion());
                    streamWriter.WriteLine("PowerShell Language Mode Check (FullLanguage Required for Real Time Response): ");
                    streamWriter.WriteLine(sensorHealthBasics.CheckPSLanguageMode());
                    streamWriter.WriteLine(".NET Framework Check (4.5 or Later Recommended for Real Time Response):");
                    streamWriter.WriteLine(sensorHealthBasics.Get45PlusFromRegistry());
                    streamWriter.WriteLine();
                    // Write, not WriteLine, for the same reason as the OS architecture line above.
                    // The reference line follows on directly.
                    streamWriter.Write(sensorHealthBasics.CheckDotNet45());
                    streamWriter.WriteLine("Reference: https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/how-to-determine-which-versions-are-installed");
                    streamWriter.WriteLine();

                    Console.Write(".");
                    streamWriter.WriteLine("***[05] DIGICERT CERTIFICATES STATUS (BOTH ARE REQUIRED)***");
                    streamWriter.WriteLine(sensorHealthBasics.GetDigiCertHAStatus());
                    streamWriter.WriteLine(sensorHealthBasics.GetDigiCertAssuredStatus());
                    streamWriter.WriteLine();

                    Console.Write(".");
                    streamWriter.WriteLine("***[06] DNS CACHE TYPE (32 = SUPPORTED)***");
                    streamWriter.WriteLine("Registry Check: HKLM\\SYSTEM\\CurrentControlSet\\Services\\Dnscache\\Type");
                    streamWriter.WriteLine("VALUE ON HOST: " + sensorHealthBasics.GetDNSCacheType());
                    streamWriter.WriteLine();

                    Console.Write(".");
                    streamWriter.WriteLine("***[07] WINDOWS MISCELLANEOUS CHECKS***");
                    streamWriter.WriteLine(sensorHealthBasics.CheckBitLockerStatus());
                    streamWriter.WriteLine(sensorHealthBasics.ListWinELAMBKUP());
                    streamWriter.WriteLine(sensorHealthBasics.CheckWinInstallerDir());
                    streamWriter.WriteLine(sensorHealthBasics.CheckCSCrashDumpDir());
                    streamWriter.WriteLine(sensorHealthBasics.CheckLogonLogoffAuditSettings());
                    streamWriter.WriteLine(sensorHealthBasics.GetOURegValue());
                    streamWriter.WriteLine(sensorHealthBasics.GetSerialNumber());

                    Console.Write(".");
                    streamWriter.WriteLine("***[08] CORE SERVICES DEPENDENCIES STATUS (ALL MUST BE PRESENT AND RUNNING ON HOST)***");
                    streamWriter.WriteLine(sensorHealthBasics.CheckCoreServices());

                    Console.Write(".");
                    streamWriter.WriteLine("***[09] PROXY RELATED SERVICE DEPENDENCIES STATUS***");
                    streamWriter.WriteLine(sensorHealthBasics.CheckProxyServices());

                    // WriteLine ends the console progress line for the basic host details group.
                    // The following groups start on new console lines.
                    Console.WriteLine("...(done)");

                    Console.Write(" - network connectivity tests..");
                    streamWriter.WriteLine("***[10] NETWORK CONNECTIVITY, CERTIFICATE CHAIN, CIPHERS, AND NETWORK CONFIG DETAILS***");
                    streamWriter.WriteLine("***TESTING BASIC NETWORK CONNECTIVITY***");
                    streamWriter.WriteLine("Internet Browser: Navigate to desired URL i.e. https://commercial.telemetry.example:443");
                    streamWriter.WriteLine("Powershell Command: Invoke-RestMethod -Uri https://commercial.telemetry.example:443");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("COMMERCIAL CLOUD:");
                    // Each cloud is tested on two endpoints: the main one and its LFO counterpart.
                    // The same ten constants are passed in the same pairing to the TLS and
                    // certificate chain checks below, so add or remove an endpoint in all three
                    // lists together.
                    streamWriter.WriteLine(sensorHealthBasics.TestOSToCloudConnection(GlobalConstants.CSCommercialCloud));
                    streamWriter.WriteLine(sensorHealthBasics.TestOSToCloudConnection(GlobalConstants.CSCommercialCloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("COMMERCIAL 2 CLOUD:");
                    streamWriter.WriteLine(sensorHealthBasics.TestOSToCloudConnection(GlobalConstants.CSCommercial2Cloud));
                    streamWriter.WriteLine(sensorHealthBasics.TestOSToCloudConnection(GlobalConstants.CSCommercial2CloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("GOV 1 CLOUD:");
                    streamWriter.WriteLine(sensorHealthBasics.TestOSToCloudConnection(GlobalConstants.CSGov1Cloud));
                    streamWriter.WriteLine(sensorHealthBasics.TestOSToCloudConnection(GlobalConstants.CSGov1CloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("GOV 2 CLOUD:");
                    streamWriter.WriteLine(sensorHealthBasics.TestOSToCloudConnection(GlobalConstants.CSGov2Cloud));
                    streamWriter.WriteLine(sensorHealthBasics.TestOSToCloudConnection(GlobalConstants.CSGov2CloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("EU CLOUD:");
                    streamWriter.WriteLine(sensorHealthBasics.TestOSToCloudConnection(GlobalConstants.CSEUCloud));
                    streamWriter.WriteLine(sensorHealthBasics.TestOSToCloudConnection(GlobalConstants.CSEUCloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("Troubleshooting Tip:");
                    streamWriter.WriteLine("Powershell 3.0 Command Example: New-Object System.Net.Sockets.TcpClient(\"commercial.telemetry.example\", 443)");
                    streamWriter.WriteLine("Contact your network administrator if:");
                    streamWriter.WriteLine(" - 'Connected' doesn't equal True, 'SendBufferSize' differs from 'ReceiveBufferSize', or timeouts are seen.");
                    streamWriter.WriteLine(" - 'The requested name is valid, but no data of the requested type was found' is shown.");
                    // WriteLine of Environment.NewLine outputs two line breaks, which leaves a
                    // blank line between this block and the next one.
                    streamWriter.WriteLine(Environment.NewLine);

                    Console.Write(".");
                    streamWriter.WriteLine("***TESTING TLS CONNECTIVITY. TLS1.2 REQUIRED.***");
                    streamWriter.WriteLine("Powershell 3.0 commands:");
                    streamWriter.WriteLine(" 1. Set TLS protocol to 1.2: [Net.ServicePointManager]::SecurityProtocol = [Net.SecurityProtocolType]::Tls12");
                    streamWriter.WriteLine(" 2. Test connection to desired URL i.e.: Invoke-RestMethod -Uri https://commercial.telemetry.example:443");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("COMMERCIAL CLOUD:");
                    // These use the same endpoint constants as the connectivity tests above.
                    // Results are grouped per cloud in the same order, so the sections can be
                    // compared line by line.
                    streamWriter.WriteLine(csNetworkChecks.CheckTLS12(GlobalConstants.CSCommercialCloud));
                    streamWriter.WriteLine(csNetworkChecks.CheckTLS12(GlobalConstants.CSCommercialCloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("COMMERCIAL 2 CLOUD:");
                    streamWriter.WriteLine(csNetworkChecks.CheckTLS12(GlobalConstants.CSCommercial2Cloud));
                    streamWriter.WriteLine(csNetworkChecks.CheckTLS12(GlobalConstants.CSCommercial2CloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("GOV 1 CLOUD:");
                    streamWriter.WriteLine(csNetworkChecks.CheckTLS12(GlobalConstants.CSGov1Cloud));
                    streamWriter.WriteLine(csNetworkChecks.CheckTLS12(GlobalConstants.CSGov1CloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("GOV 2 CLOUD:");
                    streamWriter.WriteLine(csNetworkChecks.CheckTLS12(GlobalConstants.CSGov2Cloud));
                    streamWriter.WriteLine(csNetworkChecks.CheckTLS12(GlobalConstants.CSGov2CloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("EU CLOUD:");
                    streamWriter.WriteLine(csNetworkChecks.CheckTLS12(GlobalConstants.CSEUCloud));
                    streamWriter.WriteLine(csNetworkChecks.CheckTLS12(GlobalConstants.CSEUCloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("Troubleshooting Tip: (Powershell 3.0)");
                    streamWriter.WriteLine(" 1. Set TLS Protocol to 1.2: [Net.ServicePointManager]::SecurityProtocol = [Net.SecurityProtocolType]::Tls12");
                    streamWriter.WriteLine(" 2. Verify TLS1.2 is configured: [Net.ServicePointManager]::SecurityProtocol");
                    streamWriter.WriteLine(" 3. Test 1.2 connectivity to desired URL i.e.: Invoke-RestMethod -Uri https://commercial.telemetry.example:443");
                    streamWriter.WriteLine("    Tip: If you receive 'The underlying connection was closed: An unexpected error occurred on a receive.' contact your system or network administrator.");
                    streamWriter.WriteLine(Environment.NewLine);

                    Console.Write(".");
                    streamWriter.WriteLine("***TESTING CERTIFICATE CHAIN:***");
                    streamWriter.WriteLine("How to test: Tools such as Qualys (https://www.ssllabs.com/ssltest) -or- OpenSSL (https://www.openssl.org)");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("COMMERCIAL CLOUD:");
                    streamWriter.WriteLine(csNetworkChecks.CheckCertificateChain(GlobalConstants.CSCommercialCloud));
                    streamWriter.WriteLine(csNetworkChecks.CheckCertificateChain(GlobalConstants.CSCommercialCloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("COMMERCIAL 2 CLOUD:");
                    streamWriter.WriteLine(csNetworkChecks.CheckCertificateChain(GlobalConstants.CSCommercial2Cloud));
                    streamWriter.WriteLine(csNetworkChecks.CheckCertificateChain(GlobalConstants.CSCommercial2CloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("GOV 1 CLOUD:");
                    streamWriter.WriteLine(csNetworkChecks.CheckCertificateChain(GlobalConstants.CSGov1Cloud));
                    streamWriter.WriteLine(csNetworkChecks.CheckCertificateChain(GlobalConstants.CSGov1CloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("GOV 2 CLOUD:");
                    streamWriter.WriteLine(csNetworkChecks.CheckCertificateChain(GlobalConstants.CSGov2Cloud));
                    streamWriter.WriteLine(csNetworkChecks.CheckCertificateChain(GlobalConstants.CSGov2CloudLFO));
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("EU CLOUD:");
                    streamWriter.WriteLine(csNetworkChecks.CheckCertificateChain(GlobalConstants.CSEUCloud));
                    streamWriter.WriteLine(csNetworkChecks.CheckCertificateChain(GlobalConstants.CSEUCloudLFO));
                    streamWriter.WriteLine();

                    Console.Write(".");
                    // The cipher lists below are fixed text, not read from the endpoints. Only
                    // CheckCiphers queries the host, so these lists must be edited by hand if the
                    // cloud cipher sets change.
                    streamWriter.WriteLine("***CHECKING SUPPORTED VERSUS ENABLED CIPHERS***");
                    streamWriter.WriteLine("How to test: Tools such as Qualys (https://www.ssllabs.com/ssltest) -or- OpenSSL (https://www.openssl.org)");
                    streamWriter.WriteLine("Note: Always consider checking real-time using ^ tools as the Supported Ciphers list below is relatively static in nature.");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("*MELDETOR SUPPORTED CIPHERS IN PREFERRED ORDER (AS OF JULY 2022)*");
                    streamWriter.WriteLine("CLOUDS (commercial.telemetry.example, commercial2.telemetry.example, eu.telemetry.example):");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (OK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256 (OK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384 (OK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_128_GCM_SHA256 (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_256_GCM_SHA384 (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_128_CBC_SHA (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_256_CBC_SHA (WEAK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256 (WEAK)");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("GOV1 CLOUD (gov1.telemetry.example):");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384 (OK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA384 (WEAK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_256_GCM_SHA384 (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_256_CBC_SHA256 (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_256_CBC_SHA (WEAK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256 (OK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256 (WEAK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_128_GCM_SHA256 (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_128_CBC_SHA256 (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_256_CBC_SHA (WEAK)");
                    streamWriter.WriteLine();
                    streamWriter.WriteLine("GOV2 CLOUD (gov2.telemetry.example):");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_256_GCM_SHA384 (OK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_CHACHA20_POLY1305_SHA256 (OK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_128_GCM_SHA256 (OK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_256_CBC_SHA (WEAK)");
                    streamWriter.WriteLine("TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA256 (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_256_GCM_SHA384 (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_128_GCM_SHA256 (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_256_CBC_SHA (WEAK)");
                    streamWriter.WriteLine("TLS_RSA_WITH_AES_128_CBC_SHA (WEAK)");
                    streamWriter.WriteLine();
                    // The host's cipher configuration is printed after the fixed lists so the two
                    // can be compared side by side.
                    streamWriter.WriteLine(sensorHealthBasics.CheckCiphers());
                    streamWriter.WriteLine();

                    Console.Write(".");
                    streamWriter.WriteLine("***HOST NETWORK CONFIGURATION CHECKS***");
                    streamWriter.WriteLine(sensorHealthBasics.NetworkingChecks());
                    streamWriter.WriteLine(sensorHealthBasics.CheckUserProxySettings());
                    streamWriter.WriteLine(sensorHealthBasics.CheckCSSimpleStoreKeyProxy());
                    streamWriter.WriteLine(sensorHealthBasics.CheckCSSimpleStoreBackupProxy());
                    streamWriter.WriteLine(sensorHealthBasics.GetSChannel());

                    Console.WriteLine(".(done)");


                    Console.Write(" - additional host details...");
                    streamWriter.WriteLine("***[11] SENSOR SERVICES STATUS, STARTUP CONFIG, FILTER DATA***");
                    streamWriter.WriteLine(sensorHealthBasics.CheckFalconServices());
                    // This note is written before the Device Control checks so that readers expect
                    // errors when that component is not installed.
                    streamWriter.WriteLine("Checking for CS Device Control. If not installed (i.e. use of NoDC=1 on install), errors here are expected.");
                    streamWriter.WriteLine(sensorHealthBasics.CheckDeviceControlUpperFilters());
                    streamWriter.WriteLine(sensorHealthBasics.CheckDeviceControlServices());
                    streamWriter.WriteLine("[FLTMC] Checking filter driver data:");
                    streamWriter.WriteLine(sensorHealthBasics.FilterDriverChecks());
                    streamWriter.WriteLine();

                    streamWriter.WriteLine("***[12] CHECKING MELDETOR PROGRAM, DRIVERS, DUMP FILES DIRECTORIES***");
                    streamWriter.WriteLine(Environment.NewLine + "MeldeTor Program Files");
                    streamWriter.WriteLine(sensorHealthBasics.ListCSProgramFiles());
                    streamWriter.WriteLine(Environment.NewLine + "MeldeTor Driver Files");
                    streamWriter.WriteLine(sensorHealthBasics.ListCSDriverFiles());
                    streamWriter.WriteLine(Environment.NewLine + "MeldeTor Dump Files");
                    streamWriter.WriteLine(sensorHealthBasics.ListCSDumpFiles());
                    streamWriter.WriteLine();

                    Console.Write(".");
                    // The tag values come from SensorTags, which returns either decimal numbers or
                    // a line of error text. It never throws, because it catches its own
                    // exceptions.
                    streamWriter.WriteLine("***[13] MELDETOR POLICY/SYSTEM TAGS (CS ENGINEERING PROPRIETARY)***");
                    streamWriter.WriteLine(sensorTags.ListPolicyTags());
                    streamWriter.WriteLine();

                    Console.Write(".");
                    streamWriter.WriteLine("***[14] CURRENTLY RUNNING PROCESSES, AUMD/SCRIPT CONTROL LOADED MODULES CHECKS***");
                    streamWriter.WriteLine(sensorHealthBasics.TaskList());
                    streamWriter.WriteLine(sensorHealthBasics.LoadedCSModulesChecks());
                    streamWriter.WriteLine();

                    Console.Write(".");
                    streamWriter.WriteLine("***[15] COMPLETE SERVICES STATUS LIST***");
                    streamWriter.WriteLine(sensorHealthBasics.AllServices());
                    streamWriter.WriteLine();

                    Console.Write(".");
                    streamWriter.WriteLine("***[16] MICROSOFT OS PATCHES AND INSTALLATION DETAILS***");
                    streamWriter.WriteLine(sensorHealthBasics.LastBootUpTime());
                    streamWriter.WriteLine(sensorHealthBasics.MSFTKBDetails());
                    streamWriter.WriteLine();

                    Console.WriteLine("...(done)");


                    Console.Write(" - Windows errors/warnings...");
                    // The 200-event limit in this header reflects GetWinAppLogErrs. Change the
                    // header text if that method's limit changes.
                    streamWriter.WriteLine("***[17] WINDOWS APPLICATION LOG WARNINGS/ERRORS (MAX 200 EVENTS)***");
                    streamWriter.WriteLine(sensorHealthBasics.GetWinAppLogErrs());
                    streamWriter.WriteLine();

                    Console.Write("....");
                    streamWriter.WriteLine("***[18] WINDOWS SYSTEM LOG ERRORS (MAX 200 EVENTS)***");
                    streamWriter.WriteLine(sensorHealthBasics.GetWinSysLogErrs() + Environment.NewLine);

                    Console.WriteLine("...(done)");

                    // Flush before Close pushes any buffered text into the file. If a check
                    // throws, the finally below closes the file instead.
                    streamWriter.Flush();
                    streamWriter.Close();

                }
                catch (Exception e) { Console.WriteLine(Environment.NewLine + "The report could not be completed: " + e.Message); }
                finally { streamWriter?.Close(); }
            }

        }
}

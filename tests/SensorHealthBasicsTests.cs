using System;
using System.IO;
using CSWinDiag;
using Microsoft.Win32;
using Xunit;

namespace CSWinDiag.Tests
{
    public class SensorHealthBasicsTests
    {
        const string SensorKey = @"SYSTEM\MeldeTor\{a123c27e-7df1-4eaf-a2d0-1112802c7c79}\Default";
        const string DotNetKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        readonly SensorHealthBasics sensorHealthBasics = new SensorHealthBasics();

        [Fact]
        public void SensorIdsAndProxyValuesAreReadOrReportedMissing()
        {
            // These bytes must come back as upper-case hex without separators.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + SensorKey, "CID", new byte[] { 0xAB, 0x01, 0x2F }, RegistryValueKind.Binary);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + SensorKey, "AID", new byte[] { 0x0C, 0xD4 }, RegistryValueKind.Binary);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + SensorKey, "ProxyHost", "proxy.corp.example");
            // ProxyPort exists only under Backup, so the main key must report it missing while the
            // Backup check finds it.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + SensorKey + @"\Backup", "ProxyPort", "3128");
            try
            {
                Assert.Equal("AB012F", sensorHealthBasics.GetCID());
                Assert.Equal("0CD4", sensorHealthBasics.GetAID());
                string[] proxy = sensorHealthBasics.CheckCSSimpleStoreKeyProxy().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                Assert.Equal("Sensor ProxyHost: proxy.corp.example", proxy[0]);
                Assert.Matches(@"^Sensor ProxyPort: Error - .*\\Default\\ProxyPort doesn't exist$", proxy[1]);
                Assert.EndsWith("Sensor Backup ProxyPort: 3128", sensorHealthBasics.CheckCSSimpleStoreBackupProxy());
            }
            finally
            {
                // Deleting the tree also removes the Backup subkey.
                Registry.LocalMachine.DeleteSubKeyTree(SensorKey);
            }
            // With the key gone, the result is the same "doesn't exist" text as for a missing
            // value.
            Assert.Equal(@"Error - HKEY_LOCAL_MACHINE\" + SensorKey + @"\CID doesn't exist", sensorHealthBasics.GetCID());
            Assert.Contains(@"Backup\ProxyHost doesn't exist", sensorHealthBasics.CheckCSSimpleStoreBackupProxy());
        }

        [Fact]
        public void DotNetReleaseMapsToItsVersionAtEachBoundary()
        {
            try
            {
                // Each pair sits at a table boundary: 528039 and 394801 are one below an entry and
                // must fall to the next version down.
                foreach (var release in new[] { Tuple.Create(528040, "4.8 or later", true), Tuple.Create(528039, "4.7.2", true),
                    Tuple.Create(394802, "4.6.2", true), Tuple.Create(394801, "4.6.1", true), Tuple.Create(378389, "4.5", true) })
                {
                    Registry.SetValue(DotNetKey, "Release", release.Item1, RegistryValueKind.DWord);
                    Assert.Equal(".NET Framework Version: " + release.Item2, sensorHealthBasics.Get45PlusFromRegistry());
                    Assert.Equal(".NET Framework 4.5 or later installed: True" + Environment.NewLine, sensorHealthBasics.CheckDotNet45());
                }
                // One below the lowest entry, so no version matches and the 4.5 check is False.
                Registry.SetValue(DotNetKey, "Release", 378388, RegistryValueKind.DWord);
                Assert.Equal("No .NET Framework 4.5 or later version detected", sensorHealthBasics.Get45PlusFromRegistry());
                Assert.Equal(".NET Framework 4.5 or later installed: False" + Environment.NewLine, sensorHealthBasics.CheckDotNet45());
            }
            finally
            {
                // OpenSubKey is relative to LocalMachine, so the hive prefix is stripped. The key
                // must be opened writable to delete the value.
                using (RegistryKey dotNet = Registry.LocalMachine.OpenSubKey(DotNetKey.Substring(@"HKEY_LOCAL_MACHINE\".Length), true))
                {
                    dotNet.DeleteValue("Release");
                }
            }
            // With the value deleted, the missing-value text is returned instead of a version.
            Assert.StartsWith("Error - ", sensorHealthBasics.Get45PlusFromRegistry());
        }

        [Fact]
        public void InstalledProgramsAreListedFromEachUninstallView()
        {
            string native = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SecurityTestNative";
            string wow = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\SecurityTestWow";
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + native, "DisplayName", "Native Tool");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + native, "DisplayVersion", "2.1");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + wow, "DisplayName", "Wow Tool");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + wow, "DisplayVersion", "1.0");
            try
            {
                Assert.Contains("Native Tool  2.1", sensorHealthBasics.GetInstalled());
                // Each view must list only its own uninstall key, never the other one.
                Assert.DoesNotContain("Wow Tool", sensorHealthBasics.GetInstalled());
                Assert.Contains("Wow Tool  1.0", sensorHealthBasics.GetInstalled32());
                Assert.DoesNotContain("Native Tool", sensorHealthBasics.GetInstalled32());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(native);
                Registry.LocalMachine.DeleteSubKeyTree(wow);
            }
        }

        [Fact]
        public void FolderListingShowsEachFileOrReportsTheMissingFolder()
        {
            TestFolders.UseNewFolder();
            Directory.CreateDirectory(GlobalConstants.csCrashDumpDirectory);
            File.WriteAllText(GlobalConstants.csCrashDumpDirectory + "\\sensor.dmp", "12345");
            // A fixed write time makes the listing line exact. Both sides format the date with the
            // same culture.
            File.SetLastWriteTime(GlobalConstants.csCrashDumpDirectory + "\\sensor.dmp", new DateTime(2026, 1, 2, 3, 4, 5));

            Assert.Equal("sensor.dmp  5 bytes  " + new DateTime(2026, 1, 2, 3, 4, 5) + Environment.NewLine
                + GlobalConstants.csCrashDumpDirectory + ": 1 files, 5 bytes", sensorHealthBasics.ListCSDumpFiles());

            Directory.Delete(GlobalConstants.csCrashDumpDirectory, true);
            // After the folder is deleted, the check returns an error line instead of throwing.
            Assert.Equal("Error - " + GlobalConstants.csCrashDumpDirectory + " doesn't exist", sensorHealthBasics.ListCSDumpFiles());
        }
    }
}

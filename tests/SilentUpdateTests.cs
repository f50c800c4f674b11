using Newtonsoft.Json.Linq;
using SOLRATRA.NetTools.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace IMSilentUpdate.Tests
{
    /// <summary>
    /// IMSilentUpdate.exe run as the scheduler runs it (stubs/run.sh), against the stand-ins that
    /// stubs/setup.sh sets up.
    /// </summary>
    public class SilentUpdateTests : IDisposable
    {
        private const string UNINSTALL_KEY = InstallManagerDataTests.UNINSTALL_KEY;
        private const string BIOS_KEY = @"HARDWARE\DESCRIPTION\System\BIOS";
        private const string SETTINGS = FlagRegistryHelper.SETTINGS_KEY;
        private const string LAST_RUN = "SOLRATRAUpdateLastRunTime";
        private const string INSTALLER = "https://downloads.vendor.example/installer/SOLRATRAInstallationManager.exe";
        /// <summary>
        /// The download whose file the signer check is expected to reject, so it is deleted without
        /// being launched.
        /// </summary>
        private const string OTHER_SIGNER_INSTALLER = "https://downloads.vendor.example/installer/other-signer/SOLRATRAInstallationManager.exe";
        private const string PLATFORMS = @"{""DynamicURL"":[{""PlatformGroupUpdateDesc"":""Archon"",""Platforms"":[{""Manufacturer"":""Torritix Inc."",""Model"":[""AW-R16""],""Folder"":""AWR16""}]}]}";
        /// <summary>
        /// Expected recorded arguments without consent; ARCHON_LINE is expected with consent over a
        /// day old and an active session.
        /// </summary>
        private const string INTREPID_LINE = "/silent /ISFeatureInstall:SOLRATRA_core,Display,OC,Peripheral,Audio";
        private const string ARCHON_LINE = "/silent /ISFeatureInstall:TorritixCoreService,SOLRATRA_core,GameLibrary,FX,Peripheral,Display,OC";

        /// <summary>
        /// Walks up from the test output folder to the first folder that contains stubs; the
        /// scripts run from there.
        /// </summary>
        private static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        private static readonly string Served = Path.Combine(Root, "stubs", ".state", "www", "non_du");
        private static readonly string InstallerArgs = Path.Combine(Path.GetTempPath(), "SOLRATRAInstallationManager.args");
        private readonly RegistryValues registry = new RegistryValues();

        public SilentUpdateTests()
        {
            if (Directory.Exists(Served))
            {
                // Moved aside, not deleted, so Dispose can put an earlier served folder back after
                // deleting this test's one.
                Directory.Move(Served, Served + ".saved");
            }
            // The arguments file is the only sign that the installer ran, so a leftover from an
            // earlier run must go; File.Delete ignores a missing file.
            File.Delete(InstallerArgs);
            // All values go through the one RegistryValues instance, so Dispose undoes them, and
            // any that tests add, in reverse order.
            registry.Set(UNINSTALL_KEY, "UninstallString", @"""C:\Program Files\SOLRATRA\uninstall.exe""")
                .Set(UNINSTALL_KEY, "DisplayVersion", "5.0.0.0")
                .Set(SETTINGS, LAST_RUN, null)
                .Set(SETTINGS, "ArchonUpgradeConsent", null)
                .Set(SETTINGS, "ArchonUpgradeConsentTime", null)
                .Set(SETTINGS, "SOLRATRAMetadataTestLocation", null)
                .Set(SETTINGS, "DeviceMetadataTestEnabled", null)
                .Set(BIOS_KEY, "SystemManufacturer", "Torritix Inc.")
                .Set(BIOS_KEY, "SystemProductName", "AW-R16");
            Publish(IsUpdateXml("5.2.0.0", INSTALLER), ".xml");
        }

        public void Dispose()
        {
            registry.Dispose();
            Directory.Delete(Served, true);
            if (Directory.Exists(Served + ".saved"))
            {
                Directory.Move(Served + ".saved", Served);
            }
        }

        [Fact]
        public void UnderADaySinceTheLastCheckNothingIsChecked()
        {
            // One hour is under the 24-hour rule, so the run exits 0 without launching the
            // installer.
            registry.Set(SETTINGS, LAST_RUN, DateTime.UtcNow.AddHours(-1).ToString("o"));
            Assert.Equal(0, Run(null));
            Assert.False(File.Exists(InstallerArgs));
        }

        [Fact]
        public void WithoutConsentTheIntrepidVersionIsInstalledSilently()
        {
            Assert.Equal(0, Run(null));
            Assert.Equal(INTREPID_LINE, File.ReadAllText(InstallerArgs));
            AssertNoInstallerLeftInTemp();
        }

        [Fact]
        public void VersionNotNewerThanInstalledIsNotLaunched()
        {
            // An equal version is not newer, so nothing is launched.
            registry.Set(UNINSTALL_KEY, "DisplayVersion", "5.2.0.0");
            Assert.Equal(0, Run(null));
            Assert.False(File.Exists(InstallerArgs));
        }

        [Fact]
        public void ConsentUnderADayOldStopsAndForgetsTheRun()
        {
            // Consent one hour old is under a day. The run stops with 0 and removes the last-run
            // value, so the 24-hour rule does not hold back the next run.
            GiveConsent(DateTime.UtcNow.AddHours(-1));
            Assert.Equal(0, Run(null));
            Assert.False(File.Exists(InstallerArgs));
            Assert.Null(Value(SETTINGS, LAST_RUN));
        }

        [Fact]
        public void ConsentUsesThePlatformFolderAndVersion6NeedsAnActiveSession()
        {
            GiveConsent(DateTime.UtcNow.AddHours(-25));
            Publish(PLATFORMS, ".json");
            // Published under the folder that the platform list gives for the BIOS model, offering
            // version 6.0.0.0.
            Publish(IsUpdateXml("6.0.0.0", INSTALLER), ".xml", "AWR16");

            // An exit status is 8 bits here, so 1459 arrives as 1459 & 0xFF.
            Assert.Equal(1459 & 0xFF, Run(null));
            // Without a console session the installer is not launched, and the last-run value is
            // cleared as in the young-consent case.
            Assert.False(File.Exists(InstallerArgs));
            Assert.Null(Value(SETTINGS, LAST_RUN));

            // With STANDIN_CONSOLE_SESSION set to "1", the same offer launches with ARCHON_LINE.
            Assert.Equal(0, Run("1"));
            Assert.Equal(ARCHON_LINE, File.ReadAllText(InstallerArgs));
        }

        [Fact]
        public void PlatformListWhoseSignatureFailsFallsBackToIntrepid()
        {
            GiveConsent(DateTime.UtcNow.AddHours(-25));
            Publish(PLATFORMS, ".json");
            Publish(IsUpdateXml("6.0.0.0", INSTALLER), ".xml", "AWR16");
            string envelopeFile = Path.Combine(Served, "products", "FXMetadata2", "PlatformUpdate.json");
            JObject envelope = JObject.Parse(File.ReadAllText(envelopeFile));
            // A trailing space changes the payload while the old Signature stays. Verification
            // fails, and even with an active session the run launches INTREPID_LINE.
            envelope["Payload"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(PLATFORMS + " "));
            File.WriteAllText(envelopeFile, envelope.ToString());

            Assert.Equal(0, Run("1"));
            Assert.Equal(INTREPID_LINE, File.ReadAllText(InstallerArgs));
        }

        [Fact]
        public void InstallerOfAnotherSignerIsRemovedUnlaunched()
        {
            // Replaces the default offer with the same version downloaded from the other address.
            Publish(IsUpdateXml("5.2.0.0", OTHER_SIGNER_INSTALLER), ".xml");
            Assert.Equal(0, Run(null));
            Assert.False(File.Exists(InstallerArgs));
            AssertNoInstallerLeftInTemp();
        }

        private void GiveConsent(DateTime time)
        {
            registry.Set(SETTINGS, "ArchonUpgradeConsent", 1).Set(SETTINGS, "ArchonUpgradeConsentTime", time.ToString("o"));
        }

        private static string IsUpdateXml(string version, string url)
        {
            return "<Metadata><Version>" + version + "</Version><UpdateMetadata><Url>" + url + "</Url></UpdateMetadata></Metadata>";
        }

        private static object Value(string keyName, string name)
        {
            // Gives null when the value is missing, which the consent tests assert for the
            // last-run time.
            return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + keyName, name, null);
        }

        private static void AssertNoInstallerLeftInTemp()
        {
            // Checks one folder level below temp for the installer's file name, so a copy left in
            // a download folder fails the test.
            Assert.DoesNotContain(Directory.GetDirectories(Path.GetTempPath()),
                folder => File.Exists(Path.Combine(folder, "SOLRATRAInstallationManager.exe")));
        }

        private static void Publish(string content, string extension, string folder = "")
        {
            // The content goes to temp as published.xml or published.json, and publish.sh receives
            // that file and the target folder.
            string file = Path.Combine(Path.GetTempPath(), "published" + extension);
            File.WriteAllText(file, content);
            Assert.Equal(0, Bash("stubs/publish.sh " + file + " " + folder, null));
        }

        private static int Run(string consoleSession)
        {
            return Bash("stubs/run.sh", consoleSession);
        }

        private static int Bash(string arguments, string consoleSession)
        {
            var start = new ProcessStartInfo("bash", arguments) { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true };
            // Removed first so that a value from the runner's own environment never reaches a run;
            // only Run("1") sets it.
            start.EnvironmentVariables.Remove("STANDIN_CONSOLE_SESSION");
            if (consoleSession != null)
            {
                start.EnvironmentVariables["STANDIN_CONSOLE_SESSION"] = consoleSession;
            }
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child
                // process before it exits.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private static string FindRoot(string folder)
        {
            return Directory.Exists(Path.Combine(folder, "stubs")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar)));
        }
    }
}

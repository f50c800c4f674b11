/*
 * Reads flags, test settings and timestamps from the 64-bit view of HKLM, and writes the
 * scheduler's last-run time. Each read opens the key afresh through ReadValue, so a missing key or
 * value reads as null, and callers turn that into empty, null or false. The last-run and consent
 * times share one 24-hour rule, compared against the current UTC time.
 */
using Microsoft.Win32;
using System;
using System.Globalization;

namespace SOLRATRA.NetTools.Helpers
{
    /// <summary>
    /// Flags and times under HKLM\SOFTWARE\SOLRATRA\InstallManager, and the BIOS's system information.
    /// Times are strings in the round-trip format ("o").
    /// </summary>
    public static class FlagRegistryHelper
    {
        public const string SETTINGS_KEY = @"SOFTWARE\SOLRATRA\InstallManager";
        private const string BIOS_KEY = @"HARDWARE\DESCRIPTION\System\BIOS";
        private const string LAST_RUN_TIME = "SOLRATRAUpdateLastRunTime";
        private const string CONSENT_TIME = "ArchonUpgradeConsentTime";

        public static string SOLRATRAMetadataTestLocation()
        {
            // A missing or non-string value gives an empty string, not null.
            return ReadValue(SETTINGS_KEY, "SOLRATRAMetadataTestLocation") as string ?? string.Empty;
        }

        public static bool readIsDeviceMetadataTestEnabled()
        {
            // Only a non-zero DWORD, read back as a boxed int, counts; a string "1" reads as
            // false.
            return ReadValue(SETTINGS_KEY, "DeviceMetadataTestEnabled") is int flag && flag != 0;
        }

        public static string SystemInformation(string name)
        {
            return ReadValue(BIOS_KEY, name) as string;
        }

        public static bool AskConsentForArchonUpgrade()
        {
            return ReadValue(SETTINGS_KEY, "ArchonUpgradeConsent") is int consent && consent != 0;
        }

        public static bool Has24HoursElapsedSinceLastUserConsentForArchonMigration()
        {
            return Has24HoursElapsedSince(CONSENT_TIME);
        }

        /// <summary>
        /// True when no check is recorded or the last one is 24 hours old or more; then now is recorded.
        /// </summary>
        public static bool ProceedWithSOLRATRAUpdateThroughScheduler()
        {
            // The check runs before now is recorded, so a second call within 24 hours returns
            // false.
            if (!Has24HoursElapsedSince(LAST_RUN_TIME))
            {
                return false;
            }
            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = root.CreateSubKey(SETTINGS_KEY))
            {
                key.SetValue(LAST_RUN_TIME, DateTime.UtcNow.ToString("o"));
            }
            return true;
        }

        public static void RemoveSOLRATRAUpdateLastRunStatus()
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = root.OpenSubKey(SETTINGS_KEY, true))
            {
                // The false argument makes a missing value no error; a missing key leaves key
                // null, and nothing happens.
                key?.DeleteValue(LAST_RUN_TIME, false);
            }
        }

        private static bool Has24HoursElapsedSince(string name)
        {
            // A missing, non-string or unparsable time counts as elapsed, so a first run always
            // proceeds. Example: a time recorded 25 hours ago gives 25 >= 24 and true; one
            // recorded an hour ago gives false.
            return !(ReadValue(SETTINGS_KEY, name) is string text
                && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime time))
                || DateTime.UtcNow - time.ToUniversalTime() >= TimeSpan.FromHours(24);
        }

        private static object ReadValue(string keyName, string name)
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = root.OpenSubKey(keyName))
            {
                return key?.GetValue(name);
            }
        }
    }
}

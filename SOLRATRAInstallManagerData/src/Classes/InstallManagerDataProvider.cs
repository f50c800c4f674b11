/*
 * Reads the installed manager's path and version from its uninstall registry entry and compares
 * that version with downloaded update metadata to decide whether an update is available. It also
 * maps install options to command-line arguments. isUpdateAvailable first refreshes
 * InstallManagerData through getInstallManagerData, then asks the assigned IUpdateMetadataManager
 * for metadata. UpdateMetadataManager must be set before isUpdateAvailable is called.
 */
using SOLRATRA.InstallManagerData.Factories;
using SOLRATRA.InstallManagerData.Interface;
using SOLRATRA.NetTools;
using Microsoft.Win32;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace SOLRATRA.InstallManagerData.Classes
{
    public class InstallManagerDataProvider : IInstallManagerDataProvider
    {

		public ILogger Logger { get; set; }
		public IUpdateMetadataManager UpdateMetadataManager { get; set; }
		public InstallManagerInfo InstallManagerData { get; private set; }

        /// <summary>
        /// updateInfo is always assigned. It is null when the metadata download or deserialization
        /// fails, and it holds the metadata otherwise, even when no update is needed. The method
        /// returns true only when the metadata is valid and the installed version is lower.
        /// </summary>
        public bool isUpdateAvailable(out Metadata updateInfo, bool staticUrl = false)
        {
			Logger?.WriteLine("isUpdateAvailable Begin");
            var installmgr = getInstallManagerData();
            (bool retVal, Metadata upInfo) = UpdateMetadataManager.DownloadAndVerifyUpdateMetadata(staticUrl);
            updateInfo = upInfo;
			if (retVal)
            {
                if (installmgr?.InstallVersion < updateInfo.GetVersion())
                {
                    Logger?.WriteLine("InstallManagerDataProvider.isUpdateAvailable() A new version of Install Manager is available [Version=" + updateInfo.GetVersion().ToString() + "]");
					return true;
                }
            }

			Logger?.WriteLine("isUpdateAvailable End");
			return false;
        }

        public InstallManagerInfo getInstallManagerData()
        {
			// A new object is created on every call, so values from an earlier read never linger.
			// InstallPath and InstallVersion stay null on any path that does not set them.
			InstallManagerData = new InstallManagerInfo();
			Logger?.WriteLine("getInstallManagerData Begin");

            try
            {
				// The 64-bit view is opened, but the path names WOW6432Node explicitly, so it
				// reads the 32-bit uninstall entry under that product subkey.
				using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				{
					using (RegistryKey uninstallKey = root.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{D2DA930B-CB5D-4DD6-BF62-BE6C310A353D}", false))
					{
						if (uninstallKey != null)
						{
							// Extract the path
							Match match = Regex.Match(uninstallKey.GetValue("UninstallString") as string, @"""(.*)\\(.*\..*)[\\]?""", RegexOptions.IgnoreCase);
							// The regex expects a quoted string. Group 1 greedily captures the
							// folder up to the last backslash, and group 2 captures a file name
							// containing a dot. Example: "C:\A\B\setup.exe" -r gives C:\A\B and
							// setup.exe, recombined as C:\A\B\setup.exe. A missing UninstallString
							// makes Regex.Match throw, which the catch logs. No match leaves both
							// fields null.
							if (match.Success)
							{
								InstallManagerData.InstallPath = Path.Combine(match.Groups[1].Value, match.Groups[2].Value);

								object display = uninstallKey.GetValue("DisplayVersion");
								Logger?.WriteLine("DisplayVersion: " + display?.ToString());
								if (display != null)
								{
									System.Version version;
									// TryParse sets version to null when DisplayVersion is not a
									// valid version string, and that null is stored as is.
									System.Version.TryParse(display.ToString(), out version);
									InstallManagerData.InstallVersion = version;
								}
							}
						}
						else
                        {
							// A missing key is treated as not installed.
							InstallManagerData.InstallVersion = new System.Version("0.0.0.0");
						}
					}
				}
			}
			catch (Exception e)
			{
                Logger?.WriteError("isInstallManagerInstalled Error", null, e.ToString());
			}

            Logger?.WriteLine("getInstallManagerData End");

            return InstallManagerData;
        }

        /// <summary>
        /// Only exact enum values are matched. Unlisted combinations such as Core | Display, and
        /// single flags such as Silent, fall to the default empty string. Example: All (62) gives
        /// the five-feature list without /silent.
        /// </summary>
        public string getCLIParam(InstallManagerParam param)
        {
            switch(param)
            {
                case InstallManagerParam.Core:
                    return "/ISFeatureInstall:SOLRATRA_core";
                case InstallManagerParam.OCControl:
                    return "/ISFeatureInstall:OC";
                case InstallManagerParam.All:
                    return "/ISFeatureInstall:SOLRATRA_core,Display,OC,Peripheral,Audio";
                case InstallManagerParam.AllSilentWithToast:
                    return "/silent /ISFeatureInstall:SOLRATRA_core,Display,OC,Peripheral,Audio";
                case InstallManagerParam.AllSilentWithoutToast:
                    return "/silent /ISFeatureInstall:SOLRATRA_core,Display,OC,Peripheral,Audio" +
						" /IS_TOAST_DISABLE:YES";
				case InstallManagerParam.ArchonUpdateWithToast:
					return "/silent /ISFeatureInstall:TorritixCoreService,SOLRATRA_core,GameLibrary,FX,Peripheral,Display,OC";
				case InstallManagerParam.ArchonUpdateWithoutToast:
					return "/silent /ISFeatureInstall:TorritixCoreService,SOLRATRA_core,GameLibrary,FX,Peripheral,Display,OC" +
						" /IS_TOAST_DISABLE:YES";
				default:
					return "";
            }
        }
    }
}

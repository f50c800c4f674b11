/*
 * Downloads an installer executable into a fresh, uniquely named temp folder, then runs it
 * elevated with the given arguments and removes it afterward. DownloadInstallManagerToTemp builds
 * the download from the metadata URL and returns the saved path, or an empty string on failure.
 * LaunchInstallerSilent takes that path and starts the file only if it exists and passes the
 * signature check. It waits for the process to finish and can delete both the file and its folder.
 * Errors are logged and become return values instead of being thrown.
 */
using SOLRATRA.InstallManagerData.Interface;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Classes;
using SOLRATRA.NetTools.Helpers;
using SOLRATRASecurity;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SOLRATRA.InstallManagerData.Classes
{
    public class InstallManagerController : IInstallManagerController
	{
		/// <summary>
		/// Every download uses this same file name. Each download goes into its own GUID folder, so
		/// the fixed name never collides with an earlier one.
		/// </summary>
		private const string InstallManager = "SOLRATRAInstallationManager.exe";
		private string m_path = string.Empty;
		public ILogger Logger { get; set; }

		public bool LaunchInstallerSilent(string filename, string inputarg, bool cleanup = true)
		{
			Logger?.WriteLine("LaunchInstallerSilent Begin");
			Logger?.WriteLine("File name: " + filename);
			bool ret = false;

			try
			{
				TorritixDigitalSignatureVerifier signatureVerifier = new TorritixDigitalSignatureVerifier();
				// The launch is skipped unless the file exists and the signature verifier accepts
				// it. The cleanup block below runs whether or not the launch happened.
				if ((filename != null) && File.Exists(filename) && signatureVerifier.IsTorritixSigned(filename))
				{
					// The runas verb with shell execute asks for elevation. If elevation is
					// declined, Start throws Win32Exception, which the inner catch logs so that
					// cleanup still runs.
					using (Process p = new Process()
					{
						StartInfo = new ProcessStartInfo()
						{
							FileName = filename,
							Arguments = inputarg,
							Verb = "runas",
							UseShellExecute = true
						}
					})
					{
						try
						{
							// ret reports only whether Start succeeded, not the installer's exit
							// code. The wait is capped at 30 * 60 * 1000 = 1,800,000 ms (30
							// minutes), and the exit code is logged only if the process ends
							// within that time.
							ret = p.Start();
							if (p.WaitForExit(30 * 60 * 1000))
							{
								Logger?.WriteLine("SOLRATRAInstallationManager Process ExitCode: " + p.ExitCode.ToString());
							}
						}
						catch (Win32Exception exception)
						{
							Logger?.WriteLine("LaunchInstallerSilent Exception: " + exception.Message);
						}
					}
				}

				if (cleanup && (filename != null) && (File.Exists(filename)))
				{
					// The delete is tried up to five times, one second apart, while the file still
					// exists. The containing folder is removed afterward, and Directory.Delete
					// needs it to be empty; any exception lands in the outer catch.
					int count = 0;
					do
					{
						File.Delete(filename);
						count++;
						Thread.Sleep(1000);
					}
					while (File.Exists(filename) && count < 5);
					Directory.Delete(Path.GetDirectoryName(filename));
				}
			}
			catch (Exception exception)
			{
				Logger?.WriteLine("LaunchInstallerSilent Exception: " + exception.Message);
			}

			Logger?.WriteLine("LaunchInstallerSilent End");
			return ret;
		}

		public string DownloadInstallManagerToTemp(Metadata updateInfo)
		{
			Logger?.WriteLine("DownloadInstallManagerToTemp Begin");
			string retLocation = string.Empty;
			try
			{
				// A new GUID folder under the temp path isolates each download, for example
				// <temp>\<guid>\<InstallManager file name>.
				string uniqueId = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
				Directory.CreateDirectory(uniqueId);
				LiteFileDownloader liteFileDownloader = new LiteFileDownloader();
				string downloadLocation = Path.Combine(uniqueId, InstallManager);
				// retLocation stays empty unless the downloader reports success, so callers can
				// test the result for an empty string.
				if(liteFileDownloader.DownloadFile(updateInfo.GetUpdateMetadata().Url, downloadLocation))
				{
					retLocation = downloadLocation;
					m_path = downloadLocation;
				}
			}
			catch(Exception exception)
			{
				Logger?.WriteLine("DownloadInstallManagerToTemp Exception: " + exception.Message);
			}

			Logger?.WriteLine("location: " + retLocation);
			Logger?.WriteLine("DownloadInstallManagerToTemp End");
			return retLocation;
		}
	}
}

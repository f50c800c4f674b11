/*
 * Contract for fetching the installer into a temp folder and launching it elevated, with optional
 * cleanup afterward.
 */
using SOLRATRA.NetTools;

namespace SOLRATRA.InstallManagerData.Interface
{
    public interface IInstallManagerController
    {
        ILogger Logger { get; set; }
        string DownloadInstallManagerToTemp(Metadata updateInfo);
        bool LaunchInstallerSilent(string filename, string inparams, bool cleanup = true);
    }
}

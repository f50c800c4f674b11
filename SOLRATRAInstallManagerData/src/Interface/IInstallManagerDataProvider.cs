/*
 * Contract for reading the installed version, checking it against update metadata, and mapping
 * install options to command-line arguments.
 */
using SOLRATRA.InstallManagerData.Classes;
using SOLRATRA.NetTools;

namespace SOLRATRA.InstallManagerData.Interface
{
    public interface IInstallManagerDataProvider
    {
        ILogger Logger { get; set; }
        bool isUpdateAvailable(out Metadata updateInfo, bool staticUrl = false);
        InstallManagerInfo getInstallManagerData();
        string getCLIParam(InstallManagerParam param);
    }
}

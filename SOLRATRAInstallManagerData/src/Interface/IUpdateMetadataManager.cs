/*
 * Contract for downloading update metadata and for looking up a machine's manufacturer and product
 * name in the verified platform JSON held in PlatformUpdateJson.
 */
using SOLRATRA.NetTools;

namespace SOLRATRA.InstallManagerData.Interface
{
    public interface IUpdateMetadataManager
    {
        ILogger Logger { get; set; }
        (bool, Metadata) DownloadAndVerifyUpdateMetadata(bool staticUrl);
        string PlatformUpdateJson { get; set; }
        string[] PlatformUpdateSupportedManufacturers { get; }
        bool CheckPlatformInPlatformUpdateRepository(string systemProductName, string systemManufacturer);
    }
}

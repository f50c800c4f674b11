/*
 * Builds the update-metadata URLs, downloads and deserializes the update metadata, and decides
 * whether this machine uses a per-platform metadata folder. The first read of SOLRATRAMetadataUrl
 * drives the platform check, which runs three steps in order. IsDynamicUpdateSupportedPlatform
 * reads the manufacturer and product name, GetDynamicUpdateSupportedPlatforms downloads
 * PlatformUpdate.json and verifies it into platformUpdateJson, and
 * CheckPlatformInPlatformUpdateRepository looks the machine up and sets folderLocation.
 * DownloadAndVerifyUpdateMetadata then fetches isupdate.xml from that URL, or from the fixed URL
 * when staticUrl is set.
 */
using SOLRATRA.InstallManagerData.Interface;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Classes;
using SOLRATRA.NetTools.Helpers;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace SOLRATRA.InstallManagerData.Classes
{
    public class UpdateMetadataManager : IUpdateMetadataManager
    {
        /// <summary>
        /// The certificate is loaded lazily and cached once it is non-null. If loading leaves it
        /// null, the next read tries again, and GetDynamicUpdateSupportedPlatforms refuses to go
        /// on.
        /// </summary>
        public X509Certificate2 PublicCert
        {
            get
            {
                if(publicCert == null)
                {
                    new CertificateHelper().LoadPublicCertificate(out publicCert);
                }
                return publicCert;
            }
        }
        private X509Certificate2 publicCert;
        public const string PLATFORM_UPDATE_FILENAME = "PlatformUpdate.json";
        private const string AKAMAI_METADATA_URL = "https://updates.vendor.example/non_du/products/FXMetadata2";
        private const string AKAMAI_METADATA_TEST_URL = "https://updates.vendor.example/non_du/products/FXMetadata2Test";
        private const string AKAMAI_INTREPID_SOLRATRA_METADATA_URL = "https://updates.vendor.example/non_du/products/InstallManager{0}/{1}";
        private const string AKAMAI_PLATFORM_UPDATE_METADATA_URL = "https://updates.vendor.example/non_du/products/{0}/InstallManager{1}/{2}";
        private const string SUPPORT_TORRITIX = "https://downloads.vendor.example/";
        private const string METADATA_FILENAME = "isupdate.xml";
        public ILogger Logger { get; set; }
        private string solratraMetadataUrl;
        private string folderLocation;
        public string SOLRATRAMetadataUrl
        {
            get
            {
                // The URL is computed on first read and cached. The cached value is never empty
                // afterward, so the platform download and lookup run at most once per instance.
                if (string.IsNullOrEmpty(solratraMetadataUrl))
                {
                    // An empty registry test location selects the Update segment; otherwise
                    // Test/<location> is used.
                    string testLocation = FlagRegistryHelper.SOLRATRAMetadataTestLocation();
                    // IntrepidTOBE || ArchonTOBE as per requirement of dynamic URL 
                    bool DynamicUpdateSupport = IsDynamicUpdateSupportedPlatform() && !string.IsNullOrEmpty(folderLocation);
                    // The method call comes before the folderLocation test because it is what
                    // fills folderLocation. Example: folder X with no test location gives
                    // .../X/InstallManagerUpdate/isupdate.xml. A test location T without a
                    // supported platform gives .../InstallManagerTest/T/isupdate.xml.
                    solratraMetadataUrl = DynamicUpdateSupport ?
                        string.Format(AKAMAI_PLATFORM_UPDATE_METADATA_URL, folderLocation, string.IsNullOrEmpty(testLocation) ? @"Update" : @"Test/" + testLocation, METADATA_FILENAME) : // Dynamic URL
                       string.Format(AKAMAI_INTREPID_SOLRATRA_METADATA_URL, string.IsNullOrEmpty(testLocation) ? @"Update" : @"Test/" + testLocation, METADATA_FILENAME);
                }

                return solratraMetadataUrl;
            }
        }
        private string platformUpdateJson;
        public string PlatformUpdateJson
		{
            get
			{ return platformUpdateJson; }
            set
			{ platformUpdateJson = value; }
		}
        /// <summary>
        /// These names are compared exactly, with case, against the system's reported manufacturer
        /// before anything is downloaded.
        /// </summary>
        private string[] platformUpdateSupportedManufacturers = { "Cyberel", "Torritix Inc." };
        public string[] PlatformUpdateSupportedManufacturers
        {
            get { return platformUpdateSupportedManufacturers; }
        }

        /// <summary>
        /// This is always the non-platform URL. It is recomputed on each read, so a changed
        /// test-location flag takes effect at once.
        /// </summary>
        public string SOLRATRAIntrepidMetadataUrl 
        { 
            get
            {
                string testLocation = FlagRegistryHelper.SOLRATRAMetadataTestLocation();
                return string.Format(AKAMAI_INTREPID_SOLRATRA_METADATA_URL, string.IsNullOrEmpty(testLocation) ? @"Update" : @"Test/" + testLocation, METADATA_FILENAME);

            }
        }
        private string deviceMetadataUrl;
        public string DeviceMetadataUrl
        {
            get
            {
                if (string.IsNullOrEmpty(deviceMetadataUrl))
                {
                    // The value is cached after the first read, with the registry test flag
                    // choosing the test base. The same base also prefixes the PlatformUpdate.json
                    // download.
                    deviceMetadataUrl = !FlagRegistryHelper.readIsDeviceMetadataTestEnabled() ? AKAMAI_METADATA_URL : AKAMAI_METADATA_TEST_URL;
                }
                return deviceMetadataUrl;
            }
        }

        /// <summary>
        /// The checks run cheapest first and short-circuit. The manufacturer must be in the
        /// supported list and the product name non-empty before PlatformUpdate.json is downloaded.
        /// Any exception yields false.
        /// </summary>
        private bool IsDynamicUpdateSupportedPlatform()
        {
            try
            {
                // get information of system manufacturer and system product name
                string systemManufacturer = FlagRegistryHelper.SystemInformation("SystemManufacturer");
                string systemProductName = FlagRegistryHelper.SystemInformation("SystemProductName");
                Logger?.WriteLine("UpdateMetadataManager.IsDynamicUpdateSupportedPlatform(): SystemProductName[" + systemProductName + "], SystemManufacturer[" + systemManufacturer + "]  detected");
                // filter manufacturer (Not Null matches with string inside array)
                if (!string.IsNullOrEmpty(systemManufacturer) && platformUpdateSupportedManufacturers.Contains(systemManufacturer)
                    && !string.IsNullOrEmpty(systemProductName)           // sysProductSKU not null
                    && GetDynamicUpdateSupportedPlatforms()             // download and verify the platform update file
                    && CheckPlatformInPlatformUpdateRepository(systemProductName, systemManufacturer)   // filter platform name
                    ) return true;             
            }
            catch (Exception e)
            {
                Logger?.WriteError("Exception while reading the product name and manufacturer from the system: " + e.Message, null, null);
            }
            return false;
        }

        // Check the platform qualifies for dynamic update feature
        public bool CheckPlatformInPlatformUpdateRepository(string systemProductName, string systemManufacturer)
        {
            // folderLocation is cleared first, so a failed or unmatched lookup cannot leave an
            // earlier folder in place.
            try
            {
                // search list of platformsByManufacturers
                folderLocation = string.Empty;
                // platformUpdateJson is read as already verified JSON, set by
                // GetDynamicUpdateSupportedPlatforms or through the PlatformUpdateJson setter. If
                // it is empty, no match is possible.
                if (!string.IsNullOrEmpty(platformUpdateJson))
                {
                    // Flattens every group's platforms in file order and takes the first entry
                    // whose Manufacturer equals the given one and whose Model list contains the
                    // product name exactly. JSON that deserializes to null yields null here, and
                    // the method returns false. A null DynamicURL, group, Platforms, Model or
                    // Manufacturer throws inside the query and is caught.
                    PlatformsByManufacturer platform = JsonConvert.DeserializeObject<PlatformUpdateRepository>(platformUpdateJson)//deserialized json
                        ?.DynamicURL//objects platformGroupUpdate
                        .SelectMany(g => g?.Platforms, (g, p) => new { g, p })//objects platformsByManufacturer
                        .Where(g => g.p.Manufacturer.Equals(systemManufacturer) && g.p.Model.Contains(systemProductName))
                        .Select(g => g.p)
                        .FirstOrDefault();
                    
                    if(platform != null)
                    {
                        // Folder may be empty in the file. In that case this still returns true,
                        // but SOLRATRAMetadataUrl falls back to the fixed URL.
                        folderLocation = platform.Folder;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger?.WriteError("CheckPlatformInArchonSupportedPlatformRepository: Deserialization failed: " + e.ToString(), null, null);
            }
            return false;
        }

        // Fetching PlatformUpdate.json from metadata
        private bool GetDynamicUpdateSupportedPlatforms()
        {
            // The JSON is cleared before anything else, so any failure below leaves nothing for
            // the lookup to match.
            platformUpdateJson = string.Empty;
            if (PublicCert == null)
            {
                return false;
            }
            try
            {
                // Downloading the PlatformUpdate.json from METADATA url + /PlatformUpdate.json
                if (!DownloadPlatformUpdateData(PLATFORM_UPDATE_FILENAME, out string locationPlatformUpdateFile))
                    return false;

                if (string.IsNullOrEmpty(locationPlatformUpdateFile) || !File.Exists(locationPlatformUpdateFile))
                    return false;

                Logger?.WriteLine("UpdateMetadataManager.GetDynamicUpdateSupportedPlatforms: PlatformUpdate metadata file downloaded from internet");
                string text = File.ReadAllText(locationPlatformUpdateFile);                
                // The downloaded copy is deleted as soon as its text is read, before verification,
                // so it does not stay in temp whatever the check's outcome.
                File.Delete(locationPlatformUpdateFile);
                SecureJsonHelper helper = new SecureJsonHelper();

                // Only a payload that verifies against PublicCert is kept, and jsonStr is the
                // inner JSON that the lookup deserializes.
                if (!helper.DeserializeAndVerifySecureJson(text, PublicCert, out string jsonStr))
                {
                    Logger?.WriteLine("UpdateMetadataManager.GetDynamicUpdateSupportedPlatforms DeserializeAndVerifySecureJson=FALSE");
                    return false;
                }
                Logger?.WriteLine("UpdateMetadataManager.GetDynamicUpdateSupportedPlatforms DeserializeAndVerifySecureJson=TRUE");
                platformUpdateJson = jsonStr;
                return true;
            }
            catch (Exception e)
            {
                Logger?.WriteError("UpdateMetadataManager.GetDynamicUpdateSupportedPlatforms failed", null, e.ToString());
            }
            return false;
        }
        
        private bool DownloadPlatformUpdateData(string filename, out string outputFilename)
        {
            outputFilename = null;
            var fileUrl = DeviceMetadataUrl + "/" + filename;
            // GetTempFileName creates an empty file for the downloader to write into.
            // outputFilename stays null unless the download reports success.
            var tempFile = Path.GetTempFileName();
            var fileDownloader = new LiteFileDownloader() { Logger = Logger };

            if (fileDownloader.DownloadFile(fileUrl, tempFile))
            {
                outputFilename = tempFile;
                return true;
            }
            return false;
        }

        /// <summary>
        /// staticUrl skips the platform check and uses the fixed URL; otherwise the first call
        /// triggers the check through SOLRATRAMetadataUrl. Success depends on
        /// XmlHelper.DeserializeXml returning true. The temp file is deleted after parsing, and any
        /// failure returns (false, null).
        /// </summary>
        public (bool, Metadata) DownloadAndVerifyUpdateMetadata(bool staticUrl)
        {
            var tempFile = Path.GetTempFileName();
            var fileDownloader = new LiteFileDownloader();
            fileDownloader.Logger = Logger;
            var url = staticUrl ? SOLRATRAIntrepidMetadataUrl : SOLRATRAMetadataUrl;
            if (!fileDownloader.DownloadFile(url, tempFile))
            {
                Logger?.WriteLine("UpdateMetadataManager.DownloaAndVerifyUpdateMetadata() DownloadFile(" + url + ") failed");
                return (false, null);
            }

            Metadata metadata = null;
            bool deserialized = new XmlHelper() { Logger = Logger }.DeserializeXml(tempFile, ref metadata);
            File.Delete(tempFile);
            if (deserialized)
            {
                return (true, metadata);
            }
            else
            {
                Logger?.WriteLine("UpdateMetadataManager.DownloaAndVerifyUpdateMetadata() LoadPublicCertificate failed or DeserializeAndVerifySecureJson failed");
                return (false, null);
            }
        }

        /// <summary>
        /// Returns false with content null when the file is missing or reading throws, and logs the
        /// exception.
        /// </summary>
        private bool readFileContent(string filename, out string content)
        {
            content = null;
            if (!File.Exists(filename))
            {
                return false;
            }

            try
            {
                content = File.ReadAllText(filename);
                return true;
            }
            catch (Exception e)
            {
                Logger?.WriteError("UpdateMetadataManager.readFileContent() Exception:", null, e.ToString());
            }

            return false;
        }

    }
}

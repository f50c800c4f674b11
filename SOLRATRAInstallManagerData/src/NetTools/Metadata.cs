namespace SOLRATRA.NetTools
{
    /// <summary>
    /// What isupdate.xml offers: the installer's version and the address it is downloaded from.
    /// </summary>
    public class Metadata
    {
        public string Version { get; set; }
        public UpdateMetadata UpdateMetadata { get; set; }

        public System.Version GetVersion()
        {
            return new System.Version(Version);
        }

        public UpdateMetadata GetUpdateMetadata()
        {
            return UpdateMetadata;
        }
    }

    public class UpdateMetadata
    {
        public string Url { get; set; }
    }
}

/*
 * Deserializes a Metadata object from an XML file. The caller's metadata is left unchanged, and
 * the error is logged, when opening, parsing or reading the version fails.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SOLRATRA.NetTools.Helpers
{
    public class XmlHelper
    {
        public ILogger Logger { get; set; }

        public bool DeserializeXml(string filename, ref Metadata metadata)
        {
            try
            {
                using (FileStream stream = File.OpenRead(filename))
                {
                    Metadata result = (Metadata)new XmlSerializer(typeof(Metadata)).Deserialize(stream);
                    // A file without a readable version is as malformed as one that is not XML.
                    result.GetVersion();
                    // Assigned only after GetVersion succeeds, so the ref argument never receives
                    // a result whose Version cannot be parsed.
                    metadata = result;
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger?.WriteError("XmlHelper.DeserializeXml(" + filename + ") failed", e, null);
                return false;
            }
        }
    }
}

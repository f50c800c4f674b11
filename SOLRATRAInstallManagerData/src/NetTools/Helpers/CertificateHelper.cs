/*
 * Loads the public certificate file that lies in the assembly's folder and reports through the
 * return value whether it was found.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace SOLRATRA.NetTools.Helpers
{
    public class CertificateHelper
    {
        /// <summary>
        /// The public certificate that verifies PlatformUpdate.json, beside this assembly.
        /// </summary>
        public const string PUBLIC_CERTIFICATE_FILENAME = "PlatformUpdate.cer";

        public bool LoadPublicCertificate(out X509Certificate2 certificate)
        {
            string filename = Path.Combine(Path.GetDirectoryName(typeof(CertificateHelper).Assembly.Location), PUBLIC_CERTIFICATE_FILENAME);
            // A missing file gives false and a null certificate; a present but unreadable file
            // throws from the X509Certificate2 constructor.
            certificate = File.Exists(filename) ? new X509Certificate2(filename) : null;
            return certificate != null;
        }
    }
}

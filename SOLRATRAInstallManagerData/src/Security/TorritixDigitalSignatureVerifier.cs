using System;
using System.Security.Cryptography.X509Certificates;

namespace SOLRATRASecurity
{
    public class TorritixDigitalSignatureVerifier
    {
        private const string TORRITIX_SIGNER = "Torritix Inc.";

        /// <summary>
        /// True only when the file's Authenticode signer chains to a trusted root and is Torritix Inc.
        /// </summary>
        public bool IsTorritixSigned(string filename)
        {
            try
            {
                X509Certificate2 signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(filename));
                return signer.GetNameInfo(X509NameType.SimpleName, false) == TORRITIX_SIGNER
                    && new X509Chain().Build(signer);
            }
            catch (Exception)
            {
                // An unsigned or unreadable file.
                return false;
            }
        }
    }
}

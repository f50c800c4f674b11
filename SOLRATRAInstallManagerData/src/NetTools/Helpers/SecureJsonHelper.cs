using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SOLRATRA.NetTools.Helpers
{
    public class SecureJsonHelper
    {
        /// <summary>
        /// Reads the envelope {"Payload": base64 of the JSON, "Signature": base64 of its RSA-SHA256
        /// signature} and gives the JSON only when the certificate's key verifies the signature.
        /// </summary>
        public bool DeserializeAndVerifySecureJson(string text, X509Certificate2 certificate, out string json)
        {
            json = null;
            try
            {
                JObject envelope = JObject.Parse(text);
                byte[] payload = Convert.FromBase64String((string)envelope["Payload"]);
                byte[] signature = Convert.FromBase64String((string)envelope["Signature"]);
                using (RSA rsa = certificate.GetRSAPublicKey())
                {
                    if (!rsa.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    {
                        return false;
                    }
                }
                json = Encoding.UTF8.GetString(payload);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

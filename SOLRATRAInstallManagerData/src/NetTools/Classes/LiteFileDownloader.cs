/*
 * Downloads one URL to a local file with WebClient. Any exception becomes a false result, and both
 * success and failure are logged through the optional Logger.
 */
using System;
using System.Net;

namespace SOLRATRA.NetTools.Classes
{
    public class LiteFileDownloader
    {
        /// <summary>
        /// May stay null: both log calls use ?., so nothing is then logged and the download still
        /// runs.
        /// </summary>
        public ILogger Logger { get; set; }

        public bool DownloadFile(string url, string filename)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, filename);
                }
                Logger?.WriteLine("LiteFileDownloader.DownloadFile(" + url + ") done");
                return true;
            }
            catch (Exception e)
            {
                Logger?.WriteError("LiteFileDownloader.DownloadFile(" + url + ") failed", e, null);
                return false;
            }
        }
    }
}

/*
 * Gives one process-wide logger that appends timestamped lines to IMSilentUpdate.log in the temp
 * folder. FileLogger locks around each append, so lines from concurrent callers of the same
 * instance do not interleave.
 */
using System;
using System.IO;

namespace SOLRATRA.NetTools.Factories
{
    public static class LoggerFactory
    {
        public const string LOG_FILENAME = "IMSilentUpdate.log";
        /// <summary>
        /// Created once, when the class is first used, so the temp path is fixed at that moment.
        /// </summary>
        public static ILogger LoggerInstance { get; } = new FileLogger(Path.Combine(Path.GetTempPath(), LOG_FILENAME));
    }

    /// <summary>
    /// Appends timestamped lines to one log file.
    /// </summary>
    internal class FileLogger : ILogger
    {
        private readonly object sync = new object();
        private readonly string path;

        public FileLogger(string path)
        {
            this.path = path;
        }

        public void WriteLine(string message)
        {
            lock (sync)
            {
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
            }
        }

        public void WriteError(string message, Exception exception, string details)
        {
            // Example: message "x", an exception whose Message is "y" and null details give "ERROR
            // x y", which WriteLine then timestamps.
            WriteLine("ERROR " + message + (exception == null ? "" : " " + exception.Message) + (details == null ? "" : " " + details));
        }
    }
}

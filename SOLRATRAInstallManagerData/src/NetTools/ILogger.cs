/*
 * Logging contract that FileLogger implements and the downloader and XML helper call.
 */
using System;

namespace SOLRATRA.NetTools
{
    public interface ILogger
    {
        void WriteLine(string message);
        void WriteError(string message, Exception exception, string details);
    }
}

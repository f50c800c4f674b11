/*
 * Holds the install path and version that getInstallManagerData reads from the registry.
 */
using System;

namespace SOLRATRA.InstallManagerData.Classes
{
    public class InstallManagerInfo
    {
        public string InstallPath { get; set; }
        public Version InstallVersion { get; set; }
    }
}

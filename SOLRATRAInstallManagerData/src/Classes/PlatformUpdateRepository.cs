/*
 * Gives the shape of the PlatformUpdate.json payload. DynamicURL holds groups, and each group has
 * a description and a list of per-manufacturer platform entries. The constructors start both lists
 * empty, so a freshly built object has no null lists.
 */
using SOLRATRA.InstallManagerData.Interface;
using System.Collections.Generic;

namespace SOLRATRA.InstallManagerData.Classes
{
    public class PlatformGroupUpdate
    {
        public string PlatformGroupUpdateDesc;
        public List<PlatformsByManufacturer> Platforms;

        public PlatformGroupUpdate()
        {
            Platforms = new List<PlatformsByManufacturer>();
        }

    }

    public class PlatformUpdateRepository : IPlatformUpdateRepository
    {
        public List<PlatformGroupUpdate> DynamicURL { get; set; }

        public PlatformUpdateRepository()
        {
            DynamicURL = new List<PlatformGroupUpdate>();
        }
    }
}

/*
 * Contract for the deserialized root of PlatformUpdate.json, which is a list of platform groups.
 */
using SOLRATRA.InstallManagerData.Classes;
using System.Collections.Generic;

namespace SOLRATRA.InstallManagerData.Interface
{
    public interface IPlatformUpdateRepository
    {
        List<PlatformGroupUpdate> DynamicURL { get; set; }

    }
}

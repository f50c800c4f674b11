/*
 * One manufacturer's entry in PlatformUpdate.json: the model names it covers and the Folder
 * segment that goes into the dynamic metadata URL.
 */
using System.Collections.Generic;

namespace SOLRATRA.InstallManagerData.Classes
{
    public class PlatformsByManufacturer
    {
        public List<string> Model { get; set; }
        public string Manufacturer;
        public string Folder { get; set; }

       public PlatformsByManufacturer()
        {
            Model = new List<string>();
        }
    }
}

/*
 * View model for one update in a permission listing. Its VersionOrder key turns a dotted version
 * string into a decimal for sorting.
 */
using System;

namespace Priletra.update.web.Models
{
    public class UpdatePermission
    {
        public string Bezeichnung { get; set; }

        public string Version { get; set; }

        public string Product { get; set; }

        public int Priorität { get; set; }

        public int Modus { get; set; }

        public int UpdateId { get; set; }

        public bool? IsDownloaded { get; set; }

        public decimal VersionOrder
        {
            get
            {
                string[] Versions = Version.Split('.');
                decimal result = 0;
                ulong  baseMod = 1; 

                foreach(string VersionItem in Versions)
                {
                    // Each later part is divided by a further 10000, so "1.2.3" gives 1 + 2/10000
                    // + 3/100000000 = 1.00020003. decimal.Parse throws on a non-numeric part.
                    result += decimal.Parse(VersionItem) / baseMod;                    
                    baseMod = baseMod * 10000;
                };

                return result;
            }
        }
    }
}

/*
 * Defines a query whose results are stored per workstation. StdQueries lists the built-in queries,
 * and attributes on its members carry the display name and optional filter and formats. The enum
 * constructor reads these by reflection, so adding a built-in query means adding a member with
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Priletra.update.data.Attributes;

namespace Priletra.update.data.Models 
{
    public class UpdateQuery 
    {
        public enum QueryModus
        {
            StdQuery,
            RegQuery
        }

        /// <summary>
        /// ComputerNameIntern and SID carry no StdQueryName, so GetStdQueryName falls back to the
        /// member name.
        /// </summary>
        public enum StdQueries
        {
            ComputerNameIntern = -2,
            SID = -1,
            [StdQueryName("Update.client - Version")]
            SetAppVersion = 0,
            [StdQueryName("Computername")]
            ComputerName = 1,
            [StdQueryName("Netzwerk-Domäne")]
            ComputerDomain = 2,
            [StdQueryName("Plattform")]
            Plattform = 3,
            [StdQueryName("Betriebssystem")]
            WindowsName = 4,
            [StdQueryName("Windows-Versionsnummer")]
            WindowsVersion = 5,
            [StdQueryName("Sprache")]
            Culture = 6,
            [StdQueryName("Physikalischer Speicher (Gesamt)")]
            PhysicalMemory = 7,
            [StdQueryName("Physikalischer Speicher (Frei)")]
            FreePhysicalMemory = 8,
            [StdQueryName("Virtueller Speicher (Gesamt)")]
            VirtualMemory = 9,
            [StdQueryName("Virtueller Speicher (Frei)")]
            FreeVirtualMemory = 10,
            /// <summary>
            /// The named groups Version and Details match the placeholders in the formats below.
            /// For "4.8#Full;" the pattern captures Version "4.8" and Details "Full". Without "#",
            /// Details stays empty.
            /// </summary>
            [StdQueryName(".NET - Version")]
            [StdQueryFilter(@"(?<Version>[^#;]+)(?:#(?<Details>[^;]*))?(?:;|$)")]
            [StdQueryTextFormat("{Version}")]
            [StdQueryToolTipFormat("{Details}")]
            DotNetVersions = 11,
            [StdQueryName("Update-Modus")]
            UpdateMode = 12
        }

        /// <summary>
        /// Looks up the enum field by its name, so Query must be a defined member. An undefined
        /// value such as (StdQueries)99 gives "99", GetField returns null and the call throws.
        /// Without a name attribute the member name itself is returned.
        /// </summary>
        public static object GetStdQueryName(StdQueries Query)
        {
            return typeof(StdQueries).GetField(Query.ToString()).GetCustomAttributes(false).OfType<StdQueryNameAttribute>().Select((x) => x.Name).FirstOrDefault() ?? Query.ToString();
        }

        /// <summary>
        /// Sets Modus to StdQuery. Query stores the enum's number as text, e.g. DotNetVersions
        /// gives "11" and SID gives "-1". Filter and both formats stay null unless the member
        /// carries the attribute.
        /// </summary>
        public UpdateQuery(StdQueries Query)
        {
            Filter = typeof(StdQueries).GetField(Query.ToString()).GetCustomAttributes(false).OfType<StdQueryFilterAttribute>().Select((x) => x.Filter).FirstOrDefault();
            Modus = QueryModus.StdQuery;
            Name = Convert.ToString(GetStdQueryName(Query));
            this.Query = Convert.ToInt32(Query).ToString();
            TextFormat = typeof(StdQueries).GetField(Query.ToString()).GetCustomAttributes(false).OfType<StdQueryTextFormatAttribute>().Select((x) => x.Format).FirstOrDefault();
            ToolTipFormat = typeof(StdQueries).GetField(Query.ToString()).GetCustomAttributes(false).OfType<StdQueryToolTipFormatAttribute>().Select((x) => x.Format).FirstOrDefault();
        }

        /// <summary>
        /// Leaves every property at its default, for building a query that does not come from
        /// StdQueries.
        /// </summary>
        public UpdateQuery() { }

        [Key]
        public int ID { get; set; }
        [Required(AllowEmptyStrings = false)]
        public string Name { get; set; }
        [Required]
        public QueryModus Modus { get; set; }
        public string Query { get; set; }
        public string Filter { get; set; }
        public string TextFormat { get; set; }
        public string ToolTipFormat { get; set; }

        /// <summary>
        /// Rows in WorkstationInfo whose UpdateQueryID points at this query.
        /// </summary>
        public List<WorkstationInfo> WorkstationInfos { get; set; }
    }
}

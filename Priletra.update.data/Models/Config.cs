/*
 * Stores one setting per row as a key from the Configurations enum plus a free-text value.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Priletra.update.data.Models
{
    public class Config
    {
        /// <summary>
        /// Numbering starts at 1 and is explicit, so the stored integer keys stay stable if members
        /// are reordered.
        /// </summary>
        public enum Configurations
        {
            [Description("Adresse(inkl. Port & Protokoll) für den Update-Server")]
            UpdateServerAddress = 1,
            [Description("Adresse(inkl. Port & Protokoll) für den Web-Server")]
            WebServerAddress = 2,
            [Description("Rolle für die Windows-Authentifizierung")]
            AuthenticationRole = 3,
            [Description("Pfad für die Temporären Dateien")]
            CachePfad = 4
        }

        [Key]
        public int ID { get; set; }
        [Required]
        public Configurations ConfigKey { get; set; }
        /// <summary>
        /// Not marked Required, so a key may exist with a null value.
        /// </summary>
        public string ConfigValue { get; set; }
    }
}

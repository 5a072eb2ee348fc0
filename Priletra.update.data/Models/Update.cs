/*
 * Describes one downloadable update with its source address, version, optional checksum and size,
 * and bookkeeping fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Priletra.update.data.Models
{
    public class Update
    {
        [Key]
        public int ID { get; set; }
        [Required]
        public int BaseUpdateID { get; set; }
        [Required(AllowEmptyStrings = false)]
        public string DownloadURL { get; set; }
        public string DownloadURL2 { get; set; }
        [StringLength(50)]
        public string Version { get; set; }
        /// <summary>
        /// Nullable, so an entry may be saved before its checksum or size is known.
        /// </summary>
        public int? CRC { get; set; }
        public int? Size { get; set; }
        public string Bezeichnung { get; set; }
        public string Product { get; set; }
        public int Priorität { get; set; }
        public int Modus { get; set; }
        [Required]
        public DateTime LastAccess { get; set; } = DateTime.Now;
    }
}

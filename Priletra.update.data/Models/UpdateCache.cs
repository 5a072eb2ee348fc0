/*
 * Records a file kept for one Update, linked by UpdateID, with its name, version and a downloaded
 * flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Priletra.update.data.Models
{
    /// <summary>
    /// Maps to the fixed table name UpdateCache.
    /// </summary>
    [Table("UpdateCache")]
    public class UpdateCache
    {
        [Key]
        public int ID { get; set; }
        [Required]
        public int UpdateID { get; set; }
        /// <summary>
        /// Navigation to the Update row whose key is UpdateID.
        /// </summary>
        [ForeignKey("UpdateID")]
        public Update Update { get; set; }
        [StringLength(255)]
        public string Filename { get; set; }
        [StringLength(50)]
        public string Version { get; set; }
        [Required]
        public bool IsDownloaded { get; set; }
    }
}

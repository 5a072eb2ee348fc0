/*
 * Stores one piece of information collected for a workstation, with a display name, text and
 * tooltip.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Priletra.update.data.Models
{
    /// <summary>
    /// Maps to the table WorkstationInfos.
    /// </summary>
    [Table("WorkstationInfos")]
    public class WorkstationInfo
    {
        [Key]
        public int ID { get; set; }
        /// <summary>
        /// Nullable, so an entry need not belong to any UpdateQuery, while WorkstationID is
        /// required by its non-nullable type.
        /// </summary>
        public int? UpdateQueryID { get; set; }
        public int WorkstationID { get; set; }
        [ForeignKey("WorkstationID")]
        public Workstation Workstation { get; set; }
        [ForeignKey("UpdateQueryID")]
        public UpdateQuery Query { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }
}

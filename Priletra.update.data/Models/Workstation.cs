/*
 * Describes one machine by name and SID.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Priletra.update.data.Models
{
    public class Workstation
    {
        [Key]
        public int ID { get; set; }
        public string Name { get; set; }
        public string SID { get; set; }
        /// <summary>
        /// The rows whose WorkstationID points back at this machine.
        /// </summary>
        public List<WorkstationInfo> Infos { get; set; }
    }
}

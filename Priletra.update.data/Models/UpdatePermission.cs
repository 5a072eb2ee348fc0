/*
 * Grants or restricts updates per BaseUpdateID and group SID.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Priletra.update.data.Models
{
    public class UpdatePermission
    {
        /// <summary>
        /// Powers of two, so values combine. Std is zero, meaning no flag set, and HasFlag(Std) is
        /// true for every value.
        /// </summary>
        [Flags]
        public enum PermissionToUpdate 
        {
            Std = 0,
            Denied = 1,
            Allowed = 2,
            Forced = 4
        }

        [Key]
        public int ID { get; set; }
        /// <summary>
        /// Both nullable, so a row may apply without a specific update or group.
        /// </summary>
        public int? BaseUpdateID { get; set; }
        public string GroupSID { get; set; }
        [Required]
        public PermissionToUpdate Permission { get; set; }
    }
}

/*
 * Holds a row with an integer key and a name.
 */
using System.ComponentModel.DataAnnotations;

namespace Priletra.update.data.Models
{
    public class Value
    {
        [Key]
        public int ID { get; set; }
        public string Name { get; set; }
    }
}

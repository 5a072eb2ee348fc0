/*
 * Holds one setting entry as an id with a Bezeichnung and a Wert string.
 */
using System.ComponentModel.DataAnnotations;

namespace Priletra.update.web.Models
{
    public class Setting
    {
        public int Id { get; set; }
        public string Bezeichnung { get; set; }
        public string Wert { get; set; }
    }
}

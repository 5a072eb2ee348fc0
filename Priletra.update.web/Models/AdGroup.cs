/*
 * Pairs a group's Bezeichnung with its SID.
 */
namespace Priletra.update.web.Models
{
    public class AdGroup
    {
        public string Bezeichnung { get; set; }
        public string Sid { get; set; }
    }
}

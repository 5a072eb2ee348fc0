/*
 * Describes a workstation by id, Bezeichnung and SID, together with its WorkstationInfo entries.
 */
namespace Priletra.update.web.Models
{
    public class Workstation
    {
        public int Id { get; set; }
        public string Bezeichnung { get; set; }
        public string Sid { get; set; }
        public WorkstationInfo[] Infos { get; set; }
    }
}

/*
 * One display entry for a workstation: a label, its text and a tooltip.
 */
namespace Priletra.update.web.Models
{
    public class WorkstationInfo
    {
        public string Bezeichnung { get; set; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }
}

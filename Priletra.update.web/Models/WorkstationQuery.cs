/*
 * Carries a stored query between the client and QueryController. In standard mode, Query holds the
 * number of a StdQueries value.
 */
using Priletra.update.data.Models;

namespace Priletra.update.web.Models
{
    public class WorkstationQuery
    {
        public int Id { get; set; }
        public string Bezeichnung { get; set; }
        public UpdateQuery.QueryModus Modus { get; set; }
        public string Query { get; set; }
        public string Filter { get; set; }
        public string TextFormat { get; set; }
        public string ToolTipFormat { get; set; }
    }
}

/*
 * Holds a query for XML serialization: an ID, a mode and a query string, each written as an
 * attribute of an UpdateQuery element.
 */
using System;
using Priletra.update.data.Models;
using System.Xml.Serialization;

namespace Priletra.update.service.Model
{
    [Serializable]

    [XmlRoot(ElementName = "UpdateQuery")]
    public class UpdateQuery
    {
        public UpdateQuery() { }
        public UpdateQuery(Priletra.update.data.Models.UpdateQuery.StdQueries StdQuery)
        {
            Modus = Priletra.update.data.Models.UpdateQuery.QueryModus.StdQuery;
            // The enum member's numeric value is stored as text, so a member with value 3 gives
            // Query "3"; Modus is always StdQuery on this path.
            Query = Convert.ToInt32(StdQuery).ToString();
        }

        [XmlAttribute(AttributeName = "ID")]
        public int ID { get; set; }

        [XmlAttribute(AttributeName = "Mode")]
        public Priletra.update.data.Models.UpdateQuery.QueryModus Modus { get; set; }

        [XmlAttribute(AttributeName = "Query")]
        public string Query { get; set; }
    }
}

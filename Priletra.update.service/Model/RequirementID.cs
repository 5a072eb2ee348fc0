/*
 * Holds one integer ID, written as an XML ID attribute; UpdateEntry keeps a list of these.
 */
using System.Xml.Serialization;

namespace Priletra.update.service.Model {
    public class RequirementID {
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = true)]
        [XmlAttribute(AttributeName = "ID")]
        public int ID;

        public RequirementID() {
        }
    }
}

/*
 * XML <manipulators> element whose maxInternalId text reads as 0 when missing or not an integer.
 */
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("manipulators")]
    public class DocumentManipulators
    {
        [XmlAttribute]
        public string maxInternalId;

        [XmlIgnore]
        public int MaxInternalId { get { int.TryParse(maxInternalId, out int id); return id; } }
    }
}

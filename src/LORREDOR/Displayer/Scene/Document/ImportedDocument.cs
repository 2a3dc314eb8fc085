using System.Xml;
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Document
{
    /// <summary>
    /// An outside document kept in the scene document (the XML of a 2D guideline), found again by external id and index.
    /// </summary>
    public class ImportedDocument
    {
        public enum DocumentFormat
        {
            Guideline2D
        }

        [XmlAttribute]
        public string externalId;

        [XmlAttribute]
        public string index;

        [XmlAttribute]
        public DocumentFormat format;

        [XmlAnyElement]
        public XmlElement document;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public ImportedDocument()
        {
        }

        public ImportedDocument(string externalId, DocumentFormat format, XmlNode document, string index)
        {
            this.externalId = externalId;
            this.format = format;
            // An XmlDocument is stored by its root element, because the field can only hold an
            // XmlElement. Any other node kind leaves it null.
            this.document = document as XmlElement ?? (document as XmlDocument)?.DocumentElement;
            this.index = index;
        }
    }
}

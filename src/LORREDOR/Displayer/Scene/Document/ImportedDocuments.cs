using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("importedDocuments")]
    public class ImportedDocuments
    {
        /// <summary>
        /// Written as a list element holding one document element per entry.
        /// </summary>
        [XmlArray("list")]
        [XmlArrayItem("document")]
        public List<ImportedDocument> list = new List<ImportedDocument>();
    }
}

/*
 * XML <grid> element whose show attribute defaults to true when absent.
 */
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("grid")]
    public class DocumentGrid
    {
        [XmlAttribute]
        public bool show = true;

        public DocumentGrid()
        {
        }

        public DocumentGrid(bool show)
        {
            this.show = show;
        }
    }
}

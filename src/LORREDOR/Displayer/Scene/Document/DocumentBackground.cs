/*
 * XML <background> element whose show attribute turns the scene background on or off, defaulting
 * to shown.
 */
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Scene.Document
{
    [XmlRoot("background")]
    public class DocumentBackground
    {
        [XmlAttribute]
        public bool show = true;

        public DocumentBackground()
        {
        }

        public DocumentBackground(bool show)
        {
            this.show = show;
        }
    }
}

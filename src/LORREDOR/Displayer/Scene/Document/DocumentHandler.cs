using System.IO;
using System.Xml;

namespace LORREDOR.Displayer.Scene.Document
{
    /// <summary>
    /// A scene document (or one of its sections) read forward, element by element.
    /// </summary>
    public class DocumentHandler
    {
        public XmlReader Reader { get; private set; }

        /// <summary>
        /// Whitespace and comments are skipped. With no XmlResolver, external references are not
        /// fetched.
        /// </summary>
        public DocumentHandler(string source) : this(XmlReader.Create(new StringReader(source), new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true, XmlResolver = null }))
        {
        }

        public DocumentHandler(XmlReader reader)
        {
            Reader = reader;
            // Skips the declaration, leaving Reader on the first content node, normally the root
            // element.
            Reader.MoveToContent();
        }
    }
}

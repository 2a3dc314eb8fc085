/*
 * Serializes a DocumentBackground element into the scene XML only when the background is hidden,
 * and returns false if serialization throws.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class BackgroundWriter : ISceneWriterComponent
    {
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            // A shown background writes nothing and still reports success, so a written element
            // always holds the hidden state.
            if (GraphicsManager.GetInstance().ShowBackground)
            {
                return true;
            }

            DocumentBackground documentBackground = new DocumentBackground(GraphicsManager.GetInstance().ShowBackground);

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentBackground));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(writer, documentBackground, ns);
            }
            catch (Exception e)
            {
                Logger.LogError("Error in " + nameof(BackgroundWriter) + " :\n" + e);
                return false;
            }
            return true;
        }
    }
}

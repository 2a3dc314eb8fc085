/*
 * Serializes the grid visibility flag as a DocumentGrid element, and logs and returns false if
 * serialization throws.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class GridWriter : ISceneWriterComponent
    {
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            DocumentGrid documentGrid = new DocumentGrid(GraphicsManager.GetInstance().ShowGrid);

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentGrid));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // The empty prefix mapping keeps XmlSerializer from adding xsi and xsd namespace
                // declarations.
                ns.Add("", "");
                serializer.Serialize(writer, documentGrid, ns);
            }
            catch (Exception e)
            {
                Logger.LogError("Error in " + nameof(GridWriter) + " :\n" + e);
                return false;
            }
            return true;
        }
    }

}

/*
 * Writes the manipulators section, which holds only the current highest manipulator internal id,
 * as a string. The namespace table maps an empty prefix to an empty namespace, so the serializer
 * adds no xmlns declarations to the element. A serialization exception is logged and returns
 * false.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using LORREDOR.Displayer.Scene.Document;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    public class ManipulatorsWriter : ISceneWriterComponent
    {
        public bool Write(XmlWriter writer, DataSerializer dataSerializer = null)
        {
            DocumentManipulators documentManipulators = new DocumentManipulators();
            documentManipulators.maxInternalId = LORREDOR.Manipulation.BaseManipulator.MaxInternalId.ToString();

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DocumentManipulators));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(writer, documentManipulators, ns);
            }
            catch (Exception e)
            {
                Logger.LogError("Error in " + nameof(ManipulatorsWriter) + " :\n" + e);
                return false;
            }
            return true;
        }
    }
}

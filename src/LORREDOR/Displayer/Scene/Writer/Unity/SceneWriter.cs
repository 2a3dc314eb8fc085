/*
 * Builds the scene XML in memory. A Document root holds a globals element, filled by a fixed list
 * of section writers, followed by a children element with every item serialized according to the
 * mode. In ExportComposite mode the globals element stays empty. In SaveGuideline mode a data
 * serializer is created and passed to each section writer. After the XML, it is filled with
 * furniture, notes, starred items and the item hierarchy, and turned into a JSON document. Results
 * are stored per format and read through GetAllDocuments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Scene.Document.DocumentStarItemIcons;
using LORREDOR.Displayer.Scene.FurnitureLocator;

namespace LORREDOR.Displayer.Scene.Writer.Unity
{
    /// <summary>
    /// Writes the scene document (globals sections, then the item tree) and, for a guideline, its JSON data.
    /// </summary>
    public class SceneWriter : ISceneWriter
    {
        /// <summary>
        /// The mode decides whether globals sections are written and whether JSON data is produced,
        /// and it is passed on to the item serializer.
        /// </summary>
        public enum Mode
        {
            SaveGuideline,
            SaveComposite,
            ExportComposite
        }

        private readonly Mode m_mode;
        private readonly List<ISerializableItem> m_items;
        /// <summary>
        /// Output of the last Write, keyed by format: Xml once the XML is built, and JSon only when
        /// guideline data serialization also succeeds.
        /// </summary>
        private readonly Dictionary<DataFormat, string> m_documents = new Dictionary<DataFormat, string>();

        public SceneWriter(Mode mode, List<ISerializableItem> items)
        {
            m_mode = mode;
            // A null item list is treated as empty, which writes an empty children element.
            m_items = items ?? new List<ISerializableItem>();
        }

        public IReadOnlyDictionary<DataFormat, string> GetAllDocuments()
        {
            return m_documents;
        }

        public bool Write()
        {
            // Documents from an earlier call are dropped, so a failed write leaves no stale
            // output.
            m_documents.Clear();
            bool success = true;
            // Only SaveGuideline mode produces JSON data; section writers get null otherwise and
            // skip their data output.
            DataSerializer dataSerializer = m_mode == Mode.SaveGuideline ? new DataSerializer(new GuidelineObject(AppVersion.Instance.ToString())) : null;

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // UTF8Encoding(false) writes no byte-order mark, so the decoded string does
                    // not begin with one.
                    using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("Document");
                        writer.WriteStartElement("globals");
                        if (m_mode != Mode.ExportComposite)
                        {
                            foreach (ISceneWriterComponent component in GetGlobalsWriters())
                            {
                                // &= lets every section writer run even after one fails, while the
                                // overall result still becomes false.
                                success &= component.Write(writer, dataSerializer);
                            }
                        }
                        writer.WriteEndElement();

                        writer.WriteStartElement("children");
                        ItemSerializer itemSerializer = new ItemSerializer(m_mode);
                        foreach (ISerializableItem item in m_items)
                        {
                            itemSerializer.SerializeItem(item, writer);
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                    }
                    // This runs after the XmlWriter is disposed, so its buffered output has been
                    // flushed into the stream before the bytes are decoded.
                    m_documents[DataFormat.Xml] = Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while writing the scene document :\n" + e);
                // An exception from the writer or from item serialization aborts the whole write,
                // and no document is stored.
                return false;
            }

            if (dataSerializer != null)
            {
                // The JSON step runs only after the XML succeeded. Its failure makes the result
                // false but keeps the XML document.
                success &= WriteData(dataSerializer);
            }
            return success;
        }

        /// <summary>
        /// The order of this list is the order of the sections inside globals.
        /// </summary>
        private static List<ISceneWriterComponent> GetGlobalsWriters()
        {
            return new List<ISceneWriterComponent>
            {
                new ImportedDocumentsWriter(),
                new ManipulatorsWriter(),
                new CamerasWriter(),
                new BackgroundWriter(),
                new GridWriter(),
                new NotesWriter(),
                new RulersWriter()
            };
        }

        private bool WriteData(DataSerializer dataSerializer)
        {
            dataSerializer.Furnitures = Furniture.GetFurnitures(SceneManager.GetInstance().GetRootNode());
            // Replaces the list NotesWriter set with the models of all non-deleted notes, without
            // the parent check or the position copy.
            dataSerializer.Notes = HUDNoteV2Manager.Instance.GetAllNotes().Where(note => !note.IsDeleted).Select(note => note.Model).ToList();
            dataSerializer.StarIcons = new List<StarItemIcon>();
            foreach (Item item in SceneManager.GetInstance().GetRootNode().GetComponentsInChildren<Item>())
            {
                if (!item.IsDeleted && HUDStarItemIconsController.Instance.IsNodeStarified(item))
                {
                    dataSerializer.StarIcons.Add(new StarItemIcon { parentId = item.m_id });
                }
            }

            int errorCount = 0;
            foreach (ISerializableItem item in m_items)
            {
                // AddToHierarchy returns a failure count per item. The counts are summed and
                // reported as one warning, not as a failed write.
                errorCount += dataSerializer.AddToHierarchy(item);
            }
            if (errorCount > 0)
            {
                Logger.LogWarning(errorCount + " item(s) could not be added to the guideline data\n");
            }

            string data;
            // If serialization fails, the method returns false and no JSon document is stored.
            if (!dataSerializer.Serialize(out data))
            {
                return false;
            }
            m_documents[DataFormat.JSon] = data;
            return true;
        }
    }
}

/*
 * Writes an item tree to XML depth first. Each item becomes an element named by its item type,
 * carrying id, index and transform attributes, an optional metadata block produced by a shared
 * XmlSerializer, and a children element holding its children written the same way. The mode chosen
 * at construction decides which children are walked and whether model items are flagged as
 * assembled parts while their metadata is written. The static serializer, namespaces and metadata
 * holder are built by the first instance and reused by every later one.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Scene.Writer.Unity;
using UnityEngine;

namespace LORREDOR.Displayer.Items
{
    /// <summary>
    ///     Helper class that can recursively serialize all the scene
    ///     given a root node
    /// </summary>
    public class ItemSerializer
    {
        public SceneWriter.Mode m_mode;

        public ItemSerializer(SceneWriter.Mode mode)
        {
            m_mode = mode;

            // The XmlSerializer is built only once across all instances. The metadata holder is
            // also shared, and its model slot is overwritten on every call, so every instance
            // writes through the same holder.
            if (s_metadataSerializer == null)
            {
                s_metadataSerializer = new XmlSerializer(typeof(ItemMetadata));
                s_emptyNamespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the serializer from adding
                // xmlns attributes to the metadata element.
                s_emptyNamespaces.Add(string.Empty, string.Empty);

                s_itemMetadata = new ItemMetadata();
            }
        }

        /// <summary>
        /// Returns the number of item elements written: 1 for this item plus the counts of its
        /// subtree, so a root with two leaf children returns 3. A null item writes nothing and
        /// counts 0.
        /// </summary>
        public int SerializeItem(ISerializableItem item, XmlWriter writer)
        {
            int itemNodeCount;
            if (item == null)
            {
                Logger.LogError("Item model is undefined!\n");
                return 0;
            }
            itemNodeCount = 1;

            writer.WriteStartElement(item.GetItemType());
            {
                writer.WriteStartAttribute("internalId");
                writer.WriteString(item.GetInternalId());
                writer.WriteEndAttribute();

                writer.WriteStartAttribute("externalId");
                writer.WriteString(item.GetExternalId());
                writer.WriteEndAttribute();

                writer.WriteStartAttribute("index");
                writer.WriteString(item.GetIndex());
                writer.WriteEndAttribute();

                writer.WriteStartAttribute("translate");
                writer.WriteString(item.GetTranslate());
                writer.WriteEndAttribute();

                writer.WriteStartAttribute("rotate");
                writer.WriteString(item.GetRotate());
                writer.WriteEndAttribute();

                writer.WriteStartAttribute("scale");
                writer.WriteString(item.GetScale());
                writer.WriteEndAttribute();

                if (item.IsValid() && item.ShouldSerialize())
                {
                    var modelItem = item as ItemModel;

                    // In composite export or save modes, an ItemModel is marked as an assembled
                    // item part only while its metadata is written. The previous value is restored
                    // afterwards, even when serialization fails, because the exception is caught
                    // and logged first.
                    bool isSerializingAssemblyExport = m_mode == SceneWriter.Mode.ExportComposite
                        || m_mode == SceneWriter.Mode.SaveComposite;

                    bool previousAssemblyValue = false;
                    if (modelItem != null && isSerializingAssemblyExport)
                    {
                        previousAssemblyValue = modelItem.IsAssembledItemPart;
                        modelItem.IsAssembledItemPart = true;
                    }
                    try
                    {
                        // Putting the item into the holder's single slot makes the metadata
                        // element contain only this item's model.
                        s_itemMetadata.metadata3D.Model = item;
                        s_metadataSerializer.Serialize(writer, s_itemMetadata, s_emptyNamespaces);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(
                            $"ItemSerializer.SerializeItem exception :\n{ex}");
                    }

                    if (modelItem != null && isSerializingAssemblyExport)
                    {
                        modelItem.IsAssembledItemPart = previousAssemblyValue;
                    }
                }

                {
                    // Composite exports walk only visible children. Other modes walk all children,
                    // passing false for appendDeletedNodes. The children element is written only
                    // when there is at least one child.
                    var children = m_mode == SceneWriter.Mode.ExportComposite
                        ? item.GetVisibleChildren()
                        : item.GetChildren(false);

                    if (children != null && children.Count > 0)
                    {
                        writer.WriteStartElement("children");
                        for (int i = 0; i < children.Count; i++)
                        {
                            itemNodeCount += SerializeItem(children[i], writer);
                        }
                        writer.WriteEndElement();
                    }
                }
            }
            writer.WriteEndElement();

            return itemNodeCount;
        }

        /// <summary>
        ///     Using default static in C# has some un-intended side effect.
        ///     Since a static initialiser will only be executed one. Each instance
        ///     of ItemSerializer will share the same XmlSerializer.
        ///     Since XmlSerializer are taking a lot of time to construct (because the XmlSerializer,
        ///     is dynamically creating serializer code)
        ///     and a Serializer can produce the a serialization code for its
        ///     initialized type
        /// </summary>
        private static XmlSerializer s_metadataSerializer;

        private static XmlSerializerNamespaces s_emptyNamespaces;

        private static ItemMetadata s_itemMetadata;
    }
}

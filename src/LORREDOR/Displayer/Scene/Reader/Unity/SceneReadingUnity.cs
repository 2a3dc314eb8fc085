/*
 * Builds scene content from the XML sections of a scene document, where each of the four readers
 * consumes its section from the shared sceneDocument.Reader through ISceneReaderComponent.Read.
 * ItemsReader walks an item subtree recursively. For each item element it validates the
 * attributes, spawns a GameObject carrying an Item component, and deserializes an optional
 * metadata element into a model that initializes the item. Each nested "children" element recurses
 * with the new item as parent. ManipulatorsReader, NotesReader and RulersReader each deserialize
 * one section with XmlSerializer and push its values into static or singleton managers, logging
 * any exception and returning false.
 */
using LORREDOR.Displayer.Items;
using LORREDOR.Utils;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Scene.Document;
using LORREDOR.Displayer.Resources;

namespace LORREDOR.Displayer.Scene.Reader.Unity
{
    /// <summary>
    /// Builds the item hierarchy below a root item, counting spawned items in ReadItemCount; the
    /// root, the position offset and the provenance are fixed at construction and shared by every
    /// recursive ReadItem call.
    /// </summary>
    public class ItemsReader : ISceneReaderComponent
    {
        /// <summary>
        /// XML element names compared case-sensitively with == against reader.Name;
        /// GetItemTypeFromElementName and IsAssembledItem both key off these strings.
        /// </summary>
        private class ItemName
        {
            public static string guideline = "Guideline";
            public static string compositeObject3D = "CompositeObject3D";
            public static string modeledPointOfSale = "ModeledPointOfSale";
            public static string internalItem = "InternalItem";
            public static string assembledItem = "AssembledItem";
            public static string furniture = "Furniture";
            public static string bay = "Bay";
            public static string bayBackPanel = "BayBackPanel";
            public static string bayHeader = "BayHeader";
            public static string bayFooter = "BayFooter";
            public static string bayLeftSide = "BayLeftSide";
            public static string bayRightSide = "BayRightSide";
            public static string bayVerticalSeparator = "BayVerticalSeparator";
            public static string bayShelf = "BayShelf";
            public static string bayHook = "BayHook";
        }

        private Item m_rootItem = null;
        private XmlSerializer m_itemMetadataSerializer = null;
        /// <summary>
        /// Incremented right after SpawnItem, so it also counts items whose InitModel later logs an
        /// error and leaves them uninitialized.
        /// </summary>
        private int m_readItemCount = 0;
        public int ReadItemCount { get { return m_readItemCount; } }
        /// <summary>
        /// Added only to the translate of items whose parent is the root, and only when the root is
        /// not an AssembledItem.
        /// </summary>
        private Vector3 m_localPosition = Vector3.zero;
        /// <summary>
        /// Stamped only onto DummyLibItemModel instances in InitModel; other model kinds never
        /// receive it.
        /// </summary>
        private ItemProvenance _itemsProvenance;

        /// <summary>
        /// A null rootItem falls back to the SceneManager root node cast to Item; the metadata
        /// serializer is built once here and reused for every metadata element read.
        /// </summary>
        public ItemsReader(Item rootItem, Vector3 localPosition, ItemProvenance itemsProvenance)
        {
            m_rootItem = rootItem != null ? rootItem : (SceneManager.GetInstance().GetRootNode() as Item);
            m_localPosition = localPosition;
            m_itemMetadataSerializer = new XmlSerializer(typeof(ItemMetadata));
            m_readItemCount = 0;
            _itemsProvenance = itemsProvenance;
        }

        /// <summary>
        /// Reads a subtree starting at the document reader's current node, so the reader must
        /// already sit on the items section. Passing whether the root is an AssembledItem makes
        /// top-level items become assembled parts of it. Always returns true, because errors inside
        /// items are only logged.
        /// </summary>
        public bool Read(DocumentHandler sceneDocument)
        {
            ReadItem(sceneDocument.Reader.ReadSubtree(), m_rootItem, (m_rootItem is AssembledItem));

            return true;
        }

        /// <summary>
        /// Walks every node of the given subtree reader. Each element other than "children" is one
        /// item: its attributes are parsed, the item is spawned and its own subtree is consumed
        /// here, so the outer Read resumes after that item. The "children" wrapper is skipped at
        /// this level so that its item elements are handled directly.
        /// </summary>
        private void ReadItem(XmlReader reader, Item parentItem, bool parentIsAssembledItem)
        {
            bool doRetry = false;
            while(doRetry || reader.Read())
            {
                if (doRetry)
                {
                    doRetry = false;
                }

                //Node Setup
                int internalId = -1;
                // Defaults hold when an attribute is absent. For example, an element with no
                // internalId attribute keeps -1 without raising an error, and one with no
                // externalId keeps "-1" and type DummyLib.
                string externalId = "-1";
                string index = "0"; //Default value for Guidelines only
                Vector3 translate = Vector3.zero;
                Vector3 rotate = Vector3.zero;
                Quaternion rotation = Quaternion.identity;
                Vector3 scale = Vector3.one;

                if (reader.NodeType == XmlNodeType.Element && reader.Name != "children") //Begin reading a node
                {
                    string itemName = reader.Name;

                    // Only set when an externalId attribute is present, because the type of
                    // CompositeObject3D and Furniture depends on it.
                    ItemType itemType = ItemType.DummyLib;
                    bool nodeSetupError = false;


                    //Read and setup items attributes
                    while (reader.MoveToNextAttribute()) //if there die any attribute read error, continue to next node
                    {
                        // Any empty, non-integer or negative value marks the node as failed. For
                        // example, "abc" fails to parse, "-3" is rejected, and "0" is accepted.
                        if (reader.Name == "internalId") // Even if format issue occures with the rest of the item (translate, rotate, scale, etc.) internalId should still be usable. If item is missing InternalId there is a big errors, but we need to know how many
                        {
                            var internalIdStr = reader.Value;
                            if (string.IsNullOrEmpty(internalIdStr))
                            {
                                Logger.LogError(reader.Name + " item internalId attribute is undefined!\n");
                                nodeSetupError = true;
                            }
                            else if (!int.TryParse(internalIdStr, out internalId))
                            {
                                Logger.LogError("Unable to parse internalId from string : " + internalIdStr + "\n");
                                nodeSetupError = true;
                            }
                            else if (internalId < 0)
                            {
                                Logger.LogError("Invalid internalId : " + internalId + ". Must be >= 0\n");
                                nodeSetupError = true;
                            }

                        }
                        //Don't read Node if it not have an external id which is unavailable for other type except guidelines
                        else if (reader.Name == "externalId")
                        {
                            // GetAttribute reads the named attribute from the owning element even
                            // while the reader is positioned on an attribute.
                            externalId = reader.GetAttribute("externalId");
                            if (string.IsNullOrEmpty(externalId))
                            {
                                Logger.LogError(itemName + " item externalId attribute is undefined!\n");
                                nodeSetupError = true;
                            }
                            else
                            {
                                // An InternalItem carrying "-2" is treated exactly like "-1".
                                // Internal is not in MustHaveExternalId, so it passes the check
                                // below.
                                if (externalId == "-2" && itemName == ItemName.internalItem)
                                {
                                    externalId = "-1";
                                }
                                itemType = GetItemTypeFromElementName(itemName, externalId);

                                // MustHaveExternalId is true only for DummyLib and Composite3d,
                                // and Composite3d never has "-1", so in practice this rejects
                                // unrecognized element names. An example is a Furniture element
                                // with "-1" when no guideline matches.
                                if (externalId == "-1" && MustHaveExternalId(itemType))
                                {
                                    Logger.LogError(itemName + " item invalid externalId : " + externalId);
                                    nodeSetupError = true;
                                }
                            }
                        }
                        // no error handling here (no jump). Index is mostly useless except for guidelines modified version
                        else if (reader.Name == "index")
                        {
                            // An empty index is logged but does not fail the node; it falls back
                            // to "0" for a Guideline and "-1" for anything else.
                            index = reader.GetAttribute("index");
                            if (string.IsNullOrEmpty(index))
                            {
                                string defaultVal = itemName.Equals(ItemName.guideline) ? "0" : "-1";
                                Logger.LogError(itemName + " index attribute is undefined! Setting it to \n" + defaultVal);
                                index = defaultVal; //Applied for new Guidelines++ while not saved
                            }
                        }
                        //Jump to next node if any error occures
                        else if (reader.Name == "translate")
                        {
                            // An empty value or any NaN component fails the node. A valid value
                            // for a direct child of a non-assembled root is shifted by
                            // m_localPosition. For example, (1,0,2) with an offset of (10,0,0)
                            // becomes (11,0,2).
                            string translateStr = reader.GetAttribute("translate");
                            if (!string.IsNullOrEmpty(translateStr)) translate = VectorUtils.ParseVector3(translateStr);
                            if (string.IsNullOrEmpty(translateStr) || MiscUtils.IsNaN(translate))
                            {
                                Logger.LogError(reader.Name + " attribute value : " + (translateStr != null ? translateStr : "undefined") + " is invalid\n");
                                translate = Vector3.zero;
                                nodeSetupError = true;
                            }
                            else if (parentItem == m_rootItem && !parentIsAssembledItem)
                            {
                                translate += m_localPosition;
                            }
                        }
                        else if (reader.Name == "rotate")
                        {
                            string rotateStr = reader.GetAttribute("rotate");
                            if (!string.IsNullOrEmpty(rotateStr)) rotate = VectorUtils.ParseVector3(rotateStr);
                            if (string.IsNullOrEmpty(rotateStr) || MiscUtils.IsNaN(rotate))
                            {
                                Logger.LogError(reader.Name + " attribute value : " + (rotateStr != null ? rotateStr : "undefined") + " is invalid\n");
                                rotate = Vector3.zero;
                                nodeSetupError = true;
                            }
                            else
                            {
                                // Unity Euler angles are in degrees; rotation stays identity
                                // unless a valid rotate attribute was read.
                                rotation = Quaternion.Euler(rotate);
                            }

                        }
                        else if (reader.Name == "scale")
                        {
                            // The scale is never applied to the transform. It reaches the model as
                            // AssetScale in InitModel, and only for guidelines and DummyLib-family
                            // models.
                            string scaleStr = reader.GetAttribute("scale");
                            if (!string.IsNullOrEmpty(scaleStr)) scale = VectorUtils.ParseVector3(scaleStr);
                            if (string.IsNullOrEmpty(scaleStr) || MiscUtils.IsNaN(scale))
                            {
                                Logger.LogError(reader.Name + " attribute value : " + (scaleStr != null ? scaleStr : "undefined") + " is invalid\n");
                                scale = Vector3.one;
                                nodeSetupError = true;
                            }
                        }
                        else if (reader.Name == "furnitureId"
                            || reader.Name == "shelfIndex"
                            || reader.Name == "shelfOrder"
                            || reader.Name == "visibleInExports")
                        {
                            // no-op, not supported (1.2/links)
                        }
                        else
                        {
                            // Unknown attributes only warn; they never fail the node.
                            Logger.LogWarning("Unsupported item attribute : " + reader.Name + "\n");
                        }
                    }

                    // Success path. The reader must be moved back from the attributes to the
                    // element before ReadSubtree, since ReadSubtree only works on an element node;
                    // the item's subtree is then read here to find metadata and children.
                    if (!nodeSetupError) //All values set, check is every values valid on Item cration
                    {

                        // Satisfy model allocation dependency - set the reader at element ("ItemMetadata")
                        reader.MoveToElement();
                        // The first node this subtree yields is the item element itself, which
                        // matches neither branch below and is skipped.
                        var subTree = reader.ReadSubtree();
                        bool modelHaveBeenInit = false;

                        //Spawn the Game object
                        Item createdItem = SpawnItem(itemType, internalId, translate, rotation, parentItem);

                        // The count is incremented before the model is known, and regardless of
                        // whether initialization succeeds.
                        m_readItemCount++;
                        while (subTree.Read())
                        {
                            if (subTree.NodeType == XmlNodeType.Element)
                            {
                                if (subTree.Name == "metadata")
                                {
                                    subTree.MoveToElement();

                                    //Before 1.2.11, xml is <Metadata/> (no xsi!) which leads the deserializer to create an incompatible object (ModelReference instead of GlorifiedModelReference)
                                    var itemMetadata = m_itemMetadataSerializer.Deserialize(subTree) as ItemMetadata;
                                    // Deserialize consumes the metadata element. When it holds no
                                    // 3D model, modelHaveBeenInit stays false, so the children
                                    // branch or the final block initializes the item with a null
                                    // model.
                                    if (itemMetadata?.metadata3D?.Model != null)
                                    {
                                        ISerializableItem deserializedItemModel = itemMetadata.metadata3D.Model;

                                        modelHaveBeenInit = true;
                                        InitModel(itemType, deserializedItemModel as ItemModel, internalId, externalId, index, createdItem, scale, parentIsAssembledItem);
                                    }

                                    // After Deserialize the reader already sits on the node that
                                    // follows metadata. A "children" element there must be handled
                                    // now, because the loop's next Read would step inside it and
                                    // skip this branch.
                                    if (subTree.Name == "children") //Catch node that have a metadata in the end of the node
                                    {
                                        // Whether the children become assembled parts depends on
                                        // the element name, not on the resolved type. For example,
                                        // a CompositeObject3D makes its children parts whether it
                                        // resolved to Assembled or to Composite3d.
                                        ReadItem(subTree.ReadSubtree(), createdItem, IsAssembledItem(itemName));
                                    }
                                }
                                else if (subTree.Name == "children") //Begin check Node that don't have a metadata element
                                {
                                    // A children element reached before any usable metadata forces
                                    // initialization with a null model, so the parent is
                                    // initialized before its children are read.
                                    if (!modelHaveBeenInit) //Node without Metadata element
                                    {
                                        modelHaveBeenInit = true;
                                        InitModel(itemType, null, internalId, externalId, index, createdItem, scale, parentIsAssembledItem);
                                    }
                                    ReadItem(subTree.ReadSubtree(), createdItem, IsAssembledItem(itemName));
                                }
                            }
                        }

                        //Still complete node creation with model when node dont have children
                        if (!modelHaveBeenInit)
                        {
                            // Covers items with neither a usable metadata model nor a children
                            // element, so every spawned item goes through InitModel.
                            modelHaveBeenInit = true;
                            InitModel(itemType, null, internalId, externalId, index, createdItem, scale, parentIsAssembledItem);
                        }
                    }
                    //Report is node error, reposition reader on next valid node root
                    else
                    {
                        // Failure path: the item is not spawned. An empty element has no content
                        // to skip, so the loop simply moves on.
                        reader.MoveToElement();
                        if (reader.IsEmptyElement) continue;
                        // Advances to the next element node, which is normally the failed item's
                        // first child element.
                        do
                        {
                            if (!reader.Read())
                                break;
                        }
                        while (reader.NodeType != XmlNodeType.Element);

                        Logger.LogWarning("Repositionned on element :  " + reader.Name + " after error\n");
                        //Try to recover lost "children" element when foundnext node in case of child reading error
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Searches that element's subtree for a "children" element and reads
                            // it with the failed item's parent. For example, if Bay X fails, the
                            // items in its children are attached to X's parent instead of being
                            // lost.
                            var subTree = reader.ReadSubtree();
                            while (subTree.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "children")
                                {
                                    ReadItem(subTree.ReadSubtree(), parentItem, parentIsAssembledItem);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the model from itemType, initializes createdItem with internalId and that model,
        /// and then links the item into an assembled hierarchy when the parent calls for it. When a
        /// required model is missing it returns early, leaving the spawned item uninitialized.
        /// </summary>
        private void InitModel(ItemType itemType, ItemModel itemModel, int internalId, string externalId, string index, Item createdItem, Vector3 scale, bool parentIsAssembledItem)
        {
            if (createdItem == null)
            {
                Logger.LogError("Unable to init model as created item is undefined\n");
                return;
            }

            //Create item model
            //Guideline need special handle for old externalId format and handle the openplan external id (-1...)
            if (itemType == ItemType.Guideline2d)
            {
                // A deserialized G2dItemModel is reused as is; any other model is wrapped in a new
                // G2dItemModel, and a null model yields a fresh one.
                var g2dModel = itemModel == null ? new G2dItemModel() :
                                                   (itemModel as G2dItemModel) != null ? (itemModel as G2dItemModel) : new G2dItemModel(itemModel);
                g2dModel.ExternalId = externalId;
                if (!string.IsNullOrEmpty(index))
                {
                    g2dModel.Index = index;
                }
                else
                {
                    g2dModel.Index = "0";
                }
                g2dModel.AssetScale = scale;
                createdItem.Init(internalId, g2dModel);
            }
            else if (MustHaveModel(itemType))
            {
                // Internal, ModeledPOS and all Bay types need a deserialized model. Without one
                // the item is left uninitialized and the assembled-part linking below is skipped.
                if (itemModel != null)
                {
                    createdItem.Init(internalId, itemModel);
                }
                else
                {
                    Logger.LogError(itemType.ToString() + " item has no model!\n");
                    return;
                }
            }
            else if (itemType == ItemType.Assembled)
            {
                // An Assembled type (an AssembledItem element or a CompositeObject3D with
                // externalId "-1") gets a new AssembledItemModel, built from the deserialized
                // model when there is one.
                var assembledItemModel = itemModel == null ? new AssembledItemModel() :
                                                             new AssembledItemModel(itemModel);
                createdItem.Init(internalId, assembledItemModel);
            }
            else
            {
                // Every remaining type, meaning DummyLib and Composite3d, gets a DummyLibItemModel
                // carrying the externalId, scale and provenance.
                var dummyItemModel = itemModel != null ? new DummyLibItemModel(itemModel) : new DummyLibItemModel();

                //Update external id rect if null (included in metadata for composites) or externalId != -1 for composite
                if (itemType == ItemType.Composite3d)
                {
                    // Composite3d is only produced for a CompositeObject3D element whose
                    // externalId is not "-1".
                    dummyItemModel.IsKnownComposite3DItem = true;
                }

                dummyItemModel.ExternalId = externalId;

                dummyItemModel.AssetScale = scale;
                dummyItemModel.Provenance = _itemsProvenance;

                createdItem.Init(internalId, dummyItemModel);
            }

            //Transforms into assembled item part transforms if needed.
            if (!createdItem.Model.IsAssembledItemPartSetFromDocument || createdItem.Model.IsAssembledItemPart || (m_rootItem is AssembledItem))
            {
                // Linking runs when the document did not set the part flag, when the model is
                // already a part, or when the root is an AssembledItem. A child of an assembled
                // parent takes its parent's Reference as its root.
                if (parentIsAssembledItem)
                {
                    createdItem.Model.SetAssembledItemPart(true, createdItem.Parent.Reference);
                    Logger.Log(createdItem.name + ": Setting assembled item root " + createdItem.Parent.name, createdItem.transform, Logger.DebugMask.ItemParent);
                }
                else if (m_rootItem != createdItem.Parent && (createdItem.Parent as Item).Model.IsAssembledItemPart)
                {
                    createdItem.Model.SetAssembledItemPart(true, (createdItem.Parent as Item).Model.RootAssembledItemRef);
                    Logger.Log(createdItem.name + ": Setting root assembled item " + createdItem.Model.RootAssembledItem.name, createdItem.transform, Logger.DebugMask.ItemParent);
                }
            }
        }

        /// <summary>
        /// Maps itemType to the Item component to add. Composite3d and DummyLib both fall to
        /// DummyLibItem. Returns the new component, parented to parentItem and carrying the local
        /// position and rotation.
        /// </summary>
        private Item SpawnItem(ItemType itemType, int internalId, Vector3 translate, Quaternion rotation, Item parentItem)
        {
            Type itemTypeClass;
            switch (itemType)
            {
                case ItemType.Internal:
                    itemTypeClass = typeof(InternalItem);
                    break;
                case ItemType.ModeledPOS:
                    itemTypeClass = typeof(ModeledPointOfSaleItem);
                    break;
                case ItemType.Guideline2d:
                    itemTypeClass = typeof(G2dItem);
                    break;
                case ItemType.Assembled:
                    itemTypeClass = typeof(AssembledItem);
                    break;
                case ItemType.Bay:
                    itemTypeClass = typeof(BayItem);
                    break;
                case ItemType.BayBackPanel:
                    itemTypeClass = typeof(BayBackPanelItem);
                    break;
                case ItemType.BayHeader:
                    itemTypeClass = typeof(BayHeaderItem);
                    break;
                case ItemType.BayFooter:
                    itemTypeClass = typeof(BayFooterItem);
                    break;
                case ItemType.BayLeftSide:
                    itemTypeClass = typeof(BayLeftSideItem);
                    break;
                case ItemType.BayRightSide:
                    itemTypeClass = typeof(BayRightSideItem);
                    break;
                case ItemType.BayVerticalSeparator:
                    itemTypeClass = typeof(BayVerticalSeparatorItem);
                    break;
                case ItemType.BayShelf:
                    itemTypeClass = typeof(BayShelfItem);
                    break;
                case ItemType.BayHook:
                    itemTypeClass = typeof(BayHookItem);
                    break;

                default:
                    itemTypeClass = typeof(DummyLibItem);
                    break;
            }

            // The GameObject is named after internalId, so internalId 42 gives "42", and an item
            // read without the attribute is named "-1".
            var goTransform = new GameObject(internalId.ToString()).transform;
            Item createdItem = goTransform.gameObject.AddComponent(itemTypeClass) as Item;
            createdItem.Parent = parentItem;
            goTransform.localPosition = translate;
            goTransform.localRotation = rotation;

            //Set scale at 1 for all Game Object since it embed parent scale converted to prespacial, i.e: parentGo.transform.lossScale = childGo.transform.lossScale (if ratio is the same)
            goTransform.localScale = Vector3.one;

            return createdItem;
        }

        /// <summary>
        /// DummyLib is the fallback for unrecognized element names and for elements without an
        /// externalId.
        /// </summary>
        private enum ItemType
        {
            DummyLib,
            Guideline2d,
            Composite3d,
            Internal,
            ModeledPOS,
            Assembled,
            Bay,
            BayBackPanel,
            BayHeader,
            BayFooter,
            BayLeftSide,
            BayRightSide,
            BayVerticalSeparator,
            BayShelf,
            BayHook
        }

        /// <summary>
        /// Resolves an element name, plus its externalId where it matters, to an ItemType.
        /// CompositeObject3D with "-1" becomes Assembled and with any other value becomes
        /// Composite3d. Furniture becomes Guideline2d only if some guideline document's key has the
        /// same externalId; otherwise, and for unknown names, the result is DummyLib.
        /// </summary>
        private ItemType GetItemTypeFromElementName(string elementName, string externalId)
        {
            ItemType itemType = ItemType.DummyLib;

            if (elementName == ItemName.guideline)
            {
                itemType = ItemType.Guideline2d;
            }
            else if (elementName == ItemName.compositeObject3D)
            {
                itemType = externalId == "-1" ? ItemType.Assembled : ItemType.Composite3d;
            }
            else if (elementName == ItemName.assembledItem)
            {
                itemType = ItemType.Assembled;
            }
            else if (elementName == ItemName.modeledPointOfSale)
            {
                itemType = ItemType.ModeledPOS;
            }
            else if (elementName == ItemName.internalItem)
            {
                itemType = ItemType.Internal;
            }
            else if (elementName == ItemName.bay)
            {
                itemType = ItemType.Bay;
            }
            else if (elementName == ItemName.bayBackPanel)
            {
                itemType = ItemType.BayBackPanel;
            }
            else if (elementName == ItemName.bayHeader)
            {
                itemType = ItemType.BayHeader;
            }
            else if (elementName == ItemName.bayFooter)
            {
                itemType = ItemType.BayFooter;
            }
            else if (elementName == ItemName.bayLeftSide)
            {
                itemType = ItemType.BayLeftSide;
            }
            else if (elementName == ItemName.bayRightSide)
            {
                itemType = ItemType.BayRightSide;
            }
            else if (elementName == ItemName.bayVerticalSeparator)
            {
                itemType = ItemType.BayVerticalSeparator;
            }
            else if (elementName == ItemName.bayShelf)
            {
                itemType = ItemType.BayShelf;
            }
            else if (elementName == ItemName.bayHook)
            {
                itemType = ItemType.BayHook;
            }
            else if (elementName == ItemName.furniture)
            {
                //old xml, convert latest cpg version <compositeObject3D> for CompositePart base on external id.
                foreach (var guidelineExistsPair in SceneManager.GetInstance().GetAllGuideline2dDocuments())
                {
                    // The loop does not stop at a match, but any match yields the same result.
                    if (guidelineExistsPair.Key.externalId == externalId)
                    {
                        itemType = ItemType.Guideline2d;
                    }
                }
            }

            return itemType;
        }

        private bool MustHaveExternalId(ItemType itemType)
        {
            // Returns true only for DummyLib and Composite3d, the two types whose externalId "-1"
            // is rejected in ReadItem.
            if (itemType == ItemType.Guideline2d ||
                itemType == ItemType.Assembled ||
                itemType == ItemType.ModeledPOS ||
                itemType == ItemType.Internal ||
                itemType == ItemType.Bay ||
                itemType == ItemType.BayBackPanel ||
                itemType == ItemType.BayHeader ||
                itemType == ItemType.BayFooter ||
                itemType == ItemType.BayLeftSide ||
                itemType == ItemType.BayRightSide ||
                itemType == ItemType.BayVerticalSeparator ||
                itemType == ItemType.BayShelf ||
                itemType == ItemType.BayHook)
            {
                return false;
            }

        return true;
        }

        private bool IsAssembledItem(string itemName)
        {
            // Decides, by element name, whether an element's children become assembled-item parts;
            // only CompositeObject3D, AssembledItem and Bay qualify.
            if (itemName == ItemName.compositeObject3D ||
                itemName == ItemName.assembledItem ||
                itemName == ItemName.bay)
            {
                return true;
            }

            return false;
        }

        private bool MustHaveModel(ItemType itemType)
        {
            // Lists the types that InitModel refuses to initialize without a deserialized model.
            if (itemType == ItemType.Internal ||
                itemType == ItemType.ModeledPOS ||
                itemType == ItemType.Bay ||
                itemType == ItemType.BayBackPanel ||
                itemType == ItemType.BayHeader ||
                itemType == ItemType.BayFooter ||
                itemType == ItemType.BayLeftSide ||
                itemType == ItemType.BayRightSide ||
                itemType == ItemType.BayVerticalSeparator ||
                itemType == ItemType.BayShelf ||
                itemType == ItemType.BayHook)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Deserializes the manipulators section from the document reader and updates the static
    /// BaseManipulator.MaxInternalId when a value is present; a missing or empty value keeps the
    /// existing default.
    /// </summary>
    public class ManipulatorsReader : ISceneReaderComponent
    {
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                // Designer5.1.2 (and before) did not write any XML for Manipulators. This is now fixed.
                // Therefore that case needs to be handled gracefully (default value for maxNumericalId is used if XML has no Manipulators element).
                var manipulators = new XmlSerializer(typeof(DocumentManipulators)).Deserialize(sceneDocument.Reader) as DocumentManipulators;
                // The raw maxInternalId string is only checked for emptiness; the value assigned
                // comes from the MaxInternalId property.
                if (manipulators != null && !string.IsNullOrEmpty(manipulators.maxInternalId))
                {
                    Manipulation.BaseManipulator.MaxInternalId = manipulators.MaxInternalId;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in ManipulatorsReader :\n" + e);
                return false;
            }

            return true;
        }
    }

    public class NotesReader : ISceneReaderComponent
    {
        /// <summary>
        /// Passed to every CreateNote call; the parameterless constructor uses zero.
        /// </summary>
        private Vector3 _worldOffsetVector;

        public NotesReader(Vector3 worldOffsetVector)
        {
            _worldOffsetVector = worldOffsetVector;
        }

        public NotesReader()
        {
            _worldOffsetVector = Vector3.zero;
        }

        /// <summary>
        /// Deserializes the notes section and creates each note whose parent is known. It then
        /// applies the showNotes flag and the maximum note id, and returns false if any step
        /// throws.
        /// </summary>
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                var notes = new XmlSerializer(typeof(DocumentNotes)).Deserialize(sceneDocument.Reader) as DocumentNotes;

                if (notes != null)
                {
                    if (notes.list != null && notes.list.Count > 0)
                    {
                        for (int i = 0; i < notes.list.Count; i++)
                        {
                            // A note with no parent node, or with a parent whose m_id is -1, is
                            // skipped with a warning, while the rest are still created.
                            if (notes.list[i].ParentNode == null || notes.list[i].ParentNode.m_id == -1)
                            {
                                Logger.LogWarning("Note " + notes.list[i].Id + " parent is missing : can't create it");
                                continue;
                            }

                            HUDNoteV2Manager.Instance.CreateNote(notes.list[i], _worldOffsetVector);
                        }
                    }

                    // The showNotes flag goes to GuidelineUIManager when an instance exists;
                    // otherwise it goes directly to HUDNoteV2Manager.
                    if (GuidelineUIManager.GetInstance() != null)
                    {
                        GuidelineUIManager.GetInstance().ShowNotes = notes.showNotes;
                    }
                    else
                    {
                        HUDNoteV2Manager.Instance.ShowNotes = notes.showNotes;
                    }

                    // The maximum note id is only updated when the document provides a non-empty
                    // value.
                    if (!string.IsNullOrEmpty(notes.maxInternalId))
                    {
                        HUDNoteV2Manager.Instance.MaxNoteInternalId = notes.MaxInternalId;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in NotesReader :\n" + e);
                return false;
            }

            return true;
        }
    }

    public class RulersReader : ISceneReaderComponent
    {
        /// <summary>
        /// Added to both endpoint world positions of every ruler read; the parameterless
        /// constructor uses zero.
        /// </summary>
        private Vector3 _worldOffsetVector;

        public RulersReader(Vector3 worldOffsetVector)
        {
            _worldOffsetVector = worldOffsetVector;
        }

        public RulersReader()
        {
            _worldOffsetVector = Vector3.zero;
        }

        /// <summary>
        /// Deserializes the rulers section, syncs the UI toggle and the static ShowRulers flag,
        /// updates the maximum ruler id, and creates each ruler. Returns false if any step throws.
        /// </summary>
        public bool Read(DocumentHandler sceneDocument)
        {
            try
            {
                SceneManager sceneManager = SceneManager.GetInstance();

                var rulers = new XmlSerializer(typeof(DocumentRulers)).Deserialize(sceneDocument.Reader) as DocumentRulers;

                if (rulers != null)
                {
                    // UI is the one signalling state change, send a toggle signal to be on par with the edited state
                    LORREDOR.UI.Interface.UIMainController.Instance.TriggerToggle(LORREDOR.UI.Interface.ToggleName.ShowRulers, rulers.showRulers);

                     // Need to update with local value instead of preset value
                    HUDRuler.ShowRulers = rulers.showRulers;

                    // The maximum ruler id is only updated when the document provides a non-empty
                    // value.
                    if (!string.IsNullOrEmpty(rulers.maxInternalId))
                    {
                        HUDRuler.MaxRulerInternalId = rulers.MaxInternalId;
                    }

                    if (rulers.list != null && rulers.list.Count > 0)
                    {
                        for (int i = 0; i < rulers.list.Count; i++)
                        {
                            DocumentRulers.Ruler doc = rulers.list[i];

                            // A negative parentId gives an unparented endpoint. An id that
                            // SceneManager cannot resolve also gives null through the ?. operator.
                            Transform startParentTransform = doc.start.parentId < 0 ? null : sceneManager.GetNode(doc.start.parentId)?.Transform;
                            Transform endParentTransform = doc.end.parentId < 0 ? null : sceneManager.GetNode(doc.end.parentId)?.Transform;
                            // Both ends are shifted by the same offset. For example, wPosition
                            // (1,0,0) with offset (0,0,5) gives (1,0,5).
                            var ruler = HUDRuler.Create(doc.internalId, doc.start.wPosition + _worldOffsetVector, startParentTransform, doc.end.wPosition + _worldOffsetVector, endParentTransform);

                            // measure drawing
                            if (doc.start.measureDrawingInfo != null && doc.end.measureDrawingInfo != null)
                            {
                                // copy data for the HUDRuler isMeasureDrawing flag to be handled correctly and for measure drawing to render correctly
                                ruler.StartPoint.approxSurfaceNormal = doc.start.measureDrawingInfo.approxNormal;
                                // Measure-drawing data is only restored when both endpoints carry
                                // it. With only one side present, the ruler stays a plain ruler.
                                ruler.StartPoint.measureDrawingLocalOffset = doc.start.measureDrawingInfo.offset;
                                if (doc.start.measureDrawingInfo.surfaceNormals != null)
                                    ruler.StartPoint.surfaceNormals = doc.start.measureDrawingInfo.surfaceNormals.ToArray(); // copy from list

                                ruler.EndPoint.approxSurfaceNormal = doc.end.measureDrawingInfo.approxNormal;
                                ruler.EndPoint.measureDrawingLocalOffset = doc.end.measureDrawingInfo.offset;
                                if (doc.end.measureDrawingInfo.surfaceNormals != null)
                                    ruler.EndPoint.surfaceNormals = doc.end.measureDrawingInfo.surfaceNormals.ToArray(); // copy from list

                                // Set only after both endpoints have their normals and offsets
                                // copied.
                                ruler.IsMeasureDrawing = true; 
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error in RulersReader :\n" + e);
                return false;
            }

            return true;
        }
    }
}

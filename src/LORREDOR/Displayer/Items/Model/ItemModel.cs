using UnityEngine;
using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Resources;
using System.Collections.Generic;

namespace LORREDOR.Displayer.Items.Model
{
    /// <summary>
    /// Only the string "s" properties are written as XML attributes, and the typed ones are
    /// ignored. A getter that returns null leaves its attribute out, so default values are not
    /// written.
    /// </summary>
    [Serializable]
    public class ItemModel : ISerializableItem
    {
        /// <summary> The reference to the item the model describes </summary>
        protected Item m_item;

        /// <summary> The model's library entry </summary>
        protected LORREDOR.Displayer.Resources.LibEntry m_libEntry;

        /// <summary> The item stock size in each dimension </summary>
        protected Vector3 m_stockSize;

        /// <summary> The way to snap the model when dropping it on a substrate </summary>
        protected DropSnapType m_dropSnapType;

        /// <summary> The up axis mapping of the model to the substrate axes </summary>
        protected UpAxisMapping m_upAxisMapping;

        /// <summary> The position offset applied to the item when transformed with the gizmo tool of the manipulator </summary>
        protected Vector3 m_positionOffset;

        /// <summary> Whether this model is a part of an assembled item </summary>
        protected bool _isAssembledItemPart;

        /// <summary> The node reference of the root assembled item </summary>
        protected NodeReference _rootAssembledItemRef;

        /// <summary> Whether the value of _isAssembledItemPart was set from its document or not </summary>
        protected bool _isAssembledItemPartSetFromDocument;

        /// <summary> Whether the item is locked </summary>
        protected bool m_isLocked;

        /// <summary> Whether the item is visible </summary>
        protected bool m_isVisible;

        /// <summary> Whether the item has been removed from the scene </summary>
        protected bool m_isDeleted;

        /// <summary>
        /// The item starts null and every other field takes the Init defaults.
        /// </summary>
        public ItemModel()
        {
            m_item = null;
            Init();
        }

        public ItemModel(ItemModel model)
        {
            // The item, library entry and root reference are shared with the source model, not
            // duplicated.
            CopyFrom(model);
        }

        public void CopyFrom(ItemModel model)
        {
            m_item = model.m_item;
            Init(model.m_libEntry, model.m_stockSize, model.DropSnapType, model.UpAxisMapping,
                model.PositionOffset, model._isAssembledItemPart, model._isAssembledItemPartSetFromDocument, model._rootAssembledItemRef,
                model.m_isLocked, model.m_isVisible, model.m_isDeleted, model.m_visibleInExports);
        }

        /// <summary>
        /// A null argument selects the default: zero stock, Default snap, Up axis, zero offset, not
        /// an assembled part, unlocked, visible, not deleted and visible in exports.
        /// </summary>
        private void Init(LibEntry libEntry = null, Vector3? stockSize = null, DropSnapType? dropSnapType = null,
            UpAxisMapping? upAxisMapping = null, Vector3? positionOffset = null, bool? isAssembledItemPart = null,
            bool? isAssembledItemPartSetFromDocument = null, NodeReference rootAssembledItemRef = null, bool? isLocked = null,
            bool? isVisible = null, bool? isDeleted = null, bool? visibleInExports = null)
        {
            m_libEntry = libEntry;
            m_stockSize = stockSize != null ? stockSize.Value : Vector3.zero;
            DropSnapType = dropSnapType != null ? dropSnapType.Value : global::DropSnapType.Default;
            UpAxisMapping = upAxisMapping != null ? upAxisMapping.Value : global::UpAxisMapping.Up;
            PositionOffset = positionOffset != null ? positionOffset.Value : Vector3.zero;
            this._isAssembledItemPart = isAssembledItemPart != null ? isAssembledItemPart.Value : false;
            this._isAssembledItemPartSetFromDocument = isAssembledItemPartSetFromDocument != null ? isAssembledItemPartSetFromDocument.Value : false;
            this._rootAssembledItemRef = rootAssembledItemRef;
            m_isLocked = isLocked != null ? isLocked.Value : false;
            m_isVisible = isVisible != null ? isVisible.Value : true;
            m_isDeleted = isDeleted != null ? isDeleted.Value : false;
            this.m_visibleInExports = visibleInExports != null ? visibleInExports.Value : true;
        }

        /// <summary>
        /// Returns the item the model describes
        /// </summary>
        [XmlIgnore]
        public Item Item
        {
            get
            {
                return m_item;
            }
            set
            {
                m_item = value;
            }
        }

        /// <summary>
        /// Returns the actual library entry of the item
        /// </summary>
        [XmlIgnore]
        public LORREDOR.Displayer.Resources.LibEntry LibEntry
        {
            get
            {
                return m_libEntry;
            }
            set
            {
                m_libEntry = value;
            }
        }

        /// <summary>The item stock size in each dimension</summary>
        [XmlIgnore]
        public Vector3 StockSize
        {
            get
            {
                return m_stockSize;
            }
            set
            {
                m_stockSize = value;
            }
        }

        [XmlIgnore]
        public bool HasStock
        {
            get
            {
                // Each axis is truncated toward zero before the comparison. For example, (1.9, 1,
                // 1) has no stock, while (2, 1, 1) does.
                return (int)StockSize.x > 1 || (int)StockSize.y > 1 || (int)StockSize.z > 1;
            }
        }

        /// <summary>The way to snap the item when dropping it on a substrate</summary>
        [XmlIgnore]
        public DropSnapType DropSnapType
        {
            get
            {
                return m_dropSnapType;
            }
            set
            {
                m_dropSnapType = value;
            }
        }

        /// <summary>The up axis mapping of the item to the substrate axes</summary>
        [XmlIgnore]
        public UpAxisMapping UpAxisMapping
        {
            get
            {
                return m_upAxisMapping;
            }
            set
            {
                m_upAxisMapping = value;
            }
        }

        /// <summary>The position offset applied on the item when transformed with the gizmo tool of the manipulator</summary>
        [XmlIgnore]
        public Vector3 PositionOffset
        {
            get
            {
                return m_positionOffset;
            }
            set
            {
                m_positionOffset = value;
            }
        }

        /// <summary> Whether the item is a part of an assembled item or not </summary>
        [XmlIgnore]
        public bool IsAssembledItemPart
        {
            get
            {
                return _isAssembledItemPart;
            }
            set
            {
                _isAssembledItemPart = value;
            }
        }

        /// <summary> Returns the value of _isAssembledItemPartSetFromDocument </summary>
        [XmlIgnore]
        public bool IsAssembledItemPartSetFromDocument {
            get {
                return _isAssembledItemPartSetFromDocument;
            }
        }

        /// <summary> Returns the node reference of the root assembled item </summary>
        [XmlIgnore]
        public NodeReference RootAssembledItemRef {
            get {
                return _rootAssembledItemRef;
            }
        }

        /// <summary> Returns the node of the root assembled item if it exists, otherwise returns null </summary>
        [XmlIgnore]
        public Node RootAssembledItem {
            get {
                return _rootAssembledItemRef != null ? _rootAssembledItemRef.Node : null;
            }
        }

        /// <summary>
        /// Sets both isAssembledItemPart and the node reference of the root assembled item
        /// </summary>
        public void SetAssembledItemPart(bool isAssembledItemPart, NodeReference rootAssembledItemRef = null)
        {
            // The reference is always replaced, so calling without one clears any previous root.
            _isAssembledItemPart = isAssembledItemPart;
            _rootAssembledItemRef = rootAssembledItemRef;
        }

        /// <summary> Whether the item is locked </summary>
        [XmlIgnore]
        public bool IsLocked
        {
            get
            {
                return m_isLocked;
            }
            set
            {
                m_isLocked = value;
            }
        }

        /// <summary> Whether the item is visible or not</summary>
        [XmlIgnore]
        public bool IsVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                m_isVisible = value;
            }
        }

        /// <summary> Whether the item has been removed from the scene or not </summary>
        [XmlIgnore]
        public bool IsDeleted
        {
            get
            {
                return m_isDeleted;
            }
            set
            {
                m_isDeleted = value;
            }
        }

		private bool m_visibleInExports = true;

        /// <summary> Control if this item is to be visible in exports </summary>
        [XmlIgnore]
        public virtual bool VisibleInExports
        {
            get
            {
                return m_visibleInExports;
            }
            set
            {
                m_visibleInExports = value;
            }
        }

        /// <summary> Not a property on its own. Used for backward compatibility </summary>
        [XmlAttribute("isCompositePart")]
        public string sIsCompositePart
        {
            get
            {
                return null;
            }
            set
            {
                DeserializeAssembledItemPart(value);
            }
        }

        /// <summary> Returns _isAssembledItemPart in its string format </summary>
        [XmlAttribute("isAssembledItemPart")]
        public string sIsAssembledItemPart {
            get
            {
                return SerializeAssembledItemPart();
            }
            set
            {
                DeserializeAssembledItemPart(value);
            }
        }

        /// <summary> Sets _isAssembledItemPart to the boolean equivalent of its string converted value </summary>
        private void DeserializeAssembledItemPart(string value)
        {
            // A missing or empty value leaves the flag unchanged. Unparsable text sets it to false
            // without marking it as set from the document.
            if (!string.IsNullOrEmpty(value))
            {
                bool isAssembledItemPart = false;
                if (bool.TryParse(value, out isAssembledItemPart))
                {
                    _isAssembledItemPart = isAssembledItemPart;
                    _isAssembledItemPartSetFromDocument = true;
                }
                else {
                    Logger.LogError("Unable to parse sIsAssembledItemPart from string : " + value + "\n");
                    _isAssembledItemPart = false;
                }
            }
        }

        /// <summary> Writes "false" when the item is not marked as an assembled item part but lies inside one, otherwise returns null </summary>
        private string SerializeAssembledItemPart() {
            // m_item must be set. "false" is written only when the item is not marked but its
            // parent is an AssembledItem or an assembled part; otherwise the attribute is left
            // out.
            if (_isAssembledItemPart == false) {
                if (m_item.Parent as AssembledItem != null || (m_item.Parent is Item parentItem && parentItem.Model.IsAssembledItemPart)) {
                    return "false";
                }
            }
            return null;
        }

        /// <summary> Sets the drop snap type from its string converted value </summary> 
        [XmlAttribute("dropSnapType")]
        public string sDropSnapType
        {
            get
            {
                // Default is left out. On read, Enum.Parse throws for a name that does not match a
                // member.
                if (DropSnapType != DropSnapType.Default)
                {
                    return DropSnapType.ToString();
                }
                return null;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    DropSnapType = (DropSnapType)Enum.Parse(typeof(DropSnapType), value);
                }
            }
        }

        /// <summary> Sets the up axis mapping from its string converted value </summary> 
        [XmlAttribute("upAxisMapping")]
        public string sUpAxisMapping
        {
            get
            {
                if (UpAxisMapping != UpAxisMapping.Up)
                {
                    return UpAxisMapping.ToString();
                }
                return null;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    UpAxisMapping = (UpAxisMapping)Enum.Parse(typeof(UpAxisMapping), value);
                }
            }
        }

        /// <summary>The item position offset in string format</summary>
        [XmlAttribute("positionOffset")]
        public string sPositionOffset
        {
            get
            {
                // A zero offset is left out. Any other offset is written in VectorUtils format and
                // read back with ParseVector3.
                if (PositionOffset != Vector3.zero)
                {
                    return VectorUtils.VectorToString(PositionOffset);
                }
                return null;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    PositionOffset = VectorUtils.ParseVector3(value);
                }
            }
        }

        /// <summary> The item stock size in string format </summary>
        [XmlAttribute("stock")]
        public string sStockSize
        {
            get
            {
                // Stock size is read from documents but never written, so this property alone
                // never makes ShouldSerialize return true.
                return null;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    StockSize = VectorUtils.ParseVector3(value);
                }
            }
        }

        /// <summary> Whether the item is locked in string format. For XML import </summary>
        [XmlAttribute("isLocked")]
        public string sIsLocked {
            get {
                if (m_isLocked) {
                    return "true";
                }
                return null;
            }
            set {
                if (!string.IsNullOrEmpty(value)) {
                    // On failure, TryParse has already set m_isLocked to false.
                    if (!bool.TryParse(value, out m_isLocked)) {
                        Logger.LogError("Unable to parse isLocked attribute from string : " + value + "\n");
                        m_isLocked = false;
                    }
                }
            }
        }

        /// <summary> Whether the item is visible or not in string format. For XML import </summary>
        [XmlAttribute("isVisible")]
        public string sIsVisible {
            get {
                // The value comes from the item's visibility, not from m_isVisible. With no item,
                // nothing is written.
                if (m_item != null && !m_item.IsVisible) {
                    return "false";
                }
                return null;
            }
            set {
                if(!string.IsNullOrEmpty(value))
                {
                    // On a parse failure, TryParse leaves m_isVisible false while the item's
                    // visibility is left untouched.
                    if (bool.TryParse(value, out m_isVisible))
                    {
                        if(m_item != null)
                        {
                            m_item.IsVisible = m_isVisible;
                        }
                    }
                    else
                    {
                        Logger.LogError("Unable to parse isVisible attribute from string : " + value + "\n");
                    }
                }
            }
        }
        
        /// <summary> Returns the final node local scale depending on the item asset transform and its model size </summary>
        public virtual Vector3 GetNodeLocalScale()
        {
            // m_item must be set. Non-scalable items and items without an asset transform use unit
            // scale.
            if(!m_item.IsScalable || m_item.AssetTransform == null)
            {
                 return Vector3.one;
            }
            Vector3 nodeScale = m_item.AssetLocalScale;

            // With no visual representation, or with several variants, the asset scale is returned
            // undivided.
            if (m_item.VisualRepresentation == null || m_item.VisualRepresentation.HasMultipleVariants)
            {
                return nodeScale;
            }

            // Each axis is divided by the library root's scale, skipping axes at or below epsilon
            // to avoid dividing by zero. For example, an asset scale of 2 over a root scale of 0.5
            // gives 4.
            if (m_libEntry != null)
            {
                Vector3 assetLocalScale = m_libEntry.VisualRepresentationSource.Root.localScale;

                if (assetLocalScale.x > Mathf.Epsilon)
                {
                    nodeScale.x /= assetLocalScale.x;
                }
                if (assetLocalScale.y > Mathf.Epsilon)
                {
                    nodeScale.y /= assetLocalScale.y;
                }
                if (assetLocalScale.z > Mathf.Epsilon)
                {
                    nodeScale.z /= assetLocalScale.z;
                }
            }
            return nodeScale;
        }

        /// <summary>
        /// Returns false when every attribute getter returns null, meaning there is nothing
        /// non-default to write.
        /// </summary>
        public override bool ShouldSerialize ()
        {
            if (this.sIsAssembledItemPart == null && this.sDropSnapType == null && this.sUpAxisMapping == null && this.sPositionOffset == null
                && this.sStockSize == null && this.sIsLocked == null && this.sIsVisible == null)
            {
                return false;
            }
            return true;
        }

        public override bool IsValid ()
        {
            if (m_libEntry == null || string.IsNullOrEmpty(m_libEntry.CatalogItem.Type))
            {
                Logger.LogError("Item : " + (m_item != null ? m_item.m_id.ToString() : "undefined") + " model is invalid!\n", m_item);
                return false;
            }
            return true;
        }

        public override string GetItemType()
        {
            if (m_libEntry != null)
            {
                // The first letter is capitalized to form the element name, so "chair" becomes
                // "Chair".
                return char.ToUpper(m_libEntry.CatalogItem.Type[0]).ToString() + m_libEntry.CatalogItem.Type.Substring(1);
            }
            else
            {
                Logger.LogWarning("No type found for item : " + m_item.m_id.ToString() + "\n", m_item);
                // Without a library entry, the element is still written, named "Product".
                return "Product";
            }
        }

        public override string GetInternalId ()
        {
            return m_item.m_id.ToString();
        }

        public override string GetExternalId ()
        {
            if (!string.IsNullOrEmpty(m_libEntry?.CatalogItem?.Id))
            {
                return m_libEntry.CatalogItem.Id;
            }
            Logger.LogError("No external id found for item : " + m_item.m_id.ToString() + "\n", m_item);
            // "-1" marks an item with no catalog id.
            return "-1";
        }

        public override string GetTranslate()
        {
            return VectorUtils.VectorToString(m_item.Transform.localPosition);
        }

        public override string GetRotate()
        {
            // Unity's euler angles are in degrees, each in the range 0 to 360.
            return VectorUtils.VectorToString(m_item.Transform.localRotation.eulerAngles);
        }

        public override string GetScale()
        {
            return VectorUtils.VectorToString(this.GetNodeLocalScale());
        }

        public override List<ISerializableItem> GetChildren (bool appendDeletedNodes)
        {
            // Nodes that are null or not Items are skipped. Deleted nodes are included only when
            // appendDeletedNodes is true.
            List<Node> allChildren = m_item.AllChildren;
            List<ISerializableItem> itemChildren = new List<ISerializableItem>();

            for (int i = 0; i < allChildren.Count; ++i)
            {
                Node child = allChildren[i];
                if (child != null && (!child.IsDeleted || appendDeletedNodes))
                {
                    Item childItem = (child as Item);
                    if (childItem != null)
                    {
                        itemChildren.Add(childItem.Model);
                    }
                }
            }

            return itemChildren;
        }

        public override List<ISerializableItem> GetVisibleChildren ()
        {
            // This uses Children instead of AllChildren, and deleted nodes are always excluded.
            List<Node> visibleChildren = m_item.Children;
            List<ISerializableItem> itemChildren = new List<ISerializableItem>();

            for(int i = 0; i < visibleChildren.Count; ++i)
            {
                Node child = visibleChildren[i];
                if (child != null && !child.IsDeleted)
                {
                    Item childItem = (child as Item);
                    if (childItem != null)
                    {
                        itemChildren.Add(childItem.Model);
                    }
                }
            }

            return itemChildren;
        }

        public override int GetItemHierarchyCount ()
        {
            // A model with no item counts as a single item.
            if (m_item == null)
            {
                return 1;
            }
            int count = 0;
            SceneManager.GetInstance().GetItemsCount(m_item, ref count, false,true);
            return count;
        }

        public override int GetVisibleItemHierarchyCount ()
        {
            if (m_item == null)
            {
                return 1;
            }
            int visibleCount = 0;
            m_item.GetItemsCountRecursive(ref visibleCount, false, true, true);
            return visibleCount;
        }

        /// <summary>
        /// The base model always reports index "-1".
        /// </summary>
        public override string GetIndex()
        {
            return "-1";
        }
    }
}

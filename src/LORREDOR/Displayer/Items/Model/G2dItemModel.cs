/*
 * Model for items whose element tag comes from their catalog type, falling back to Guideline. It
 * holds its own external id and index, a download flag and a save flag, and a bay index written as
 * the bayIndex attribute. A bay index of 0 or above both writes that attribute and makes the
 * metadata block worth writing.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class G2dItemModel : ItemModel
    {
        private string m_externalId;
        private string m_index;
        private bool m_forceDownload;
        private bool m_saveInSceneDocument;
        private int m_bayIndex;
        private Vector3 m_assetScale;

        [XmlIgnore]
        public string ExternalId
        {
            get => m_externalId;
            set => m_externalId = value;
        }

        [XmlIgnore]
        public string Index
        {
            get => m_index;
            set => m_index = value;
        }

        [XmlIgnore]
        public bool ForceDownload
        {
            get => m_forceDownload;
            set => m_forceDownload = value;
        }

        [XmlIgnore]
        public bool SaveInSceneDocument
        {
            get => m_saveInSceneDocument;
            set => m_saveInSceneDocument = value;
        }

        [XmlIgnore]
        public int BayIndex
        {
            get => m_bayIndex;
            set => m_bayIndex = value;
        }

        [XmlAttribute("bayIndex")]
        public string sBayIndex
        {
            // A negative value means no bay, so null is returned and the attribute is omitted.
            get
            {
                if (m_bayIndex >= 0)
                    return m_bayIndex.ToString();
                return null;
            }
            set
            {
                // On a null or non-integer value the error is logged and the index is reset to -1,
                // replacing the 0 that TryParse leaves behind.
                if (!Int32.TryParse(value, out m_bayIndex))
                {
                    Logger.LogError("Unable to parse bay index from string : " + value + "\n");
                    m_bayIndex = -1;
                }
            }
        }

        [XmlIgnore]
        public Vector3 AssetScale
        {
            get => m_assetScale;
            set => m_assetScale = value;
        }

        public G2dItemModel()
        {
            // Defaults are no external id, no forced download, saved in the scene document, no bay
            // (-1) and unit scale; the index is left null.
            m_externalId = null;
            m_forceDownload = false;
            m_saveInSceneDocument = true;

            m_bayIndex = -1;
            m_assetScale = Vector3.one;
        }

        /// <summary>
        /// Builds from a base model with the same defaults; none of this class's own fields are
        /// taken from it.
        /// </summary>
        public G2dItemModel(ItemModel model) : base(model)
        {
            m_externalId = null;
            m_forceDownload = false;
            m_saveInSceneDocument = true;

            m_bayIndex = -1;

            m_assetScale = Vector3.one;
        }

        public G2dItemModel(G2dItemModel model) : base(model)
        {
            m_externalId = model.m_externalId;
            m_index = model.m_index;
            m_forceDownload = model.m_forceDownload;
            m_saveInSceneDocument = model.m_saveInSceneDocument;

            m_bayIndex = model.m_bayIndex;

            m_assetScale = model.m_assetScale;
        }

        public override string GetExternalId()
        {
            return m_externalId;
        }

        public override string GetItemType()
        {
            // This methods is used to determine the tag of the serialized item,
            // so we need to return something that won't clash with other element.
            if (m_libEntry != null && !string.IsNullOrEmpty(m_libEntry.CatalogItem.Type))
                return char.ToUpper(m_libEntry.CatalogItem.Type[0]) + m_libEntry.CatalogItem.Type.Substring(1);

            return "Guideline";
        }

        public override bool IsValid()
        {
            return true;
        }

        public override bool ShouldSerialize()
        {
            return base.ShouldSerialize() || m_bayIndex >= 0;
        }

        public override string GetIndex()
        {
            return Index;
        }
    }
}

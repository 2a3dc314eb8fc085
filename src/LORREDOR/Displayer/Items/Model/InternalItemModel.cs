/*
 * Model for an item built from a named prefab. It is always valid, tagged InternalItem with
 * external id -1, and hidden from exports, and it always writes prefabName and assetScale
 * attributes in its metadata.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class InternalItemModel : ItemModel
    {
        private string m_prefabName;

        public override string GetItemType()
        {
            return "InternalItem";
        }

        public override string GetExternalId()
        {
            return "-1";
        }

        public override bool IsValid()
        {
            return true;
        }

        [XmlAttribute("prefabName")]
        public string PrefabName
        {
            get => m_prefabName;
            set => m_prefabName = value;
        }

        [XmlIgnore]
        public Vector3 AssetScale
        {
            get => m_assetScale;
            set => m_assetScale = value;
        }

        [XmlAttribute("assetScale")]
        public string sAssetScale
        {
            // Converts the scale to and from text through VectorUtils for the assetScale
            // attribute.
            get => VectorUtils.VectorToString(AssetScale);
            set => AssetScale = VectorUtils.ParseVector3(value);
        }

        [XmlIgnore]
        public override bool VisibleInExports => false;

        public override bool ShouldSerialize()
        {
            return true;
        }

        /// <summary>
        /// Initialized to unit scale here, so the parameterless constructor used when reading XML
        /// starts from one before any assetScale attribute is applied.
        /// </summary>
        private Vector3 m_assetScale = Vector3.one;

        #region Constructors

        public InternalItemModel()
        {
        }

        /// <summary>
        /// Does not copy from an existing model; only the prefab name and scale are set.
        /// </summary>
        public InternalItemModel(string prefabName, Vector3 scale)
        {
            m_prefabName = prefabName;
            m_assetScale = scale;
        }

        public InternalItemModel(InternalItemModel model) : base(model)
        {
            m_prefabName = model.PrefabName;
            m_assetScale = model.AssetScale;
        }

        #endregion
    }
}

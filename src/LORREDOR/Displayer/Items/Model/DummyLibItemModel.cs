/*
 * Holds, outside the XML, the data any library item could need: external id, scale, shape and
 * variant, animation index, modifiers and provenance. This lets one model type stand in for
 * several. Every property here is ignored by XmlSerializer, so only inherited attributes are
 * written.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LORREDOR.Modifier;
using JetBrains.Annotations;
using UnityEngine;

namespace LORREDOR.Displayer.Items.Model
{
    /// <summary>
    ///     A very specific model that represents a "dummy" item
    ///     "dummy" - is named so because it represents what could
    ///     be rendered bye any lib item
    /// </summary>
    [Serializable]
    public class DummyLibItemModel : ItemModel
    {
        private string m_externalId;
        private Vector3 m_assetScale;
        private List<ItemModifier> m_modifiers;

        [XmlIgnore]
        public string ExternalId
        {
            // A null id reads as an empty string.
            get => m_externalId ?? string.Empty;
            set => m_externalId = value;
        }

        [XmlIgnore]
        public Vector3 AssetScale
        {
            get => m_assetScale;
            set => m_assetScale = value;
        }

        [XmlIgnore]
        public ShapeType Shape { get; set; }

        [XmlIgnore]
        public string VariantId { get; set; }

        [XmlIgnore]
        public int AnimIndex { get; set; }

        [XmlIgnore]
        public bool IsKnownComposite3DItem { get; set; }

        [XmlIgnore]
        public List<ItemModifier> Modifiers
        {
            get => m_modifiers;
            set => m_modifiers = value;
        }

        [XmlIgnore]
        public ItemProvenance Provenance { get; set; } = new ItemProvenance(null, ItemProvenanceType.None);


        #region Constructors

        /// <summary>
        /// Defaults are id and variant -1, unit scale, LAID shape, animation index 0 and no
        /// modifiers.
        /// </summary>
        public DummyLibItemModel()
        {
            m_externalId = "-1";
            m_assetScale = Vector3.one;
            Shape = ShapeType.LAID;
            VariantId = "-1";
            AnimIndex = 0;
            IsKnownComposite3DItem = false;
            m_modifiers = null;
        }

        public DummyLibItemModel(DummyLibItemModel model) : base(model)
        {
            m_externalId = model.m_externalId;
            m_assetScale = model.m_assetScale;
            Shape = model.Shape;
            VariantId = model.VariantId;
            AnimIndex = model.AnimIndex;
            IsKnownComposite3DItem = model.IsKnownComposite3DItem;
            // The modifiers list is assigned by reference, so the copy and the source share the
            // same list.
            m_modifiers = model.Modifiers;
            Provenance = model.Provenance;
        }

        /// <summary>
        /// Starts from the defaults, then copies the one extra field the source type carries. The
        /// checks run in order, so only the first matching type contributes, and other ItemModel
        /// types keep all defaults.
        /// </summary>
        public DummyLibItemModel(ItemModel model) : base(model)
        {
            m_externalId = "-1";
            m_assetScale = Vector3.one;
            Shape = ShapeType.LAID;
            VariantId = "-1";
            AnimIndex = 0;
            IsKnownComposite3DItem = false;
            m_modifiers = null;

            if (model is MultiShapeItemModel multiShapeModel)
            {
                Shape = multiShapeModel.Shape;
                // The variant id is looked up for the source's current shape.
                VariantId = multiShapeModel.VariantIdByShape[Shape];
            }
            else if (model is ModifiableItemModel modifiableModel)
            {
                m_modifiers = modifiableModel.Modifiers;
            }
            else if (model is AnimatedItemModel animatedModel)
            {
                AnimIndex = animatedModel.AnimIndex;
            }
        }

        #endregion
    }
}

/*
 * Item model that keeps a variant id for each ShapeType plus the current shape, and writes them as
 * the shape and variantIndex XML attributes. Construction sets the shape to LAID and every shape's
 * variant id to "-1". Reading variantIndex from XML overwrites all shapes' ids with that one
 * value, while SetVariant changes the current shape and only its id. Default values are written as
 * null, so the attributes are left out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Commands;

namespace LORREDOR.Displayer.Items.Model
{
    [Serializable]
    public class MultiShapeItemModel : ItemModel
    {
        enum ShapeState
        {
            OnShelf,
            OnHanger,
            OnModel
        }

        [XmlIgnore]
        public ShapeType Shape { get; private set; }

        [XmlIgnore]
        public Dictionary<ShapeType, string> VariantIdByShape { get; private set; } = new Dictionary<ShapeType, string>();

        public void SetVariant(ShapeType shape, string variantId)
        {
            // An empty id is rejected before the shape is touched, so Shape and its id change
            // together or not at all.
            if (string.IsNullOrEmpty(variantId))
            {
                Logger.LogWarning($"Cannot set an empty variant id for shape {shape}. Keeping the previous shape and variant id instead.");
                return;
            }

            this.Shape = shape;
            this.VariantIdByShape[shape] = variantId;
        }

        [XmlAttribute("shape")]
        public string sShape
        {
            get
            {
                if (Shape != ShapeType.LAID)
                {
                    return Shape.ToString();
                }
                return null;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Shape = (ShapeType)Enum.Parse(typeof(ShapeType), value);
                }
            }
        }

        [XmlAttribute("variantIndex")]
        public string sVariantId
        {
            get
            {
                // Returns the current shape's id unless it is empty or "-1". Right after
                // construction, with shape LAID and id "-1", it yields null and no attribute is
                // written.
                if (!string.IsNullOrEmpty(VariantIdByShape[Shape]) && VariantIdByShape[Shape] != "-1")
                {
                    return VariantIdByShape[Shape];
                }
                return null;
            }
            set
            {
                InitVariantIds(value);
            }
        }

        private void InitVariantIds(string variantId)
        {
            // Covers every ShapeType value, so every shape has a key after construction or after
            // variantIndex is read.
            foreach (ShapeType shape in Enum.GetValues(typeof(ShapeType)))
            {
                VariantIdByShape[shape] = variantId;
            }
        }

        public MultiShapeItemModel() : base()
        {
            Shape = ShapeType.LAID;
            InitVariantIds("-1");
        }

        public MultiShapeItemModel(ItemModel model) : base(model)
        {
            Shape = ShapeType.LAID;
            InitVariantIds("-1");
        }

        public MultiShapeItemModel(MultiShapeItemModel model) : base(model)
        {
            Shape = model.Shape;
            // Copies the dictionary, so the two models can later change their variants
            // independently.
            VariantIdByShape = new Dictionary<ShapeType, string>(model.VariantIdByShape);
        }

        public override bool ShouldSerialize()
        {
            // Serialized when the base has something to write, or when the shape or the variant
            // differs from its default.
            return base.ShouldSerialize() || sShape != null || sVariantId != null;
        }
    }
}

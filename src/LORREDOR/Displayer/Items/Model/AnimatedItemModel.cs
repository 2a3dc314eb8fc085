/*
 * Extends ItemModel with an animation index written as the animIndex attribute, and reports the
 * asset's own scale only for scalable items.
 */
using System;
using System.Xml.Serialization;

namespace LORREDOR.Displayer.Items.Model
{
    /// <summary>
    ///     A model that contains additional information
    ///     for items that are animated (item that has been split)
    ///     such as the animation index
    /// </summary>
    [Serializable]
    public class AnimatedItemModel : ItemModel
    {
        private int m_animIndex;

        [XmlIgnore]
        public int AnimIndex
        {
            get => m_animIndex;
            set => m_animIndex = value;
        }

        /// <summary>
        /// A negative index yields null, so the attribute is left out. On read, an empty value
        /// keeps the current index and a non-numeric one throws from Int32.Parse.
        /// </summary>
        [XmlAttribute("animIndex")]
        public string sAnimIndex
        {
            get
            {
                if (m_animIndex >= 0)
                    return m_animIndex.ToString();
                return null;
            }
            set
            {
                if(!string.IsNullOrEmpty(value))
                    m_animIndex = Int32.Parse(value);
            }
        }

        public AnimatedItemModel()
        {
            this.m_animIndex = 0;
        }

        public AnimatedItemModel(ItemModel model) : base(model)
        {
            this.m_animIndex = 0;
        }

        public AnimatedItemModel(AnimatedItemModel model) : base(model)
        {
            this.m_animIndex = model.m_animIndex;
        }

        public override bool ShouldSerialize()
        {
            // Any index of 0 or above makes the metadata worth writing, so the default index 0
            // always makes this true.
            return base.ShouldSerialize() || sAnimIndex != null;
        }

        public override UnityEngine.Vector3 GetNodeLocalScale()
        {
            // Falls back to unit scale when the item is not scalable or has no asset transform.
            if (!m_item.IsScalable || m_item.AssetTransform == null)
                return UnityEngine.Vector3.one;

            return m_item.AssetLocalScale;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using LORREDOR.Modifier;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Items;

namespace LORREDOR.Displayer.Items.Model
{
    /// <summary>
    /// Define all Item XML informations being saved and/or imported in/from a Store Model XML file (.xmdl)
    /// </summary>
    [Serializable]
    public class ModifiableItemModel : ItemModel
    {
        /// <summary>The item modifier stack</summary>
        private List<ItemModifier> m_modifiers;
        
        /// <summary>The item modifier stack</summary>
        [XmlArrayItem(typeof(ModeledPointOfSaleModifier))]
        [XmlArrayItem(typeof(ModularItemModifier))]
        [XmlArray("modifierStack")]
        public List<ItemModifier> Modifiers
        {
            get
            {
                return m_modifiers;
            }
            // Every modifier in an assigned list gets its Model pointed back at this model. A null
            // list is stored as is, and AddModifier, RemoveModifier and ShouldSerialize then
            // dereference it.
            set
            {
                m_modifiers = value;
                if (m_modifiers != null)
                {
                    for (int i = 0; i < m_modifiers.Count; i++)
                    {
                        m_modifiers[i].Model = this;
                    }
                }
            }
        }

        /// <summary>
        /// Append a modifier to the stack
        /// </summary>
        public void AddModifier(ItemModifier modifier)
        {
            // Model is set before the modifier joins the stack. Duplicates are not checked, so the
            // same modifier can appear twice.
            modifier.Model = this;
            m_modifiers.Add(modifier);
        }

        /// <summary>
        /// Remove a modifier from the stack (if it exists in it)
        /// </summary>
        public void RemoveModifier(ItemModifier modifier)
        {
            if (m_modifiers.Contains(modifier))
            {
                m_modifiers.Remove(modifier);
                // Model is cleared only when the modifier was in the stack, so a modifier owned by
                // another model keeps its link.
                modifier.Model = null;
            }
        }

        /// <summary>
        /// Creates the model with an optional initial modifier
        /// </summary>
        public ModifiableItemModel(ItemModifier objectModifier)
        {
            m_modifiers = new List<ItemModifier>();
            if (objectModifier != null)
            {
                objectModifier.Model = this;
                m_modifiers.Add(objectModifier);
            }
        }
        public ModifiableItemModel(ModifiableItemModel model) : base(model)
        {
            // Only the list is copied. Both models hold the same modifier instances, and their
            // Model still points at the source.
            m_modifiers = new List<ItemModifier>(model.m_modifiers);
        }
        public ModifiableItemModel(ItemModel model) : base(model)
        {
            // A model built from a plain ItemModel starts with an empty stack.
            m_modifiers = new List<ItemModifier>();
        }

        /// <summary>
        /// Implement the default constructor
        /// </summary>
        public ModifiableItemModel() : base()
        {
            m_modifiers = new List<ItemModifier>();
        }

        public override bool ShouldSerialize()
        {
            // The model is written when the base has data or the stack holds at least one
            // modifier.
            return base.ShouldSerialize() || m_modifiers.Count > 0;
        }
    }
}

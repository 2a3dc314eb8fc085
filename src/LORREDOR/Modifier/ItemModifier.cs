using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Manipulation;

namespace LORREDOR.Modifier
{
    /// <summary>
    /// A modifier of an item's shape, saved in the item model's modifier stack.
    /// </summary>
    [Serializable]
    public abstract class ItemModifier
    {
        /// <summary>
        /// Model and IsEnabled are runtime state that XmlSerializer does not save.
        /// </summary>
        [XmlIgnore]
        public ModifiableItemModel Model { get; set; }

        [XmlIgnore]
        public virtual bool IsEnabled { get; set; }

        /// <summary>
        /// Does nothing by default.
        /// </summary>
        public virtual void OnClone()
        {
        }

        public abstract void AddManipulator(Manipulator manipulator);

        public abstract void RemoveManipulator(Manipulator manipulator);
    }
}

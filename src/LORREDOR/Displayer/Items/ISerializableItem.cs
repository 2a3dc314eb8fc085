using System.Collections.Generic;

namespace LORREDOR.Displayer.Items
{
    /// <summary>
    ///     ISerializable is a version of a <see cref="Item" />
    ///     that can be used to target an abstraction on different
    ///     different serialization system (XML, JSON, binary, ...)
    ///     and to abstract the difference between deserialized
    ///     node and instantiated node therefore filling the gap
    ///     of differences in behaviour
    /// </summary>
    public abstract class ISerializableItem
    {
        public abstract bool ShouldSerialize();
        public abstract bool IsValid();
        public abstract string GetItemType();
        public abstract string GetInternalId();
        public abstract string GetExternalId();
        public abstract string GetIndex();
        public abstract string GetTranslate();
        public abstract string GetRotate();
        public abstract string GetScale();
        /// <summary>
        /// Implementations return deleted nodes too when appendDeletedNodes is true; the Visible
        /// methods below are the separate filtered forms.
        /// </summary>
        public abstract List<ISerializableItem> GetChildren(bool appendDeletedNodes);
        public abstract List<ISerializableItem> GetVisibleChildren();
        public abstract int GetItemHierarchyCount();
        public abstract int GetVisibleItemHierarchyCount();
    }
}

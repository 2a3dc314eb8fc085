namespace LORREDOR.Displayer.Scene.Document.DocumentStarItemIcons
{
    /// <summary>
    /// A star icon of the scene document, over the item of id parentId.
    /// </summary>
    public class StarItemIcon
    {
        /// <summary>
        /// Written as a child element, not an attribute, because it has no XmlAttribute.
        /// </summary>
        public int parentId;
    }
}

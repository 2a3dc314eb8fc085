using Newtonsoft.Json;

/// <inheritdoc />
/// <summary>
/// Represents a products folder or a sub-folder.
/// </summary>
public class FolderItem : Element, IFolderItem
{
    /// <summary>
    /// Gets the folder parent.
    /// </summary>
    /// <value>The folder parent. If the Id is empty the folder is located at the brand root.</value>
    [JsonProperty(PropertyName = "parent")]
    private IdUrlPair _parent;

    /// <summary>
    /// Gets the brand to which the current folder is linked
    /// </summary>
    [JsonProperty(PropertyName = "brand")]
    private IdUrlPair _brand;

    /// <summary>
    /// Gets the parent id of this folder.
    /// If No parent is defined it will return the brand id as parent.
    /// If neither is available it will return <see langword="null"/>
    /// </summary>
    public string ParentId { get { return (_parent == null) ? _brand?.Id : _parent.Id; } }

    /// <summary>
    /// Gets the color of the folder.
    /// </summary>
    /// <value>The color of the folder.</value>
    [JsonProperty(PropertyName = "color")]
    public string Color { get; private set; }
}

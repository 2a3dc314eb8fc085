using System;


/// <summary>
/// Describes a generic item type in the domain of the product catalog in the point of sales.
/// </summary>
/// <remarks>Different item types exists due to different process are required to get item icons, item appearances
/// and to clone items (e.g. Clone() of textiles even reassign new material references).
/// Moreover item detail UI's show different info for different item types.
/// Besides the item type is proceeded every time you process item names.
/// It is not recommended to built switch structures regarding item types. Instead override alrgorithm based methods
/// of project base class "Item". Usually item types are separated for client types, e.g. if a products shows on a stand
/// and the stand is to be rendered within a frame and within an inconel structure, than perhaps the items visuals has
/// to be patched different for these two client types, since the material parameters applied to inconel structs are not
/// required for the stand functionality of the project.</remarks>
public class ItemType : IItemType
{
    /// <summary>
    /// Constructor only.
    /// </summary>
    public ItemType(string name, bool isAvailable = false, bool isUsed = false)
    {
        // Null or empty names are rejected because the name identifies the type. Whitespace-only
        // names still pass.
        if (String.IsNullOrEmpty(name)) throw new ArgumentException("name");

        // Name has a private setter, so it is fixed after construction. Both flags stay writable
        // and default to false.
        this.Name = name;
        // ItemTypes hands out one shared instance per type, so a flag changed here is seen by
        // every holder of that type.
        this.IsAvailable = isAvailable;
        this.IsUsed = isUsed;
    }

    /// <summary>
    /// The unique name of the item type (see GetInstance()).
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Flag which describes whether the item type is supported by the actual client.
    /// </summary>
    /// <remarks>This flag is optional since in general an item type supported by the client is obvious
    /// because the products are built up in such way. Nevertheless flags usually shouldn't be deprecated.</remarks>
    public bool IsAvailable { get; set; }

    /// <summary>
    /// Flag which describes whether there actually exist products of the item type in the item browser.
    /// </summary>
    public bool IsUsed { get; set; }
}

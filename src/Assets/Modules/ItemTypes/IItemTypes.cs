using System.Collections.Generic;


/// <summary>
/// Describes a generic item type in the domain of the product catalog in the point of sales.
/// </summary>
public interface IItemType
{
    /// <summary>
    /// The unique name of the item type.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Flag which describes whether the item type is supported by the actual client.
    /// </summary>
    bool IsAvailable { get; set; }

    /// <summary>
    /// Flag which describes whether there actually exist products of the item type in the item browser.
    /// </summary>
    bool IsUsed { get; set; }
}

/// <summary>
/// All item types relevant in the domain of the product catalog in the point of sales.
/// </summary>
public interface IItemTypes
{
    IItemType Product { get; }

    IItemType Tester { get; }

    IItemType Accessory { get; }

    IItemType PointOfSaleRepresentation { get; }

    IItemType Visual { get; }

    IItemType Furniture { get; }

    IItemType Fixture { get; }

    IItemType Object3D { get; }

    IItemType CompositeObject3D { get; }

    IItemType Shoes { get; }

    IItemType Cloth { get; }

    IItemType TextileAccessory { get; }

    IItemType StoreComponent { get; }

    /// <summary>
    /// This is a mutable List, so any caller holding it can change its contents.
    /// </summary>
    List<IItemType> All { get; }

    /// <summary>
    /// Holds type names rather than IItemType instances, so callers compare against IItemType.Name.
    /// Types listed here need a parent item before hook objects can be added.
    /// </summary>
    List<string> NoHookOption { get; }
}

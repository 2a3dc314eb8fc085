using System.Collections.Generic;


/// <summary>
/// All item types relevant in the domain of the product catalog in the point of sales (project module "Itemizer").
/// </summary>
/// <remarks>Different item types exists due to different process are required to get item icons, item appearances
/// and to clone items (e.g. Clone() of textiles even reassign new material references).
/// Moreover item detail UI's show different info for different item types.
/// Besides the item type is proceeded every time you process item names.
/// It is not recommended to built switch structures regarding item types. Instead override alrgorithm based methods
/// of project base class "Item". Usually item types are separated for client types, e.g. if a products shows on a stand
/// and the stand is to be rendered within a frame and within an alloyed structure, than perhaps the items visuals has
/// to be patched different for these two client types, since the material parameters applied to alloyed structs are not
/// required for the stand functionality of the project. It is meaningless to diffentiate inbuild models (must contain
/// pre-baked geometry), but it makes sence to diffentiate extensions (might be loaded during runtime).</remarks>
public class ItemTypes : IItemTypes
{
    /// <summary>
    /// These item types have to be children of other item types so that hook objects can be added.
    /// </summary>
    /// <remarks>This option exists because implicit and transparent item bases are meaningless.</remarks>
    private List<string> _noHookOption;
    public List<string> NoHookOption
    {
        get
        {
            // The list is built on first read and then cached, so every call returns the same
            // list. A change made by one caller persists for all others. Reading the names relies
            // on the constructor having already set these six properties.
            if (this._noHookOption == null) this._noHookOption = new List<string>()
            {
                Visual.Name,
                Object3D.Name,
                Furniture.Name,
                Fixture.Name,
                CompositeObject3D.Name,
                PointOfSaleRepresentation.Name,
            };
            return this._noHookOption;
        }
    }

    /// <summary>
    /// Only the constructor sets this, and each new construction replaces the previous instance.
    /// </summary>
    private static ItemTypes _instance;
    /// <summary>
    /// The global access of project singeton instance is needed to instantiate all types from XML.
    /// </summary>
    public static ItemTypes GetInstance()
    {
        // Returns null while no instance has been constructed yet.
        return _instance;
    }

    /// <summary>
    /// Describes a salable product (does NOT contain tester).
    /// </summary>
    public IItemType Product { get; private set; }

    /// <summary>
    /// Describes a salable tester product.
    /// </summary>
    public IItemType Tester { get; private set; }

    /// <summary>
    /// Describes a universal accessory product.
    /// </summary>
    public IItemType Accessory { get; private set; }

    /// <summary>
    /// Describes a representation of bare items / 3D object instances aka saleable products (e.g. box, tie, negligee, sunglasses).
    /// </summary>
    public IItemType PointOfSaleRepresentation { get; private set; }

    /// <summary>
    /// Describes a point of sale representation aka item never shown in the item browser.
    /// </summary>
    public IItemType Visual { get; private set; }

    /// <summary>
    /// Describes a furniture point of sale representation.
    /// </summary>
    public IItemType Furniture { get; private set; }

    /// <summary>
    /// Describes a fixture point of sale representation.
    /// </summary>
    public IItemType Fixture { get; private set; }

    /// <summary>
    /// Describes a basic visible 3D object in the point of sale.
    /// </summary>
    public IItemType Object3D { get; private set; }

    /// <summary>
    /// Describes a basic visible 3D object in the point of sale with a complex hierarchy of 3D prefabs (e.g. an eyewear display).
    /// </summary>
    public IItemType CompositeObject3D { get; private set; }

    /// <summary>
    /// Describes a salable footwear product.
    /// </summary>
    public IItemType Shoes { get; private set; }

    /// <summary>
    /// Describes a salable clothing product.
    /// </summary>
    public IItemType Cloth { get; private set; }

    /// <summary>
    /// Describes a salable textile accessory product. Complements clothing products with regards to advanced clothing coordination.
    /// </summary>
    public IItemType TextileAccessory { get; private set; }

    /// <summary>
    /// Describes the element for stand furnishing. Complements clothing prodcuts with regards to professional stand furnishing.
    /// </summary>
    public IItemType StoreComponent { get; private set; }

    /// <summary>
    /// Collection of all item types.
    /// </summary>
    public List<IItemType> All { get; private set; }

    /// <summary>
    /// Default constructor.
    /// </summary>
    private ItemTypes()
    {
        // This is registered before the types are created, so GetInstance already returns this
        // object while its properties are still null.
        ItemTypes._instance = this;

        // Each name is distinct from the others. NoHookOption and any code that compares by name
        // depend on this, so renaming a type changes what matches it.
        this.Product = new ItemType("product");
        this.Tester = new ItemType("tester");
        this.Accessory = new ItemType("accessory");
        this.PointOfSaleRepresentation = new ItemType("pointOfSaleRepresentation");
        this.Visual = new ItemType("visual");
        this.Furniture = new ItemType("furniture");
        this.Fixture = new ItemType("fixture");
        this.Object3D = new ItemType("object3D");
        this.CompositeObject3D = new ItemType("compositeObject3D");
        this.Shoes = new ItemType("shoes");
        this.Cloth = new ItemType("cloth");
        this.TextileAccessory = new ItemType("textileAccessory");
        this.StoreComponent = new ItemType("storeComponent");

        // All holds the same instances as the properties, in declaration order, thirteen entries
        // in total. A flag set through All shows up through the matching property, and the other
        // way round.
        this.All = new List<IItemType>()
        {
            this.Product,
            this.Tester,
            this.Accessory,
            this.PointOfSaleRepresentation,
            this.Visual,
            this.Furniture,
            this.Fixture,
            this.Object3D,
            this.CompositeObject3D,
            this.Shoes,
            this.Cloth,
            this.TextileAccessory,
            this.StoreComponent,
        };
    }
}

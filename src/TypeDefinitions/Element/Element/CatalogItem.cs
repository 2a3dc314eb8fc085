using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// With OptIn, only members marked JsonProperty are read or written. The cached model, texture and
/// type fields never round-trip.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class CatalogItem : Element, ICatalogItem
{

    /// <summary>
    /// Member names are matched case-insensitively against the model3dType string, so renaming a
    /// member changes which strings parse.
    /// </summary>
    private enum V5Model3DType
    {
        NONE,
        AUTO,
        USER
    }

    /**
     * Metadatas about the catalog item. 
     */
    [JsonProperty(PropertyName = "metadatas")]
    private Metadatas _metadatas;

    /**
     * All information related to the *display* of this item. 
     */
    [JsonProperty(PropertyName = "display")]
    private DisplayInfos _displayInfos;

    /**
     * All stock related information for item.
     */
    [JsonProperty(PropertyName = "stock")]
    private StockInfos _stockInfos;

    /**
     * The folder the item belongs to.
     */
    [JsonProperty(PropertyName = "folder")]
    private Folder _folder;

    /**
     * List of files linked to this catalog item. 
     */
    [JsonProperty(PropertyName = "files")]
    private List<FileDetails> _files;

    /**
     * The code of this item.
     */
    [JsonProperty(PropertyName = "code")]
    public string Code1
    {
        // The setter is private, but Newtonsoft still fills it from "code" because of the
        // JsonProperty attribute.
        get;
        private set;
    }

    /**
     * List of markets where the item is available.
     */
    [JsonProperty(PropertyName = "markets")]
    private List<IdUrlPair> _markets;

    /// <summary>
    /// The converter makes the interface-typed field deserialize as an ItemVariants instance.
    /// </summary>
    [JsonProperty(PropertyName = "variants")]
    [JsonConverter(typeof(ConcreteConverter<IItemVariants, ItemVariants>))]
    private IItemVariants _variantsInfo;

    private V5Model3DType? _model3dType;
    /// <summary>
    /// The parse result is cached, including the NONE fallback for an unrecognised string, so that
    /// error is logged once. A null display block is not cached and logs on every read.
    /// </summary>
    private V5Model3DType ModelType
    {
        get
        {
            //If we already know the type, return it
            if (_model3dType != null)
            {
                return (V5Model3DType)_model3dType;
            }

            // If the DisplayInfo attribute could not be deserialized, we cannot return the type and should return NONE
            if (_displayInfos == null)
            {
                Logger.LogError("Item " + Id + " displayInfos could not be deserialized! ModelType is not available");
                return V5Model3DType.NONE;
            }
            V5Model3DType ret;
            // The match ignores case, so "auto" and "AUTO" both map to AUTO. A null string fails
            // and falls back to NONE.
            if (Enum.TryParse(_displayInfos.Model3dTypeString, true, out ret))
            {
                _model3dType = ret;
            }
            else
            {
                Logger.LogError("Item " + Id + " has unrecognized model3dType: \"" + _displayInfos.Model3dTypeString +
                                "\". Setting default value NONE!");
                _model3dType = V5Model3DType.NONE;
            }
            return (V5Model3DType)_model3dType;
        }
    }

    /**
     * The id of the 3D model linked to this item.
     */
    private string Model3DId
    {
        get
        {
            // If the display attribute could not be deserialized, we cannot return the model id and should return null
            if (_displayInfos == null)
            {
                Logger.LogError("Item " + Id + " displayInfos could not be deserialized! Model3D is not available");
                return null;
            }
            if (_displayInfos.ModelInfos == null)
            {
                Logger.LogError("Item " + Id + " ModelInfos could not be deserialized! Model3D Id is not available");
                return null;
            }
            return _displayInfos.ModelInfos.Id;
        }
    }

    /**
     * Our datas is unfortunately imprecise, so we have to detect if we are a blister displayInfo.
     */
    public bool IsBlister
    {
        // This is always false whatever the item data holds.
        get{ return false; }
    }

    /**
     * Our datas is unfortunately imprecise, so we have to detect if we are a shelf talker displayInfo.
     */
    public bool IsShelfTalker
    {
        // This is always false whatever the item data holds.
        get{ return false; }
    }

    /**
     * Whether or not the item is a glorifier.
     */
    public bool IsGlorifier
    {
        get{ return Behaviour == "glorifier"; }
    }

    /**
     * Returns true if the item is enabled, else returns false.
     */
    public bool IsEnabled
    {
        get
        {
            // If the state attribute could not be deserialized, we cannot return IsEnabled and should return false
            if (State == null)
            {
                Logger.LogError("Item " + Id + " state could not be deserialized! IsEnabled is not available");
                return false;
            }
            bool enabled;
            // A missing or non-boolean value counts as not enabled. Boolean.TryParse ignores case
            // and surrounding whitespace.
            if (Boolean.TryParse(State.IsEnabled, out enabled))
            {
                return enabled;
            }
            return false;
        }
    }

    /**
     * Returns true if the item is archived, else returns false.
     */
    public bool IsArchived
    {
        get
        {
            // If the state attribute could not be deserialized, we cannot return IsArchived and should return false
            if (State == null)
            {
                Logger.LogError("Item " + Id + " state could not be deserialized! IsArchived is not available");
                return false;
            }
            bool archived;
            if (Boolean.TryParse(State.IsArchived, out archived))
            {
                return archived;
            }
            return false;
        }
    }

    /**
     * Return the folderId of that item
     */
    public string FolderId
    {
        get
        {
            // If the folder attribute could not be deserialized, we cannot return the folderId and should return an empty string

            if (_folder == null)
            {
                // Only log error when trying to get the FolderId property if state is not archived
                // Archived items don't have a folder
                if (!IsArchived)
                {
                    Logger.LogError("Item " + Id + " folder could not be deserialized! FolderId is not available");
                }
                return String.Empty;
            }
            return _folder.Id;
        }
    }

    /** 
     * !! THIS IS NOT A CUSTOM COLOR !! 
     * The CustomColor field is needed for the v5 Unity shelf integration.
     */
    public Color? CustomColor
    {
        get
        {
            return null;
        }
    }

    private IModel3D _model3D;

    /**
     * The model underlying the catalog display.
     */
    public IModel3D Model3D
    {
        get
        {
            // The Model3D is only available for 3D auto elements
            if (_model3D != null || ModelType == V5Model3DType.NONE)
            {
                return _model3D;
            }

            try
            {
                // Model3DId may be null here when the model block is missing. In that case the
                // outcome depends on the Model3D constructor.
                _model3D = new Model3D(Model3DId, ModelType == V5Model3DType.AUTO ? Model3DType.AUTO : Model3DType.USER);
            }
            catch (Exception e)
            {
                Logger.LogError("Item " + Id + " Model3D could not be created :\n" + e.Message);
            }
            return _model3D;
        }
    }

    /**
     * Is this item a 2d fixture? false if 3d fixture, or fixture is unknown
     */
    public bool Is2DFixture
    {
        get
        {
            // Fixtures and furniture without a 3D model are 2D. NONE also results when the display
            // block failed to deserialize.
            if((Type == ItemTypes.GetInstance().Fixture.Name || Type == ItemTypes.GetInstance().Furniture.Name) && ModelType == V5Model3DType.NONE)
                return true;
            return false;
        }
    }

    private ImageLocation _textureLocation;

    /**
    * The texture related to this displayInfo
    */
    public IImageLocation TextureLocation
    {
        get
        {
            // If we already builded the texture location, return it
            if (_textureLocation != null)
            {
                return _textureLocation;
            }

            // If the files attribute could not be deserialized, we cannot return the texture location and should return null
            if (_files == null)
            {
                Logger.LogError("Item " + Id + " files could not be deserialized! Texture is not available");
                return null;
            }

            // In the case of a USER type, the textue we need to display is the one called "texture"
            // Otherwise, in the case of a AUTO type, the texture we need to display is the one called "facing"
            string hdFileName = ModelType == V5Model3DType.USER?"texture": "facing";

            // First, let's try to find a file called "texture" or "facing" with an url attribute
            var hdFileDetails = _files.FirstOrDefault(f => f.Type == hdFileName);
            if (hdFileDetails == null)
            {
                // In the case of a V5 File type item (model3dType is set to AUTO), these files should always be present, else we raise an error
                if(ModelType == V5Model3DType.AUTO)
                {
                    Logger.LogError(hdFileName + " could not be deserialized for item " + Id);
                }
                return null;
            }

            // Items that are not AUTO use the HD file for the thumbnail as well.
            var ldFileDetails = hdFileDetails;
            // If the model type is a V5 file type item (AUTO)
            if (ModelType == V5Model3DType.AUTO)
            {
                // Then we are looking for a thumbnail file that fits the main folder view
                // In most cases it should be a LD version of the displayInfo, but it may not exist, ex when in a ShelfTalkerItemStack, we don't have a LD version available.
                string ldFileName = "display-facing-medium";
                ldFileDetails = _files.FirstOrDefault(f => f.Type == ldFileName);
                if (ldFileDetails == null)
                {
                    Logger.LogError(ldFileName + " could not be deserialized for item " + Id);
                    // In the worst case, we use the HD version for the thumbnail
                    ldFileDetails = hdFileDetails;
                }
            }

            try
            {
                // The arguments are the HD file id, then the LD url, then the HD url. A failure
                // here is not cached, so every read retries it.
                _textureLocation= new ImageLocation(hdFileDetails.Id, ldFileDetails.Url, hdFileDetails.Url);
            }
            catch (Exception e)
            {
                Logger.LogError("Item " + Id + " ImageLocation could not be created :\n" + e.Message);
                return null;
            }
            return _textureLocation;
        }
    }

    /**
     * The dominant color of the texture folder. 
     */
    public Color? Color
    {
        get
        {
            // If the display attribute could not be deserialized, we cannot return the item color and should return null
            if(_displayInfos == null) 
            {
                Logger.LogError("Item " + Id + " displayInfos could not be deserialized! Color is not available");
                return null;
            }

            // Colors attribute may be empty or incomplete
            var colorString = _displayInfos.Color;
            // An empty or unparsable colour gives null rather than a default colour.
            if (!string.IsNullOrEmpty(colorString))
            {
                Color? retColor = GraphicUtils.ParseColorStringToColor(colorString);
                if (retColor != null)
                {
                    Color color = (Color)retColor;
                    // Alpha is forced opaque, so any alpha in the colour string is ignored.
                    color.a = 1;

                    return color;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }
    }

    /**
     * The dominant color of the facing folder. 
     */
    public Color? FacingPredominantColor
    {
        get
        {
            // Color attribute may be empty or incomplete
            var facingFile = _files?.FirstOrDefault(f => f.Type == "facing");
            // Only the first predominant colour is used.
            var predominantColor = facingFile?.PredominantColors?.FirstOrDefault()?.Value;
            if (!string.IsNullOrEmpty(predominantColor))
            {
                Color? retColor = GraphicUtils.ParseColorStringToColor(predominantColor);
                if (retColor != null)
                {
                    Color color = (Color)retColor;
                    color.a = 1;

                    return color;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }
    }

    /**
     * The facing has edges containing transparency information.
     */
    public bool FacingHasTransparentEdges
    {
        get
        {
            var facingFile = _files?.FirstOrDefault(f => f.Type == "facing");
            // A missing facing file counts as having no transparent edges.
            return facingFile != null && facingFile.HasTransparentEdges;
        }
    }

    private enum StockType
    {
        Calculated,
        Defined,
        None
    }

    /**
     * StockType for StockInfos.
     */
    private class StockInfos
    {
        /**
         * StockType of the Item
         */
        [JsonProperty(PropertyName = "type")]
        public StockType Type
        {
            // Newtonsoft reads this from the enum name or its integer value.
            get;
            private set;
        }

        /**
         * StockValue of the item, Null when StockType is Calculated, a number otherwise.
         */
        [JsonProperty(PropertyName = "value")]
        public string Value
        {
            get;
            private set;
        }
    }

    /**
     * Stock of the item. Either specified on dataplatform, or calculated.
     */
    public int Stock
    {
        get
        {
            // A missing stock block means one in stock.
            if(_stockInfos == null)
            {
                // The default value should be one, because at least one displayInfo is always in stock.
                return 1;
            }
            switch(_stockInfos.Type)
            {
                // If it values calculated, it is set programatically.
                case StockType.Calculated:
                    // -1 marks a stock that is computed elsewhere rather than a count.
                    return -1;
                // If it is defined, we have to parse it to see how many it was defined for.
                case StockType.Defined:
                    int stock;

                    // A null or non-integer value falls back to 1.
                    if (!Int32.TryParse(_stockInfos.Value, out stock))
                    {
                        Logger.LogError("Stock Value is not an integer! Setting it to 1.");
                        return 1;
                    }
                    // Zero is rejected with an exception instead of being returned, so callers
                    // never receive 0 for a Defined stock.
                    if (stock == 0)
                    {
                        // A stock value of 0 is non-supported outside shelf.
                        // If we receive it, it's a bug.
                        Logger.LogCritical("Received a Defined Stock value of 0, for the CatalogItem " + Id + ".");
                        throw new Exception("Received a Defined Stock value of 0, for the CatalogItem " + Id + ".");
                    }
                    return stock;
                // StockType.None lands here and also yields 1.
                default:
                    return 1;
            }
        }
    }

    /**
     * Allowed zones for this catalog item on a v5 shelf. 
     */
    public string Zone
    {
        get
        {
            // If the display attribute could not be deserialized, we cannot return the PositionOnShelf and should return null
            if(_displayInfos == null) 
            {
                Logger.LogError("Item " + Id + " displayInfos could not be deserialized! Zone is not available");
                return null;
            }
            return _displayInfos.PositionOnShelf;
        }
    }

    /**
     * The behaviour of the catalog items not, glorifier, etc.
     */
    public string Behaviour
    {
        get
        {
            // If the display attribute could not be deserialized, we cannot return the Behaviour and should return null
            if(_displayInfos == null) 
            {
                Logger.LogError("Item " + Id + " displayInfos could not be deserialized! Behaviour is not available");
                return null;
            }
            return _displayInfos.Behaviour;
        }
    }

    /**
     * List of the markets in which the item is available. 
     */
    public List<string> MarketIdList
    {
        get
        {
            // If the market attribute could not be deserialized, we cannot return the market id list and should return null
            if(_markets == null) 
            {
                Logger.LogError("Item " + Id + " markets could not be deserialized! MarketIdList is null");
                return null;
            }
            // Null market entries become null ids, so the list keeps the same length and order as
            // the markets.
            return _markets.Select(market => market?.Id).ToList();
        }
    }

    /**
    * Return url for remote source file
    */
    private string _sourceUrl;
    public string SourceUrl
    {
        get
        {
            if (_sourceUrl != null)
            {
                return _sourceUrl;
            }

            if(_files == null)
            {
                Logger.LogError("Item " + Id + " files could not be deserialized! Source is not available");
                return null;
            }

            // This returns null when no "display-source" file exists. The url found is not cached,
            // so each read searches again.
            FileDetails sourceFileDetails = _files.FirstOrDefault(f => f.Type == "display-source");
            return sourceFileDetails?.Url;
        }
    }
    /**
    * Source of item will be set during scene setup 
    */
    public string Source
    {
        get;
        set;
    }

    /**
     * Returns true if the catalog item has variant info, else returns false.
     */
    public bool HasVariantInfo
    {
        get
        {
            // This is false when the variants failed to deserialize (which logs) or when the list
            // is empty.
            return VariantInfoLists?.All?.Count > 0;
        }
    }

    /**
     * Returns the variant info lists of this catalog item.
     */
    public IVariantInfoLists VariantInfoLists
    {
        get
        {
            // If the variants attribute could not be deserialized, we cannot return the VariantInfoLists and should return null
            if (_variantsInfo == null)
            {
                Logger.LogError("Item " + Id + " variantsInfo could not be deserialized! VariantInfoLists property is not available");
                return null;
            }
            return _variantsInfo.VariantInfoLists;
        }
    }

    private ImageLocation _thumbnailLocation;
    /**
     * The thumbnail for this catalog item
     */
    public IImageLocation ThumbnailLocation
    {
        get
        {
            if (_thumbnailLocation != null)
            {
                return _thumbnailLocation;
            }
            // If the catalog files could not be deserialized, we cannot return the thumbnailLocation and should return null
            if (_files == null)
            {
                Logger.LogError("Item " + Id + " files could not be deserialized! Thumbnail is not available");
                return null;
            }

            // The item should have a thumbnail file anyway, so return null if it doesn't
            FileDetails thumbnailFileDetails = _files.FirstOrDefault(f => f.Type == "thumbnail");
            if(thumbnailFileDetails == null) 
            {
                Logger.LogError("Item " + Id + " thumbnail file could not be deserialized! Thumbnail is not available");
                return null;
            }

            try
            {
                // The thumbnail file serves as both the low- and high-resolution image.
                _thumbnailLocation = new ImageLocation(thumbnailFileDetails.Id, thumbnailFileDetails.Url, thumbnailFileDetails.Url);
            }
            catch (Exception e)
            {
                Logger.LogError("Item " + Id + " Thumbnail could not be created :\n" + e.Message);
                return null;
            }
            return _thumbnailLocation;
        }
    }

    /* Displayinfo  */
    private class DisplayInfos
    {
        /**
         * Allowed zones for this catalog item on a v5 shelf. 
         */
        [JsonProperty(PropertyName = "zone")]
        public string PositionOnShelf
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "behavior")]
        public string Behaviour
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "model3d")]
        public Model3DInfos ModelInfos
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "color")]
        public string Color
        {
            get;
            private set;
        }

        [JsonProperty(PropertyName = "model3dType")]
        public string Model3dTypeString
        {
            get;
            private set;
        }
    }

    /* Metadatas */
    private class Metadatas
    {
        /**
         * The EAN number of the catalog item. 
         */
        [JsonProperty(PropertyName = "code3")]
        public string Code3
        {
            get;
            private set;
        }
    }

   /* Folder */
    private class Folder
    {
        /**
        * The id of the catalog item specific parent folder it is shipped with. 
        */
        [JsonProperty(PropertyName = "id")]
        public string Id
        {
            get;
            private set;
        }
    }

    /**
     * The code3 of the catalog item. 
     */
    public string Code3
    {
        get
        {
            // If the metadatas attribute could not be deserialized, we cannot return the code3 and should return an empty string
            if(_metadatas == null) 
            {
                // A missing metadata block gives an empty string. If the block exists without
                // code3, the result is null.
                return string.Empty;
            }
            return _metadatas.Code3;
        }
    }
}

/*
 * Builds an asset filter from category-to-values content and keeps the MODEL3D_IDS values as the
 * "model3dIds" list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

public class AssetFilter : ElementFilter, IAssetFilter
{
    [JsonProperty(PropertyName = "model3dIds")]
    public IList<string> Model3dIds
    {
        get;
        private set;
    }

    private AssetFilter(Dictionary<FilterCategory, List<string>> filterContent) : base(filterContent)
    {
        bool validFilter = true;
        foreach (var fc in filterContent)
        { 
            switch (fc.Key)
            {
                case FilterCategory.MODEL3D_IDS:
                    // A MODEL3D_IDS entry with a null or empty list makes the constructor throw
                    // ArgumentException after the loop. If the entry is missing, no error is
                    // raised and Model3dIds stays null.
                    if (fc.Value?.Any() == true)
                    {
                        // ToList stores a copy, so later changes to the caller's list do not show
                        // here.
                        Model3dIds = fc.Value.ToList();
                    }
                    else
                    {
                        validFilter = false;
                    }
                    break;
            }
        }
        if (!validFilter)
        {
            throw new ArgumentException("Cannot create AssetFilter, invalid or missing contents!");
        }
    }
}

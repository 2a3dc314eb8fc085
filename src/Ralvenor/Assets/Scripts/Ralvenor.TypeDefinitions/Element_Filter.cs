using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Element filter class, used to filter all elements available on the cloud according certain conditions, ex: rootFolderId, brandId, type, marketId, enabled and archived.
/// </summary>
public class ElementFilter : IElementFilter
{
    /// <summary>
    /// Identifier of the categories that can compose a element filter
    /// </summary>
#pragma warning disable SA1602
    public enum FilterCategory
    {
        ID = 0,
        TEXT = 1,
        FOLDER_IDS = 2,
        TYPES = 3,
        GUIDELINE_TYPES = 4,
        MARKET_IDS = 5,
        CODE1 = 6,
        GUIDELINE_ID = 7,
        COMPOSITE3D_ID = 8,
        BRAND_IDS = 9,
        ROOTFOLDER_IDS = 10,
        IS_ENABLED = 11,
        IS_ARCHIVED = 12,
        REQUEST_ASSET = 13,
        REQUEST_TYPE = 14,
        REQUEST_SOURCE = 15,
        MODEL3D_IDS = 16,
        ORDER = 17,
        SORT = 18,
        FIXTURE_FORMAT = 19,
        ShowAlsoOutOfClientScope, PlanogramAssortmentFiltering, IncludeToClosedObjects, Strict, CampaignGuidelineId, CampaignId, Sketchup, Stl
    }

    /// <summary>
    /// Gets the root folder ids: one or more root folder id. Can be used to list the elements that exist inside these folders and their subfolders.
    /// </summary>
    /// <value>The root folder ids.</value>
    [JsonProperty(PropertyName = "rootFolderId")]
    public IList<string> RootFolderIds { get; private set; }

    /// <summary>
    /// Gets the brand ids to which the element should be linked. One or more brand id can be defined.
    /// </summary>
    /// <value>The brand ids.</value>
    [JsonProperty(PropertyName = "brandId")]
    public IList<string> BrandIds { get; private set; }

    /// <summary>
    /// Gets the types of the elements. Types define elements like Guideline, Model3D, etc. One or more type names can be defined.
    /// </summary>
    /// <value>The types.</value>
    [JsonProperty(PropertyName = "type")]
    public IList<string> Types { get; private set; }

    /// <summary>
    /// Gets the ids of the markets on which the element can be localized. One or more market ids can be used.
    /// </summary>
    /// <value>The market ids.</value>
    [JsonProperty(PropertyName = "marketId")]
    public IList<string> MarketIds { get; private set; }

    /// <summary>
    /// Gets the enabled status of the element. Is archived element should be listed or not.
    /// </summary>
    /// <value><c>true</c> If this element can be listed; otherwise, <c>false.</c> If the value is null the enabled status is ignored.</value>
    [JsonProperty(PropertyName = "enabled")]
    public bool? IsEnabled { get; private set; }

    /// <summary>
    /// Gets the archived status of the element. Is archived element should be listed or not.
    /// </summary>
    /// <value><c>true</c> If this element can be listed; otherwise, <c>false.</c> If the value is null the archived status is ignored.</value>
    [JsonProperty(PropertyName = "archived")]
    public bool? IsArchived { get; private set; }

    /// <summary>
    /// Generates the ElementFilterContent json keyvalue for every defined FilterCategory
    /// </summary>
    /// <param name="filterContent">The content of the filter. Dictionary that has the FilterCategory as key and by a list of parameters as value</param>
    protected ElementFilter(Dictionary<FilterCategory, List<string>> filterContent)
    {
        // Set false by the first malformed IS_ENABLED or IS_ARCHIVED entry and never reset. It is
        // checked at the end of each loop pass, so the constructor throws on the same pass as the
        // bad entry.
        var isValidFilter = true;

        // Categories not handled below (ID, TEXT, ORDER, SORT and the rest) are skipped, and their
        // properties stay null. A duplicate key cannot occur because the input is a dictionary.
        foreach (var element in filterContent)
        {
            switch (element.Key)
            {
                case FilterCategory.ROOTFOLDER_IDS:
                    // A null or empty list leaves the property null, the same as leaving the key
                    // out of the dictionary.
                    if (element.Value?.Any() ?? false)
                    {
                        // Stores the caller's list by reference, so later changes to that list
                        // show through this filter.
                        RootFolderIds = element.Value;
                    }

                    break;
                case FilterCategory.BRAND_IDS:
                    if (element.Value?.Any() ?? false)
                    {
                        BrandIds = element.Value;
                    }

                    break;
                case FilterCategory.TYPES:
                    if (element.Value?.Any() ?? false)
                    {
                        Types = element.Value;
                    }

                    break;
                case FilterCategory.MARKET_IDS:
                    if (element.Value?.Any() ?? false)
                    {
                        MarketIds = element.Value;
                    }

                    break;
                case FilterCategory.IS_ENABLED:
                    if (element.Value?.Any() ?? false)
                    {
                        // Exactly one value is required. Two values, such as ["true", "false"],
                        // make the filter invalid.
                        if (element.Value.Count != 1)
                        {
                            isValidFilter = false;
                        }
                        else
                        {
                            // bool.TryParse ignores case and surrounding whitespace, so " TRUE "
                            // is accepted. Values such as "1" or "yes" are rejected.
                            if (bool.TryParse(element.Value[0], out bool parsedValue))
                            {
                                IsEnabled = parsedValue;
                            }
                            else
                            {
                                isValidFilter = false;
                            }
                        }
                    }

                    break;
                case FilterCategory.IS_ARCHIVED:
                    // Same rules as IS_ENABLED: one value that parses as a boolean; an empty or
                    // null list is ignored.
                    if (element.Value?.Any() ?? false)
                    {
                        if (element.Value.Count != 1)
                        {
                            isValidFilter = false;
                        }
                        else
                        {
                            if (bool.TryParse(element.Value[0], out bool parsedValue))
                            {
                                IsArchived = parsedValue;
                            }
                            else
                            {
                                isValidFilter = false;
                            }
                        }
                    }

                    break;
                default:
                    break;
            }
#pragma warning restore SA1602

            // If filter is not composed by correct data
            if (!isValidFilter)
            {
                throw new ArgumentException("The current filter is not valid.");
            }
        }
    }
}

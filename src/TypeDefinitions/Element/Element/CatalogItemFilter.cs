/*
 * Turns a category-to-values dictionary into a catalog item query whose JSON properties form the
 * request parameters. The private constructor walks each entry, puts non-empty values into the
 * matching property and otherwise leaves the defaults. Categories that take one value reject lists
 * of any other length, and boolean or enum text must parse, or an ArgumentException is thrown.
 * Page, per_page and fixtureFormat are written to JSON only when the request type is SEARCH; the
 * request type and the asset and source flags are never written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public class CatalogItemFilter : ElementFilter, ICatalogItemFilter
{
    /// <summary>
    /// Set from the ID values as a copied list; stays null when no ID entry has values.
    /// </summary>
    [JsonProperty(PropertyName = "id")]
    public IList<string> Ids
    {
        get;
        private set;
    }

    /// <summary>
    /// Get-only, so only the constructor can assign it, from exactly one TEXT value.
    /// </summary>
    [JsonProperty(PropertyName = "q")]
    public string Text
    {
        get;
    }

    /// <summary>
    /// Holds the caller's CODE1 list itself rather than a copy, so later edits to that list change
    /// this filter.
    /// </summary>
    [JsonProperty(PropertyName = "code")]
    public IList<string> Codes1
    {
        get;
        private set;
    }

    /// <summary>
    /// Sort and Order each accept exactly one value and stay null when their category is absent or
    /// empty.
    /// </summary>
    [JsonProperty(PropertyName = "sort")]
    public string Sort
    {
        get; 
    }

    [JsonProperty(PropertyName = "order")]
    public string Order
    {
        get;
    }

    /// <summary>
    /// Like Codes1, this shares the caller's FOLDER_IDS list instead of copying it.
    /// </summary>
    [JsonProperty(PropertyName = "folderId")]
    public IList<string> FolderIds
    {
        get;
        private set;
    }

    [JsonProperty(PropertyName = "guidelineId")]
    public string GuidelineId
    {
        get;
        private set;
    }

    [JsonProperty(PropertyName = "composite3dId")]
    public string Composite3dId
    {
        get;
        private set;
    }

    /// <summary>
    /// Defaults to page 1 with 50 items per page; both setters are public, so callers can change
    /// paging after construction.
    /// </summary>
    [JsonProperty(PropertyName = "page")]
    public int Page { get; set; } = 1;

    /// <summary>
    /// Json.NET calls ShouldSerialize&lt;Name&gt; before writing a property, so page is left out
    /// unless the request type is SEARCH, including when the type is still null.
    /// </summary>
    public bool ShouldSerializePage()
    {
        return ItemsRequestType == CatalogItemRequestType.SEARCH;
    }

    [JsonProperty(PropertyName = "per_page")]
    public int ItemsPerPage { get; set; } = 50;

    public bool ShouldSerializeItemsPerPage()
    {
        return ItemsRequestType == CatalogItemRequestType.SEARCH;
    }


    /// <summary>
    /// StringEnumConverter writes the member name instead of its number; the value stays null
    /// unless a FIXTURE_FORMAT value parsed.
    /// </summary>
    [JsonProperty(PropertyName = "fixtureFormat")]
    [JsonConverter(typeof(StringEnumConverter))]
    public FixtureFormat? FixtureFormat { get; private set; } = null;

    public bool ShouldSerializeFixtureFormat()
    {
        return ItemsRequestType == CatalogItemRequestType.SEARCH;
    }

    /// <summary>
    /// JsonIgnore keeps these three out of the JSON. ItemsRequestType also decides, through the
    /// ShouldSerialize methods, whether paging and fixture format are written.
    /// </summary>
    [JsonIgnore]
    public CatalogItemRequestType? ItemsRequestType
    {
        get;
    } = null;

    [JsonIgnore]
    public bool RequestAsset
    {
        get;
    } = false;

    [JsonIgnore]
    public bool RequestSource
    {
        get;
    } = false;

    /// <summary>
    /// Hands the content to the base filter first, then fills the properties from it.
    /// </summary>
    private CatalogItemFilter(Dictionary<FilterCategory, List<string>> filterContent): base(filterContent)
    {
        // New filter status
        bool validFilter = true;
        // Put every member of FilterContent in the corresponding property if not already fulfilled with filters.
        // Default values must be kept else
        foreach (var fc in filterContent)
        { 
            // Categories without a case here set no property and never mark the filter invalid.
            switch (fc.Key)
            {
                case FilterCategory.ID:
                    if (fc.Value?.Any() == true)
                    {
                        Ids = fc.Value.ToList();
                    }
                    break;
                case FilterCategory.SORT:
                    if (fc.Value?.Any() == true)
                    {
                        // This break leaves only the switch, not the loop, so the check after the
                        // switch throws straight away. Example: SORT ["name","date"] throws
                        // ArgumentException.
                        if (fc.Value.Count != 1)
                        {
                            validFilter = false;
                            break;
                        }
                        Sort = fc.Value[0];
                    }
                    break;
                case FilterCategory.ORDER:
                    if (fc.Value?.Any() == true)
                    {
                        if (fc.Value.Count != 1)
                        {
                            validFilter = false;
                            break;
                        }
                        Order = fc.Value[0];
                    }
                    break;
                case FilterCategory.FOLDER_IDS:
                    if (fc.Value?.Any() == true)
                    {
                        FolderIds = fc.Value;
                    }
                    break;
                case FilterCategory.CODE1:
                    if (fc.Value?.Any() == true)
                    {
                        Codes1 = fc.Value;
                    }
                    break;
                case FilterCategory.TEXT:
                    if (fc.Value?.Any() == true)
                    {
                        if (fc.Value.Count != 1)
                        {
                            validFilter = false;
                            break;
                        }
                        Text = fc.Value[0];
                    }
                    break;
                case FilterCategory.REQUEST_ASSET:
                    if (fc.Value?.Any() == true)
                    {
                        if (fc.Value.Count != 1)
                        {
                            validFilter = false;
                            break;
                        }
                        bool requestAsset;
                        // Boolean.TryParse ignores case, so "True" and "true" both work; text such
                        // as "yes" marks the filter invalid.
                        if (Boolean.TryParse(fc.Value[0], out requestAsset))
                        {
                            RequestAsset = requestAsset;
                            break;
                        }
                        validFilter = false;
                    }
                    break;
                case FilterCategory.REQUEST_SOURCE:
                    if (fc.Value?.Any() == true)
                    {
                        if (fc.Value.Count != 1)
                        {
                            validFilter = false;
                            break;
                        }
                        bool requestSource;
                        if (Boolean.TryParse(fc.Value[0], out requestSource))
                        {
                            RequestSource = requestSource;
                            break;
                        }
                        validFilter = false;
                    }
                    break;
                case FilterCategory.REQUEST_TYPE:
                    if (fc.Value?.Any() == true)
                    {
                        if (fc.Value.Count != 1)
                        {
                            validFilter = false;
                            break;
                        }

                        CatalogItemRequestType requestType;
                        // ignoreCase is false, so a member name in the wrong letter case fails and
                        // throws. A parsed SEARCH is what turns on the paging and fixture-format
                        // output.
                        if (Enum.TryParse(fc.Value[0], false, out requestType))
                        {
                            ItemsRequestType = requestType;
                            break;
                        }
                        validFilter = false;
                    }
                    break;
                case FilterCategory.GUIDELINE_ID:
                    if (fc.Value?.Any() == true)
                    {
                        if (fc.Value.Count != 1)
                        {
                            validFilter = false;
                            break;
                        }
                        GuidelineId = fc.Value[0];
                    }
                    break;
                case FilterCategory.COMPOSITE3D_ID:
                    if (fc.Value?.Any() == true)
                    {
                        if (fc.Value.Count != 1)
                        {
                            validFilter = false;
                            break;
                        }
                        Composite3dId = fc.Value[0];
                    }
                    break;
                case FilterCategory.FIXTURE_FORMAT:
                    if (fc.Value?.Any() == true)
                    {
                        if (fc.Value.Count != 1)
                        {
                            validFilter = false;
                            break;
                        }
                        FixtureFormat fixtureFormat;
                        // Parsed case-sensitively, the same way as the request type.
                        if (Enum.TryParse(fc.Value[0], false, out fixtureFormat))
                        {
                            FixtureFormat = fixtureFormat;
                            break;
                        }
                        validFilter = false;
                    }
                    break;
            }
            // Checked after each entry, so the first bad entry stops construction and later
            // entries are never read.
            if (!validFilter)
            {
                throw new ArgumentException("The current filter is not valid.");
            }
        }
    }
}

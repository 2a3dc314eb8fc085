using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Folder item filter class, used to filter all folders available on the cloud according certain conditions, ex: rootFolderId, brandId, type, marketId, enabled, archived.
/// </summary>
public class FolderItemFilter : ElementFilter, IFolderItemFilter
{
    /// <summary>
    /// Gets the guideline id to which the folders should be linked.
    /// </summary>
    /// <value>The guideline id.</value>
    [JsonProperty(PropertyName = "guidelineId")]
    public string GuidelineId { get; private set; }

    /// <summary>
    /// Gets the composite3d id to which the folders should be linked.
    /// </summary>
    /// <value>The composite3d id.</value>
    [JsonProperty(PropertyName = "composite3dId")]
    public string Composite3dId { get; private set; }

    /// <summary>
    /// Gets foldersRequestType to filter as root or deep
    /// </summary>
    [JsonIgnore]
    public FolderItemRequestType? FoldersRequestType { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FolderItemFilter"/> class.
    /// </summary>
    /// <param name="filterContent">The content of the filter. Dictionary that has the FilterCategory as key and by a list of parameters as value.</param>
    /// <exception cref="System.ArgumentException">Thrown when the any ElementFilter member is not valid.</exception>
    private FolderItemFilter(Dictionary<FilterCategory, List<string>> filterContent) : base(filterContent)
    {
        // Errors are collected across all entries and thrown once after the loop. The base
        // constructor has already run its own checks before this body.
        var isValidFilter = true;

        foreach (var element in filterContent)
        {
            switch (element.Key)
            {
                case FilterCategory.GUIDELINE_ID:
                    // A null or empty list counts as absent and leaves GuidelineId null. Only more
                    // than one value is an error.
                    if (element.Value?.Any() ?? false)
                    {
                        if (element.Value.Count != 1)
                        {
                            isValidFilter = false;
                        }
                        else
                        {
                            GuidelineId = element.Value[0];
                        }
                    }

                    break;
                case FilterCategory.COMPOSITE3D_ID:
                    // A null or empty list leaves Composite3dId null. Two or more ids make the
                    // filter invalid.
                    if (element.Value?.Any() ?? false)
                    {
                        if (element.Value.Count != 1)
                        {
                            isValidFilter = false;
                        }
                        else
                        {
                            Composite3dId = element.Value[0];
                        }
                    }

                    break;

                case FilterCategory.REQUEST_TYPE:
                    // Same one-value rule as the id categories. An absent or empty entry leaves
                    // FoldersRequestType null.
                    if (element.Value?.Any() ?? false)
                    {
                        if (element.Value.Count != 1)
                        {
                            isValidFilter = false;
                        }
                        else
                        {
                            // Enum.TryParse is case-sensitive here. It also accepts numeric text,
                            // so "1" succeeds even when no member has that value.
                            if (Enum.TryParse(element.Value[0], out FolderItemRequestType parsedValue))
                            {
                                FoldersRequestType = parsedValue;
                            }
                            else
                            {
                                isValidFilter = false;
                            }
                        }
                    }

                    break;
                // Any other category is left to the base class.
                default:
                    break;
            }
        }

        // If filter is not composed by correct data
        if (!isValidFilter)
        {
            throw new ArgumentException("The current filter is not valid.");
        }
    }
}

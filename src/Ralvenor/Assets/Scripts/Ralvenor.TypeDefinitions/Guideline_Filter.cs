using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

/// <summary>
/// Guideline filter class, used to filter all guidelines available on the cloud according certain conditions, ex: rootFolderId, brandId, type, marketId, enabled and archived.
/// </summary>
public class GuidelineFilter : ElementFilter, IGuidelineFilter
{
    /// <summary>
    /// Gets the folder where the guidelines should be located.
    /// </summary>
    /// <value>The guideline folder id.</value>
    [JsonIgnore]
    public string FolderId { get; }

    /// <summary>
    /// Null unless GUIDELINE_TYPES holds at least one value.
    /// </summary>
    [JsonIgnore]
    public IList<string> GuidelineTypes { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="GuidelineFilter"/> class.
    /// </summary>
    /// <param name="filterContent">The content of the filter. Dictionary that has the FilterCategorys as key and by a list of parameters as value.</param>
    /// <exception cref="System.ArgumentException">Thrown when the any ElementFilter member is not valid. </exception>
    protected GuidelineFilter(Dictionary<FilterCategory, List<string>> filterContent) : base(filterContent)
    {
        var isValidFilter = true;

        foreach (var element in filterContent)
        {
            switch (element.Key)
            {
                case FilterCategory.FOLDER_IDS:
                    // Unlike GUIDELINE_TYPES, FOLDER_IDS is not skipped when empty. It must hold
                    // exactly one value, so an empty list makes the filter invalid.
                    if (element.Value.Count != 1)
                    {
                        isValidFilter = false;
                    }
                    else
                    {
                        FolderId = filterContent[FilterCategory.FOLDER_IDS][0];
                    }

                    break;
                case FilterCategory.GUIDELINE_TYPES:
                    if (element.Value?.Any() ?? false)
                    {
                        // The caller's list instance is kept, so later changes to that list show
                        // through this property.
                        GuidelineTypes = element.Value;
                    }

                    break;
                default:
                    break;
            }

            // If filter is not composed by correct data
            if (!isValidFilter)
            {
                // This is thrown inside the loop, so processing stops at the first invalid entry.
                throw new ArgumentException("The current filter is not valid.");
            }
        }
    }
}

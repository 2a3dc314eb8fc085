/*
 * Catalog query parameters: the base element filter plus ids, text, folder and code lists, sort
 * and order, guideline or composite context, paging and fixture format, with an optional request
 * type.
 */
using System.Collections.Generic;
public enum CatalogItemRequestType
{
    GUIDELINE_LOAD,
    COMPOSITE_LOAD,
    FIXTURE_LOAD,
    SEARCH,
    Default, CategoryPage, SubCategoryPage, Shelf
}

public interface ICatalogItemFilter : IElementFilter
{
    IList<string> Ids { get; }

    string Text { get; }

    /// <summary>
    /// Nullable, so a filter can carry no request type at all.
    /// </summary>
    CatalogItemRequestType? ItemsRequestType { get; }

    bool RequestAsset { get; }

    bool RequestSource { get; }

    IList<string> FolderIds { get; }

    IList<string>Codes1 { get; }

    string Sort { get; }

    string Order { get; }
    
    string GuidelineId { get; }

    string Composite3dId { get; }

    /// <summary>
    /// Page and ItemsPerPage are the only settable members, so one filter can be stepped through
    /// pages.
    /// </summary>
    int Page { get; set; }

    int ItemsPerPage { get; set; }

    FixtureFormat? FixtureFormat { get; }
}

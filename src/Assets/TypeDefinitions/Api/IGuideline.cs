/*
 * Guideline element set by Populate from a serialized string, holding its campaign link, nullable
 * start and end dates, a campaign-dates flag, market and linked folder and brand ids, source URL
 * and migration details.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

public interface IGuideline : IElementWithThumbnail
{
    void Populate(string serializedSource);

    string CampaignId { get; }

    DateTime? StartDate { get; }

    DateTime? EndDate { get; }

    bool UseCampaignDates { get; }

    List<string> MarketIdList { get; }

    List<string> LinkedFolderIdList { get; }

    List<string> LinkedBrandIdList { get; }

    string SourceUrl { get; }

    bool IsMigratedFromV4 { get; }

    DateTime? SourceLastSaveDateUTC { get; }
}

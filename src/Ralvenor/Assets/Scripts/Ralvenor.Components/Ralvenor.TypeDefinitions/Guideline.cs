using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The Guideline class takes data related to a guideline.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Guideline : Element, IGuideline
{
    /// <summary>
    /// Under OptIn, only members marked JsonProperty are read, so these private fields are filled
    /// by Populate.
    /// </summary>
    [JsonProperty(PropertyName = "campaign")]
    private IdUrlPair _campaign;

    [JsonProperty(PropertyName = "markets")]
    private List<IdUrlPair> _markets;

    [JsonProperty(PropertyName = "catalog")]
    private Catalog _catalog;

    [JsonProperty(PropertyName = "files")]
    private List<FileDetails> _files;

    /// <summary>
    /// Not serialized. It caches the thumbnail after the first successful build.
    /// </summary>
    private ImageLocation _thumbnailLocation;

    /// <summary>
    /// Gets thumbnail file for the current guideline
    /// </summary>
    /// <value>The url to the guideline thumbnail.</value>
    [JsonIgnore]
    public IImageLocation ThumbnailLocation
    {
        // Null results are not cached, so later reads try again. The first "thumbnail" entry wins.
        get
        {
            if (_thumbnailLocation != null)
            {
                return _thumbnailLocation;
            }

            if (_files == null)
            {
                Logger.LogError("Guideline " + Id + " files could not be deserialized! Thumbnail is not available");
                return null;
            }

            if (_files.Count == 0)
            {
                return null;
            }

            var fileDetails = _files.FirstOrDefault((f) => f.Type == "thumbnail");
            if (fileDetails == null)
            {
                Logger.LogError("Guideline " + Id + " thumbnail file could not be deserialized! Thumbnail is not available");
                return null;
            }

            try
            {
                // The same URL is given for both locations.
                _thumbnailLocation = new ImageLocation(fileDetails.Id, fileDetails.Url, fileDetails.Url);
            }
            catch (Exception e)
            {
                Logger.LogError("Guideline " + Id + " Thumbnail could not be created :\n" + e.Message);
                return null;
            }

            return _thumbnailLocation;
        }
    }

    /// <summary>
    /// Gets the version 4 id of the guideline.
    /// </summary>
    /// <value>The version 4 id.</value>
    [JsonProperty(PropertyName = "idv4")]
    public int? IdV4 { get; private set; }

    /// <summary>
    /// Gets the source url.
    /// </summary>
    /// <value>The source url.</value>
    [JsonIgnore]
    public string SourceUrl { get { return _files?.FirstOrDefault((f) => f.Type == "source")?.Url; } }

    /// <summary>
    /// True when any file has the type "sourcev4".
    /// </summary>
    [JsonIgnore]
    public bool IsMigratedFromV4 { get { return _files?.FirstOrDefault((f) => f.Type == "sourcev4") != null; } }

    /// <summary>
    /// Gets the start date (UTC) during which this guideline can be accessible (only has limitation for VR devices). Can be null => no limitation. Start date is included.
    /// </summary>
    /// <value>The start date when this guideline is accessible</value>
    [JsonProperty(PropertyName = "startDate")]
    public DateTime? StartDate { get; private set; }

    /// <summary>
    /// Gets the end date (UTC) until which this guideline can be accessible (only has limitation for VR devices). Can be null => no limitation. End date is included.
    /// </summary>
    /// <value>The end date until which this guideline can be accessible</value>
    [JsonProperty(PropertyName = "endDate")]
    public DateTime? EndDate { get; private set; }

    /// <summary>
    /// Gets the last save date (UTC) of the source file.
    /// </summary>
    /// <value>The last save date of the source file, or <c>null</c> if unknown.</value>
    [JsonIgnore]
    public DateTime? SourceLastSaveDateUTC
    {
        get
        {
            // ToUniversalTime treats an Unspecified date as local time.
            return _files?.FirstOrDefault((f) => f.Type == "source")?.State?.UpdateInfo?.Date?.ToUniversalTime();
        }
    }

    /// <summary>
    /// Gets a value indicating whether the guideline is scoped by his campaign or not.
    /// </summary>
    /// <value><c>true</c> if [use campaign dates]; otherwise, <c>false</c>.</value>
    [JsonProperty(PropertyName = "useCampaignDates")]
    public bool UseCampaignDates { get; private set; }

    private class Catalog
    {
        [JsonProperty(PropertyName = "brands")]
        public List<IdUrlPair> Brands { get; private set; }

        [JsonProperty(PropertyName = "itemFolders")]
        public List<IdUrlPair> Folders { get; private set; }
    }

    /// <summary>
    /// Gets the campaign id.
    /// </summary>
    /// <value>The campaign id.</value>
    public string CampaignId
    {
        get
        {
            // A missing campaign gives an empty string, not null, unlike the list properties.
            if (_campaign == null)
            {
                return string.Empty;
            }

            return _campaign.Id;
        }
    }

    /// <summary>
    /// Gets the market id list.
    /// </summary>
    /// <value>The market id list.</value>
    public List<string> MarketIdList
    {
        get
        {
            if (_markets == null)
            {
                Logger.LogError("Guideline " + Id + " markets could not be deserialized! MarketIdList is null");
                return null;
            }

            // A null market entry yields a null id, so positions are kept.
            return _markets.Select((market) => market?.Id).ToList();
        }
    }

    /// <summary>
    /// Gets the folders linked to this <see cref="Guideline"/>
    /// </summary>
    /// <value>The linked folder ids.</value>
    public List<string> LinkedFolderIdList
    {
        get
        {
            if (_catalog == null)
            {
                Logger.LogError("Guideline " + Id + " catalog could not be deserialized! LinkedFolderIdList is null");
                return null;
            }

            // A new list on every call. Missing folders give an empty list, while a missing
            // catalog gives null.
            List<string> folderIdList = new List<string>();
            folderIdList.AddRange(_catalog.Folders?.Select((subfolder) => subfolder?.Id) ?? Enumerable.Empty<string>());
            return folderIdList;
        }
    }

    /// <summary>
    /// Gets the list of Brands Ids that are linked to this Guideline
    /// </summary>
    /// <value>The Brand Ids linked to this Guideline.</value>
    public List<string> LinkedBrandIdList
    {
        get
        {
            if (_catalog == null)
            {
                Logger.LogError("Guideline " + Id + " catalog could not be deserialized! LinkedBrandIdList is null");
                return null;
            }

            List<string> brandIdList = new List<string>();
            brandIdList.AddRange(_catalog.Brands?.Select((brand) => brand?.Id).ToList() ?? new List<string>());
            return brandIdList;
        }
    }

    /// <summary>
    /// Populates the specified serialized source.
    /// </summary>
    /// <param name="serializedSource">The serialized source.</param>
    public void Populate(string serializedSource)
    {
        // Only properties present in the JSON are overwritten. An already built thumbnail stays
        // cached.
        JsonConvert.PopulateObject(serializedSource, this);
    }
}

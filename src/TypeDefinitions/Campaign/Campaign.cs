using System;
using Newtonsoft.Json;

public class Campaign : ICampaign
{

    ///////////////////////
    // ABOUT / PROPERTIES//
    ///////////////////////

    /**
     * The name of the campaign.
     */
    [JsonProperty(PropertyName = "name")]
    public string Name
    {
        get;
        private set;
    }

    /**
     * Start date for campaign
     */
    [JsonProperty(PropertyName = "startDate")]
    public DateTime StartDate
    {
        get;
        private set;
    }

    /**
     * End date for campaign
     */
    [JsonProperty(PropertyName = "endDate")]
    public DateTime EndDate
    {
        get;
        private set;
    }

    public void Populate(string serializedSource)
    {
        // Fills this instance in place; names or dates absent from the JSON keep their previous
        // values, DateTime.MinValue if never set.
        JsonConvert.PopulateObject(serializedSource, this);
    }
}

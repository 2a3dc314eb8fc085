/*
 * Builds an assets URL from the API base and a query made from the filter, and sends it at high
 * priority. The callback then parses the reply as a JSON array and fills one location from each
 * element. Any failure, whether of the request or of the parsing, ends in a single callback with
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// Requests the asset-bundle locations of the 3D models that meet a filter, one per model id; null when the request fails.
/// </summary>
public class AssetBundleResourceLocationListRequester : IAssetBundleResourceLocationListRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly ISerializer _serializer;

    private AssetBundleResourceLocationListRequester(INetwork network, API api, ISerializer serializer)
    {
        _network = network;
        _api = api;
        _serializer = serializer;
    }

    public void Request(IAssetFilter filter, Action<List<IAssetBundleResourceLocation>> onLocationsReceived)
    {
        // Bad arguments throw at once, before any request is sent. Only network or data failures
        // reach the callback as null.
        if (filter == null)
        {
            throw new ArgumentNullException(nameof(filter));
        }
        if (onLocationsReceived == null)
        {
            throw new ArgumentNullException(nameof(onLocationsReceived));
        }

        // For example, a filter that serializes to {"name":"chair"} gives
        // "<Url>/privates/assets?name=chair".
        _network.SendRequestAsync(_api.Url + "/privates/assets" + ElementFilterQuery.Build(_serializer, filter), response => OnLocationsAvailable(response, onLocationsReceived), Priority.HIGH);
    }

    private void OnLocationsAvailable(IHttpResponse response, Action<List<IAssetBundleResourceLocation>> onLocationsReceived)
    {
        if (!response.StatusDone)
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
            onLocationsReceived(null);
            return;
        }

        List<IAssetBundleResourceLocation> locations;
        try
        {
            // Each array element's JSON text is passed to Populate. An exception on any element
            // drops the whole list, so the callback never gets a partial list.
            locations = JArray.Parse(response.Text).Select(element =>
            {
                IAssetBundleResourceLocation location = new AssetBundleResourceLocation();
                location.Populate(element.ToString());
                return location;
            }).ToList();
        }
        catch (Exception e)
        {
            Logger.LogError("Asset bundle locations deserialization failed: " + e.Message + "\nSerialized content: " + response.Text);
            onLocationsReceived(null);
            return;
        }

        // The callback is called outside the try, so an exception it throws is not logged as a
        // deserialization failure.
        onLocationsReceived(locations);
    }
}

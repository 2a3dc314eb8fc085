/*
 * Lists a folder's guidelines by adding the folder id and the guideline types to the filter's own
 * query and sending it at high priority. The reply is read as a list of Guideline. The callback
 * always runs once: with the list, or with null after a request or parse error, and with null as
 * its second argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Requests the guidelines of a folder that meet a filter.
/// </summary>
public class GuidelineListRequester : IGuidelineListRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly ISerializer _serializer;

    private GuidelineListRequester(INetwork network, API api, ISerializer serializer)
    {
        _network = network;
        _api = api;
        _serializer = serializer;
    }

    public void Request(IGuidelineFilter filter, Action<List<IGuideline>, List<string>> onGuidelinesReceived)
    {
        if (filter == null)
        {
            throw new ArgumentNullException(nameof(filter));
        }
        if (onGuidelinesReceived == null)
        {
            throw new ArgumentNullException(nameof(onGuidelinesReceived));
        }

        // If FolderId is null, Build drops this pair, so the query has no folderId.
        var parameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("folderId", filter.FolderId) };
        if (filter.GuidelineTypes != null)
        {
            // Each type becomes a "format[]" pair. Null types are dropped by Build.
            parameters.AddRange(filter.GuidelineTypes.Select(format => new KeyValuePair<string, string>("format[]", format)));
        }

        var query = ElementFilterQuery.Build(_serializer, filter, parameters);
        _network.SendRequestAsync(_api.Url + "/privates/guidelines" + query, response => OnGuidelinesAvailable(response, onGuidelinesReceived), Priority.HIGH);
    }

    private void OnGuidelinesAvailable(IHttpResponse response, Action<List<IGuideline>, List<string>> onGuidelinesReceived)
    {
        // This stays null when the request fails or the reply cannot be parsed. Either way the
        // callback still runs.
        List<IGuideline> guidelines = null;
        if (response.StatusDone)
        {
            try
            {
                guidelines = _serializer.DeserializeList<IGuideline, Guideline>(response.Text);
            }
            catch (Exception e)
            {
                Logger.LogError("Guidelines deserialization failed: " + e.Message + "\nSerialized content: " + response.Text);
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }

        onGuidelinesReceived(guidelines, null);
    }
}

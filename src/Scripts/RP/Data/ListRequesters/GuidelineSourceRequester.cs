/*
 * Fetches a guideline by id, reads its SourceUrl, and then fetches that URL. The callback gets the
 * source text, or null if any step fails. OnSourceAvailable is shared with
 * GuidelineMigratedSourceRequester, which skips the first step.
 */
using System;

/// <summary>
/// Requests a guideline, then the source file it links to (a 3D scene document or a 2D document).
/// </summary>
public class GuidelineSourceRequester : IGuidelineSourceRequester
{
    private readonly INetwork _network;
    private readonly API _api;

    private GuidelineSourceRequester(INetwork network, API api)
    {
        _network = network;
        _api = api;
    }

    public void Request(string guidelineId, Action<string> onSourceAvailable)
    {
        // An empty id also throws ArgumentNullException, not only null.
        if (string.IsNullOrEmpty(guidelineId))
        {
            throw new ArgumentNullException(nameof(guidelineId));
        }
        if (onSourceAvailable == null)
        {
            throw new ArgumentNullException(nameof(onSourceAvailable));
        }

        _network.SendRequestAsync(_api.Url + "/privates/guidelines/" + guidelineId, response => OnGuidelineAvailable(response, onSourceAvailable), Priority.HIGH);
    }

    private void OnGuidelineAvailable(IHttpResponse response, Action<string> onSourceAvailable)
    {
        if (!response.StatusDone)
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
            onSourceAvailable(null);
            return;
        }

        // If Populate throws, sourceUrl stays null, so the branch below sends the single null
        // callback.
        string sourceUrl = null;
        try
        {
            var guideline = new Guideline();
            guideline.Populate(response.Text);
            sourceUrl = guideline.SourceUrl;
        }
        catch (Exception e)
        {
            Logger.LogError("Guideline deserialization failed: " + e.Message + "\nSerialized content: " + response.Text);
        }

        if (string.IsNullOrEmpty(sourceUrl))
        {
            Logger.LogError("No source file for the guideline " + response.RequestURI);
            onSourceAvailable(null);
            return;
        }

        // The source URL is used as it comes from the guideline, without the API base in front.
        _network.SendRequestAsync(sourceUrl, sourceResponse => OnSourceAvailable(sourceResponse, onSourceAvailable), Priority.HIGH);
    }

    /// <summary>
    /// The response text is passed on unchanged. It is not parsed here.
    /// </summary>
    internal static void OnSourceAvailable(IHttpResponse response, Action<string> onSourceAvailable)
    {
        if (!response.StatusDone)
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
            onSourceAvailable(null);
            return;
        }

        onSourceAvailable(response.Text);
    }
}

using System;

/// <summary>
/// Requests the source that the editor saved for a guideline (auto-save mode of guidelines migrated to this editor).
/// </summary>
public class GuidelineMigratedSourceRequester : IGuidelineSourceRequester
{
    private readonly INetwork _network;
    private readonly API _api;

    /// <summary>
    /// Unlike GuidelineSourceRequester, this needs no serializer and makes a single request.
    /// </summary>
    private GuidelineMigratedSourceRequester(INetwork network, API api)
    {
        _network = network;
        _api = api;
    }

    public void Request(string guidelineId, Action<string> onSourceAvailable)
    {
        // An empty id also throws ArgumentNullException, not ArgumentException.
        if (string.IsNullOrEmpty(guidelineId))
        {
            throw new ArgumentNullException(nameof(guidelineId));
        }
        if (onSourceAvailable == null)
        {
            throw new ArgumentNullException(nameof(onSourceAvailable));
        }

        // The saved source is fetched directly, without reading the guideline first. Handling is
        // shared with GuidelineSourceRequester, so a failed request passes null to the callback.
        _network.SendRequestAsync(_api.Url + "/privates/guidelines/" + guidelineId + "/files/source",
            response => GuidelineSourceRequester.OnSourceAvailable(response, onSourceAvailable), Priority.HIGH);
    }
}

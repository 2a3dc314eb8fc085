/*
 * Deletes the guideline action log for the session's element with a high-priority DELETE request,
 * and reports the outcome to a bool callback. The element id is fixed when the object is
 * constructed.
 */
using System;

public class ActionLogClearer : IActionLogClearer
{
    private readonly string _elementId;

    private readonly INetwork _network;
    private readonly API _api;

    private ActionLogClearer(INetwork network, API api, ISessionInfo sessionInfo)
    {
        _network = network;
        _api = api;
        _elementId = sessionInfo.ElementId;
    }

    public void ClearActionsLog(Action<bool> onActionsLogCleared)
    {
        if (onActionsLogCleared == null)
        {
            throw new ArgumentNullException(nameof(onActionsLogCleared));
        }

        var url = _api.Url + "/privates/logs/display3d/actionlogs/guideline/" + _elementId;

        // The callback receives only the response's StatusDone flag, not the response itself.
        _network.SendRequestAsync(url, r => onActionsLogCleared(r.StatusDone), Priority.HIGH, MethodType.DELETE);
    }
}

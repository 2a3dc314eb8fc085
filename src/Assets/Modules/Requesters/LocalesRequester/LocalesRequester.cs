/*
 * Fetches translation data over the network and fills the injected locales object with the
 * response text. The caller's callback then receives that object, or null on any failure.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class LocalesRequester : ILocalesRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    /// <summary>
    /// Only one callback is kept, so a second Request before the first answers replaces it, and
    /// both answers reach the newer callback.
    /// </summary>
    private Action<ILocales> _onLocalesAvailable;
    private ILocales _locales;

    private LocalesRequester(INetwork network, API api, ILocales locales)
    {
        _network = network;
        _api = api;
        _locales = locales;
    }

    public void Request(Action<ILocales> onLocalesAvailable)
    {
        _onLocalesAvailable = onLocalesAvailable ?? throw new ArgumentNullException(nameof(onLocalesAvailable));
        _network.SendRequestAsync(_api.Url + "/privates/instance/translation/legacy", OnLocalesRequestAnswered);
    }

    private void OnLocalesRequestAnswered(IHttpResponse response)
    {
        // The constructor's instance is filled in place, so success returns that same object.
        ILocales result = _locales;
        if (response.StatusDone)
        {
            try
            {
                _locales.Populate(response.Text);
            }
            catch (Exception e)
            {
                Logger.LogError("Locales deserialization failed: " + e.Message + "\nSerialized content: " + response.Text);
                // Null tells the callback this failed; it is still invoked below.
                result = null;
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
            result = null;
        }
        _onLocalesAvailable(result);
    }
}

/*
 * Keeps an authentication token fresh each time KeepAlive is called. An already expired token
 * raises OnSessionExpired, while a token with an hour or less left starts an asynchronous refresh
 * request. The response callback reads the new token from JSON, stores it in the shared token
 * object and sets it as the network's Bearer Authorization header for later requests. Failures are
 * only logged and leave the old token in place.
 */
using System;
using UnityEngine;

public class TokenRefresher : IAuthRefresher
{
    public event Action OnSessionExpired;
    /// <summary>
    /// Refresh window: with the current time at 1000, a token expiring at 4600 or earlier is
    /// refreshed, and one expiring at 4601 is left alone.
    /// </summary>
    private const int _timeThresholdInSecond = 3600; // 1 hour
    private readonly INetwork _network;
    private readonly ITimeUtils _timeUtils;
    private readonly IToken _token;
    private readonly API _api;

    private TokenRefresher(INetwork network, IToken authenticationKey, API api, ITimeUtils timeUtils)
    {
        _network = network;
        _token = authenticationKey;
        _api = api;
        _timeUtils = timeUtils;
    }

    public void KeepAlive()
    {
        // Expiry is checked first, so an expired token is never refreshed; a token expiring
        // exactly now does not count as expired.
        if (IsSessionExpired() == true)
        {
            OnSessionExpired?.Invoke();
            return;
        }

        if (NeedToRefreshToken() == false)
        {
            return;
        }

        RefreshToken();
    }

    private void RefreshToken()
    {
        var url = _api.Url + "/auth/token/refresh";
        _network.SendRequestAsync(url, OnTokenRefresherResponse);
    }

    private void OnTokenRefresherResponse(IHttpResponse response)
    {
        if (response.StatusDone == true)
        {
            var success = TryGetAuthToken(response.Text, out var token);
            if (success == true)
            {
                _token.Set(token);
                _network.SetCommonHeaders("Authorization", "Bearer " + _token.Content);
            }
            else
            {
                Logger.LogError("No token found in response:\n" + response.Text);
            }
        }
        else
        {
            Logger.LogError("Error requesting " + response.RequestURI);
        }
    }

    private bool IsSessionExpired()
    {
        var currentTime = _timeUtils.GetUnixTime();
        if (_token.ExpirationTime < currentTime)
        {
            return true;
        }

        return false;
    }

    private bool NeedToRefreshToken()
    {
        var currentTime = _timeUtils.GetUnixTime();
        if (_token.ExpirationTime > currentTime + _timeThresholdInSecond)
        {
            return false;
        }

        return true;
    }

    private bool TryGetAuthToken(string responseTxt, out string token)
    {
        token = string.Empty;
        AuthResponse response = null;
        try
        {
            response = JsonUtility.FromJson<AuthResponse>(responseTxt);
        }
        catch (Exception)
        {
            Logger.LogError("Could not parse the response");
        }

        // A parse failure leaves response null, and a missing or empty token field also fails, so
        // the out value stays empty.
        if (response == null || string.IsNullOrEmpty(response.token))
        {
            return false;
        }

        token = response.token;
        return true;
    }

    [Serializable]
    private class AuthResponse
    {
        public string token;
    }
}

/*
 * Posts a JSON log-in request and passes the token from the reply to the caller's callback, or
 * null on any failure. LogIn checks its arguments, builds the body with an optional usurpedEmail,
 * and sends it through the injected network. OnLogInResponse reads the reply when it arrives and
 * calls the callback once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Logs a user in with its email and password; hands the received token content back, or null when the log-in fails.
/// </summary>
public class Authentication : IAuthentication
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly IHttpHeadersFactory _httpHeadersFactory;

    /// <summary>
    /// Private, so instances come only from the container, which binds this class as the single
    /// IAuthentication.
    /// </summary>
    private Authentication(INetwork network, API api, IHttpHeadersFactory httpHeadersFactory)
    {
        _network = network;
        _api = api;
        _httpHeadersFactory = httpHeadersFactory;
    }

    public void LogIn(string instance, string email, string pwd, Action<string> onKeyContentReceived, string usurpedEmail)
    {
        // Argument errors throw at once instead of reaching the callback.
        if (string.IsNullOrEmpty(instance) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(pwd))
        {
            throw new ArgumentException("Instance, email and password are needed to log in");
        }
        if (onKeyContentReceived == null)
        {
            throw new ArgumentNullException(nameof(onKeyContentReceived));
        }

        var body = new JObject { ["instance"] = instance, ["email"] = email, ["password"] = pwd };
        if (!string.IsNullOrEmpty(usurpedEmail))
        {
            // Sent only when set, so an ordinary log-in carries just three fields.
            body["usurpedEmail"] = usurpedEmail;
        }
        var headers = _httpHeadersFactory.Create(new Dictionary<string, List<string>> { { "Content-Type", new List<string> { "application/json" } } });
        Logger.Log("Log in " + email + " on " + instance + "\n", Logger.DebugMask.REQUEST);
        // The endpoint is the API base URL followed by /auth/login.
        _network.SendRequestAsync(_api.Url + "/auth/login", response => OnLogInResponse(response, onKeyContentReceived), Priority.HIGH, MethodType.POST,
            Encoding.UTF8.GetBytes(body.ToString(Formatting.None)), additionalHeaders: headers);
    }

    private void OnLogInResponse(IHttpResponse response, Action<string> onKeyContentReceived)
    {
        string token = null;
        if (response.StatusDone)
        {
            try
            {
                // A reply without a token field gives null. A reply that is not JSON is logged and
                // also leaves null.
                token = JObject.Parse(response.Text)["token"]?.ToString();
            }
            catch (JsonException e)
            {
                Logger.LogError("Could not read the log-in response\n" + e.Message);
            }
        }
        if (string.IsNullOrEmpty(token))
        {
            Logger.LogError("Log in failed : " + response.RequestURI + "\n" + response.Text);
            // An empty token is turned into null, so the callback sees one failure value.
            token = null;
        }
        onKeyContentReceived(token);
    }
}

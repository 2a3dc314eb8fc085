/*
 * Holds a JWT and its expiry in unix seconds, decoded from the token's payload each time Set runs,
 * including from the constructor. A null or empty token throws before either property changes.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;

/// <summary>
/// A JWT bearer token; its expiration time (unix seconds) is read from the token's "exp" claim.
/// </summary>
public class AuthenticationKey : IAuthenticationKey
{
    public string Content { get; private set; }
    public long ExpirationTime { get; private set; }

    public AuthenticationKey(string content)
    {
        Set(content);
    }

    public void Set(string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            throw new ArgumentNullException(nameof(token));
        }

        Content = token;
        ExpirationTime = ReadExpirationTime(token);
    }

    private static long ReadExpirationTime(string token)
    {
        try
        {
            var payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            // The payload is base64url, so - and _ become + and /, then it is padded to a multiple
            // of four: 10 chars gain two '=', 12 gain none.
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            return claims["exp"].Value<long>();
        }
        catch (Exception e)
        {
            // A missing payload segment, bad base64 or JSON, or no exp claim all end here with 0.
            Logger.LogError("Could not read the expiration time of the token: " + e.Message);
            return 0;
        }
    }
}

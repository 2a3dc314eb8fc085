/*
 * Declares a received answer: a completion flag, the body as bytes, text or Unity texture, the
 * originating URI and UID, cookies and header lookup.
 */
using System.Net;
using UnityEngine;

public interface IHttpResponse
{
    bool StatusDone { get; }

    byte[] Bytes { get; }
    string Text { get; }
    Texture2D Texture { get; }

    string RequestURI { get; }
    int RequestUID { get; }
    CookieCollection Cookies { get; }

    bool TryGetHeaderValues(string headerKey, out string[] headerValues);
    string GetContentFileName();
}

/*
 * Holds an HTTP answer: status, body bytes, headers and cookies, with helpers reading the body as
 * UTF-8 text or a texture. Status 0, set by the two-argument constructor, marks a request that got
 * no answer.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Text;
using UnityEngine;

public class HttpResponse : IHttpResponse
{
    private readonly WebHeaderCollection _headers;
    private Texture2D _texture;

    public int StatusCode { get; }
    /// <summary>
    /// Only 2xx codes count as success; 0, 3xx, 4xx and 5xx do not.
    /// </summary>
    public bool StatusDone => StatusCode >= 200 && StatusCode < 300;
    public byte[] Bytes { get; }
    /// <summary>
    /// Decoded anew on each read.
    /// </summary>
    public string Text => Bytes == null ? null : Encoding.UTF8.GetString(Bytes);
    public string RequestURI { get; }
    public int RequestUID { get; }
    public CookieCollection Cookies { get; }

    /// <summary>
    /// A request that got no answer.
    /// </summary>
    public HttpResponse(string requestURI, int requestUID) : this(requestURI, requestUID, 0, null, new WebHeaderCollection(), new CookieCollection())
    {
    }

    public HttpResponse(string requestURI, int requestUID, int statusCode, byte[] bytes, WebHeaderCollection headers, CookieCollection cookies)
    {
        RequestURI = requestURI;
        RequestUID = requestUID;
        StatusCode = statusCode;
        Bytes = bytes;
        _headers = headers;
        Cookies = cookies;
    }

    public Texture2D Texture
    {
        get
        {
            // The texture is built once and cached; a failed decode is retried on the next read,
            // and a cached texture destroyed elsewhere compares equal to null and is rebuilt.
            if (_texture == null && StatusDone && Bytes != null)
            {
                // The 2x2 size is a placeholder; LoadImage resizes it to the image.
                var texture = new Texture2D(2, 2);
                if (texture.LoadImage(Bytes))
                {
                    _texture = texture;
                }
                else
                {
                    UnityEngine.Object.Destroy(texture);
                }
            }

            return _texture;
        }
    }

    public bool TryGetHeaderValues(string headerKey, out string[] headerValues)
    {
        // GetValues gives null for an absent header, which makes this return false.
        headerValues = _headers.GetValues(headerKey);
        return headerValues != null;
    }

    public string GetContentFileName()
    {
        if (!TryGetHeaderValues("Content-Disposition", out var values))
        {
            throw new InvalidOperationException("No Content-Disposition header in the response of " + RequestURI);
        }

        // Only the first Content-Disposition value is parsed.
        return new ContentDisposition(values.First()).FileName;
    }
}

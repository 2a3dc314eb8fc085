/*
 * Wraps one HttpWebRequest behind IHttpWebRequestWrapper and forwards every property and call
 * directly to it. This lets callers be handed a substitute instead. Set all request settings
 * before calling GetRequestStream or GetResponseAsync, because HttpWebRequest rejects most changes
 * once the request has started.
 */
using System;
using System.IO;
using System.Net;

public class HttpWebRequestWrapper : IHttpWebRequestWrapper
{
    private readonly HttpWebRequest _httpWebRequest;

    public HttpWebRequestWrapper(Uri uri)
    {
        if (uri == null)
        {
            throw new ArgumentNullException("uri");
        }
        
        // The cast succeeds only for http and https URIs, where WebRequest.Create returns an
        // HttpWebRequest; other registered schemes make this line throw InvalidCastException.
        _httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
    }

    public string Method
    {
        get { return _httpWebRequest.Method; }
        set { _httpWebRequest.Method = value; }
    }

    public long ContentLength
    {
        get { return _httpWebRequest.ContentLength; }
        set { _httpWebRequest.ContentLength = value; }
    }

    public IWebProxy Proxy
    {
        get { return _httpWebRequest.Proxy; }
        set { _httpWebRequest.Proxy = value; }
    }

    public NetworkCredential Credentials
    {
        set { _httpWebRequest.Credentials = value; }
    }

    public string ContentType
    {
        get { return _httpWebRequest.ContentType; }
        set { _httpWebRequest.ContentType = value; }
    }

    public string Accept
    {
        get { return _httpWebRequest.Accept; }
        set { _httpWebRequest.Accept = value; }
    }

    public WebHeaderCollection Headers
    {
        get { return _httpWebRequest.Headers; }
        set { _httpWebRequest.Headers = value; }
    }
    
    /// <summary>
    /// The request is sent as soon as this is called, not when the returned wrapper is awaited.
    /// </summary>
    public IHttpWebResponseTaskWrapper GetResponseAsync()
    {
        return new HttpWebResponseTaskWrapper(_httpWebRequest.GetResponseAsync());
    }

    public Stream GetRequestStream()
    {
        return _httpWebRequest.GetRequestStream();
    }

    /// <summary>
    /// Aborting a pending request makes its response task fail with a WebException.
    /// </summary>
    public void Abort()
    {
        _httpWebRequest.Abort();
    }

    public CookieContainer CookieContainer
    {
        get { return _httpWebRequest.CookieContainer;}
        set { _httpWebRequest.CookieContainer = value; }
    }
}

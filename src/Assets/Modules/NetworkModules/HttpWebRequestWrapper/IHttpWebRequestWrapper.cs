/*
 * Defines the HttpWebRequest members that callers use, so code can depend on this interface and be
 * given a test double instead of a live request.
 */
using System.IO;
using System.Net;

public interface IHttpWebRequestWrapper
{
    string Method { get; set; }
    long ContentLength { get; set; }
    IWebProxy Proxy { get; set; }
    NetworkCredential Credentials { set; }
    string ContentType { get; set; }
    string Accept { get; set; }
    WebHeaderCollection Headers { get; set; }
    
    
    IHttpWebResponseTaskWrapper GetResponseAsync();
    
    Stream GetRequestStream();
    
    void Abort();
    
    CookieContainer CookieContainer { set; get; }
}

/*
 * Holds a pending web response task so callers can await it through the interface.
 */
using System.Net;
using System.Threading.Tasks;

public class HttpWebResponseTaskWrapper : IHttpWebResponseTaskWrapper
{
    public HttpWebResponseTaskWrapper(Task<WebResponse> responseTask)
    {
        ResponseTask = responseTask;
    }

    public Task<WebResponse> ResponseTask { get; }
}

/*
 * Exposes a task that completes with a web response.
 */
using System.Net;
using System.Threading.Tasks;

public interface IHttpWebResponseTaskWrapper
{
    Task<WebResponse> ResponseTask { get; }
}

/*
 * Runs one HTTP exchange for a fixed URI, method, body, header set and shared cookie store. The
 * asynchronous path runs SendWithRetriesAsync on the thread pool. Each attempt goes through
 * SendOnceAsync, and only a null result (server unreachable) leads to another attempt after a
 * one-second pause, with the countdown callback told how many seconds are left. The synchronous
 * path blocks the caller on a single attempt. Every answer that is read updates the shared
 * cookies, so later attempts and other requests send them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;

public interface IHttpRequestController
{
    void CreateHttpDialogAsync(Action<IHttpResponse> onHttpResponseReceived, Action<int, string> onUpdateCountdown, Action<string> onBlockingErrorReceived, float timeoutMS);
    IHttpResponse SendRequest(Action<string> onBlockingErrorReceived);
}

/// <summary>
/// One HTTP dialog: sends the request, retries while the server cannot be reached (counting down the time left), and reads the answer.
/// </summary>
public class HttpRequestController : IHttpRequestController
{
    /// <summary>
    /// Pause between attempts, and also the cutoff: when no more than this is left of the timeout,
    /// the dialog gives up instead of retrying.
    /// </summary>
    private const int RETRY_DELAY_MS = 1000;
    /// <summary>
    /// Timeout for the blocking SendRequest, which takes no timeout of its own.
    /// </summary>
    private const float DEFAULT_TIMEOUT_MS = 30000;

    private readonly HttpWebRequestFactory _httpWebRequestFactory;
    private readonly string _uri;
    private readonly MethodType _methodType;
    private readonly byte[] _postData;
    private readonly IHttpHeaders _headers;
    private readonly ICookies _cookies;
    private readonly int _requestUID;

    public HttpRequestController(HttpWebRequestFactory httpWebRequestFactory, string uri, MethodType methodType, byte[] postData, IHttpHeaders headers, ICookies cookies, int requestUID)
    {
        _httpWebRequestFactory = httpWebRequestFactory;
        _uri = uri;
        _methodType = methodType;
        _postData = postData;
        _headers = headers;
        _cookies = cookies;
        _requestUID = requestUID;
    }

    public void CreateHttpDialogAsync(Action<IHttpResponse> onHttpResponseReceived, Action<int, string> onUpdateCountdown, Action<string> onBlockingErrorReceived, float timeoutMS)
    {
        // The callbacks are raised on a thread-pool thread, not on the caller's thread, and the
        // returned task is not observed.
        Task.Run(() => SendWithRetriesAsync(onHttpResponseReceived, onUpdateCountdown, onBlockingErrorReceived, timeoutMS));
    }

    public IHttpResponse SendRequest(Action<string> onBlockingErrorReceived)
    {
        // Runs the attempt on the thread pool and blocks until it ends, so its awaits never need
        // to resume on the caller's blocked thread.
        var response = Task.Run(() => SendOnceAsync(DEFAULT_TIMEOUT_MS)).GetAwaiter().GetResult();
        // Null here only means unreachable, and there is no retry on this path: the blocking-error
        // callback fires at once and the caller gets a response built from only the URI and UID.
        if (response == null)
        {
            onBlockingErrorReceived?.Invoke("The server cannot be reached (" + _uri + ")");
            return new HttpResponse(_uri, _requestUID);
        }

        return response;
    }

    private async Task SendWithRetriesAsync(Action<IHttpResponse> onHttpResponseReceived, Action<int, string> onUpdateCountdown, Action<string> onBlockingErrorReceived, float timeoutMS)
    {
        // The timeout covers the whole dialog, all attempts and pauses included, not each attempt.
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            var response = await SendOnceAsync(timeoutMS - stopwatch.ElapsedMilliseconds).ConfigureAwait(false);
            if (response != null)
            {
                onHttpResponseReceived(response);
                return;
            }

            var remainingMs = timeoutMS - stopwatch.ElapsedMilliseconds;
            // Example with a 30000 ms timeout: a failure at 28500 ms elapsed leaves 1500 ms and
            // retries, while one at 29200 ms leaves 800 ms and ends the dialog. The response
            // callback still follows the blocking error, so the caller gets an answer.
            if (remainingMs <= RETRY_DELAY_MS)
            {
                onBlockingErrorReceived("The server cannot be reached, please check your connection and reload the page");
                onHttpResponseReceived(new HttpResponse(_uri, _requestUID));
                return;
            }

            // Rounded up so a partial second still shows: 27700 ms left reports 28.
            onUpdateCountdown((int)Math.Ceiling(remainingMs / 1000), "Connection to the server lost, retrying");
            await Task.Delay(RETRY_DELAY_MS).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Sends the request once. Returns the answer (any status), a failed response on timeout or when the request cannot be made, or null when the server cannot be reached.
    /// </summary>
    private async Task<IHttpResponse> SendOnceAsync(float timeoutMS)
    {
        try
        {
            var webRequest = _httpWebRequestFactory.Create(_uri);
            webRequest.Method = GetMethodName(_methodType);
            // A new container per attempt, filled from a fresh snapshot of the shared cookies, so
            // retries pick up cookies that other answers set in the meantime.
            webRequest.CookieContainer = new CookieContainer();
            var cookies = _cookies.Get;
            if (cookies.Count > 0)
            {
                webRequest.CookieContainer.Add(cookies);
            }
            _headers?.Setup(webRequest);

            if (_postData != null)
            {
                webRequest.ContentLength = _postData.Length;
                using (Stream stream = webRequest.GetRequestStream())
                {
                    await stream.WriteAsync(_postData, 0, _postData.Length).ConfigureAwait(false);
                }
            }
            else if (_methodType != MethodType.GET && _methodType != MethodType.DELETE)
            {
                // Body-carrying methods without data still declare an empty body; GET and DELETE
                // declare no length.
                webRequest.ContentLength = 0;
            }

            var responseTask = webRequest.GetResponseAsync().ResponseTask;
            // Races the response against the time left. Task.Delay rejects negative values other
            // than -1, so a timeout that is already used up is clamped to 1 ms and the attempt
            // times out almost at once.
            var finished = await Task.WhenAny(responseTask, Task.Delay((int)Math.Max(timeoutMS, 1))).ConfigureAwait(false);
            if (finished != responseTask)
            {
                webRequest.Abort();
                Logger.LogError("Request timed out: " + _uri);
                // A timeout returns a response, not null, so the retry loop does not try again.
                return new HttpResponse(_uri, _requestUID);
            }

            using (var webResponse = (HttpWebResponse)await responseTask.ConfigureAwait(false))
            {
                return Read(webResponse);
            }
        }
        catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
        {
            // An HTTP error status arrives as a WebException carrying the response. It is read
            // like any other answer, status code included, and is not retried.
            using (errorResponse)
            {
                return Read(errorResponse);
            }
        }
        catch (WebException e)
        {
            // A WebException with no response means no answer at all; null tells the retry loop to
            // try again.
            Logger.LogWarning("No answer from " + _uri + ": " + e.Message, Logger.DebugMask.Network);
            return null;
        }
        catch (Exception e)
        {
            Logger.LogError("Could not send " + _uri + "\n" + e.Message);
            // Any other failure returns a URI-and-UID-only response, which the retry loop treats
            // as final.
            return new HttpResponse(_uri, _requestUID);
        }
    }

    private IHttpResponse Read(HttpWebResponse webResponse)
    {
        byte[] bytes;
        using (var stream = webResponse.GetResponseStream())
        using (var memory = new MemoryStream())
        {
            // The whole body is buffered into memory before the stream is closed.
            stream.CopyTo(memory);
            bytes = memory.ToArray();
        }

        // Cookies from every answer that is read, error statuses included, go into the shared
        // store.
        _cookies.Update(webResponse.Cookies);
        return new HttpResponse(_uri, _requestUID, (int)webResponse.StatusCode, bytes, webResponse.Headers, webResponse.Cookies);
    }

    private static string GetMethodName(MethodType methodType)
    {
        switch (methodType)
        {
            case MethodType.POST:
                return "POST";
            case MethodType.DELETE:
                return "DELETE";
            case MethodType.PUT:
                return "PUT";
            // CUSTOM is sent as PATCH; any value not listed, GET included, falls back to GET.
            case MethodType.CUSTOM:
                return "PATCH";
            default:
                return "GET";
        }
    }
}

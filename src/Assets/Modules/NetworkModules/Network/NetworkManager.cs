/*
 * Queues asynchronous requests by priority and runs at most four at a time. Each runs through its
 * own HttpRequestController with a fresh UID, the merged common and extra headers, and the shared
 * cookie store. SendRequestAsync enqueues and SendPendingRequests starts whatever fits. Each
 * completion in OnRequestDone frees a slot, raises status notifications, hands the response back
 * and starts the next request. The queue, counters, common headers and flags are shared across
 * thread-pool threads and guarded by one lock. The first blocking error from any request blocks
 * all later requests and answers the queued ones at once.
 */
using System;
using System.Collections.Generic;
using System.Threading;

public enum Priority
{
    HIGH = 0,
    NORMAL = 1,
    LOW = 2
}

/// <summary>
/// Sends the application's HTTP requests: queued by priority, a few at a time, with the common headers and cookies.
/// Responses are handed back on the synchronization context of the caller (the main thread's frame loop).
/// </summary>
public class NetworkManager : INetwork
{
    /// <summary>
    /// Requests beyond this limit wait in the queue; the blocking SendRequest does not count
    /// against it.
    /// </summary>
    private const int MAX_CONCURRENT_REQUESTS = 4;
    private const long DEFAULT_REQUEST_TIMEOUT_MS = 30000;

    private readonly HttpWebRequestFactory _httpWebRequestFactory;
    private readonly IHttpHeadersFactory _httpHeadersFactory;
    private readonly ICookies _cookies;
    /// <summary>
    /// Drives the retry countdown shared by all running requests; _countdownRunning tracks whether
    /// it has been started.
    /// </summary>
    private readonly CountdownHandler _countdownHandler = new CountdownHandler();
    /// <summary>
    /// Ordered by priority, HIGH first, and by arrival within one priority.
    /// </summary>
    private readonly List<PendingRequest> _pendingRequests = new List<PendingRequest>();
    private readonly object _lock = new object();
    private IHttpHeaders _commonHeaders;
    /// <summary>
    /// Incremented when a queued request starts and decremented in OnRequestDone.
    /// </summary>
    private int _runningRequestsCount;
    /// <summary>
    /// Counts HIGH requests that are queued or running; the blocking SendRequest is never counted.
    /// </summary>
    private int _priority1RequestsCount;
    private int _lastRequestUID;
    private bool _countdownRunning;
    /// <summary>
    /// Set by the first blocking error and never cleared in this class, so after that every request
    /// is answered without being sent.
    /// </summary>
    private bool _allRequestsBlocked;

    public event Action<int, string> UpdateCountdownCallback;
    public event Action<CommonEnums.NotificationLevel, string> NotificationCallback;
    public event Action OnAllRequestsBlocked;

    public int Priority1RequestsToSendCount
    {
        get { lock (_lock) { return _priority1RequestsCount; } }
    }

    private class PendingRequest
    {
        public string Uri;
        public Action<IHttpResponse> OnResponse;
        public Priority Priority;
        public MethodType MethodType;
        public byte[] PostData;
        public long TimeoutMs;
        public IHttpHeaders Headers;
        /// <summary>
        /// Captured when the request is made, so its callback can be posted back to that thread.
        /// </summary>
        public SynchronizationContext Context;
    }

    public NetworkManager(HttpWebRequestFactory httpWebRequestFactory, IHttpHeadersFactory httpHeadersFactory, ICookies cookies)
    {
        _httpWebRequestFactory = httpWebRequestFactory;
        _httpHeadersFactory = httpHeadersFactory;
        _cookies = cookies;
        // Common headers start empty and are filled through SetCommonHeaders.
        _commonHeaders = httpHeadersFactory.Create(new Dictionary<string, List<string>>());
    }

    public void SetCommonHeaders(string headerName, string value)
    {
        lock (_lock)
        {
            _commonHeaders.SetHeader(headerName, value);
        }
    }

    public void SendRequestAsync(string uri, Action<IHttpResponse> onHttpResponseReceived, Priority priority = Priority.NORMAL, MethodType methodType = MethodType.GET, byte[] postData = null, long overrideRequestTimeoutMs = -1, IHttpHeaders additionalHeaders = null)
    {
        if (string.IsNullOrEmpty(uri))
        {
            throw new ArgumentNullException(nameof(uri));
        }

        // A timeout of zero or less means the default of 30000 ms.
        var request = new PendingRequest
        {
            Uri = uri,
            OnResponse = onHttpResponseReceived,
            Priority = priority,
            MethodType = methodType,
            PostData = postData,
            TimeoutMs = overrideRequestTimeoutMs > 0 ? overrideRequestTimeoutMs : DEFAULT_REQUEST_TIMEOUT_MS,
            Headers = additionalHeaders,
            Context = SynchronizationContext.Current
        };

        lock (_lock)
        {
            if (!_allRequestsBlocked)
            {
                if (priority == Priority.HIGH)
                {
                    _priority1RequestsCount++;
                }
                // Inserts before the first request of a lower priority, which keeps arrival order
                // within a priority: a NORMAL added to [HIGH, NORMAL, LOW] lands at index 2,
                // before the LOW.
                var index = _pendingRequests.FindIndex(r => r.Priority > priority);
                _pendingRequests.Insert(index < 0 ? _pendingRequests.Count : index, request);
                // Cleared to mark the request as queued; a request still set after the lock was
                // refused because all requests are blocked.
                request = null;
            }
        }

        if (request != null)
        {
            Logger.LogWarning("All requests are blocked, " + uri + " is not sent", Logger.DebugMask.Network);
            // Answered with UID 0, which no sent request gets, since sent UIDs start at 1.
            Deliver(request, new HttpResponse(uri, 0));
            return;
        }

        SendPendingRequests();
    }

    public IHttpResponse SendRequest(string uri, MethodType methodType, byte[] postData = null, IHttpHeaders additionalHeaders = null)
    {
        // Skips the queue and the concurrency limit and blocks the caller until a single attempt
        // ends; an unreachable server still triggers the blocking error.
        int uid;
        lock (_lock)
        {
            if (_allRequestsBlocked)
            {
                return new HttpResponse(uri, 0);
            }
            uid = ++_lastRequestUID;
        }
        var response = CreateController(uri, methodType, postData, additionalHeaders, uid).SendRequest(OnBlockingError);
        OnResponseReceived(response);
        return response;
    }

    private void SendPendingRequests()
    {
        while (true)
        {
            PendingRequest request;
            int uid;
            lock (_lock)
            {
                // Stops when every slot is busy or nothing waits. The lock is released before the
                // controller is built, so the callbacks can take it.
                if (_runningRequestsCount >= MAX_CONCURRENT_REQUESTS || _pendingRequests.Count == 0)
                {
                    return;
                }
                request = _pendingRequests[0];
                _pendingRequests.RemoveAt(0);
                _runningRequestsCount++;
                uid = ++_lastRequestUID;
            }

            Logger.Log(request.MethodType + " " + request.Uri + " (" + request.Priority + ")", Logger.DebugMask.REQUEST);
            try
            {
                CreateController(request.Uri, request.MethodType, request.PostData, request.Headers, uid)
                    .CreateHttpDialogAsync(r => OnRequestDone(request, r), OnUpdateCountdown, OnBlockingError, request.TimeoutMs);
            }
            catch (Exception e)
            {
                Logger.LogError("Could not send " + request.Uri + "\n" + e.Message);
                // Frees the slot and answers the caller when the dialog could not even be started.
                OnRequestDone(request, new HttpResponse(request.Uri, uid));
            }
        }
    }

    private HttpRequestController CreateController(string uri, MethodType methodType, byte[] postData, IHttpHeaders additionalHeaders, int uid)
    {
        IHttpHeaders headers;
        lock (_lock)
        {
            // Merged under the lock so a concurrent SetCommonHeaders cannot change the common set
            // mid-merge; the controller keeps the merged set for all of its attempts.
            headers = _commonHeaders.Concatenate(additionalHeaders);
        }
        return new HttpRequestController(_httpWebRequestFactory, uri, methodType, postData, headers, _cookies, uid);
    }

    private void OnRequestDone(PendingRequest request, IHttpResponse response)
    {
        lock (_lock)
        {
            _runningRequestsCount--;
            if (request.Priority == Priority.HIGH)
            {
                _priority1RequestsCount--;
            }
        }

        // Runs on the thread that finished the request, a thread-pool thread for a dialog, so
        // NotificationCallback is raised there; only the response callback goes through the
        // captured context.
        OnResponseReceived(response);
        Deliver(request, response);
        // Each completion pulls the next queued request into the freed slot.
        SendPendingRequests();
    }

    private void OnResponseReceived(IHttpResponse response)
    {
        // Cast to the concrete class to reach StatusCode, which the interface does not expose.
        var statusCode = ((HttpResponse)response).StatusCode;
        if (response.StatusDone)
        {
            return;
        }

        Logger.LogWarning("Request " + response.RequestUID + " " + response.RequestURI + " answered " + statusCode + "\n" + response.Text, Logger.DebugMask.Network);
        // Only 401, 403, and 500 and above raise a notification; other statuses are only logged.
        if (statusCode == 401)
        {
            NotificationCallback?.Invoke(CommonEnums.NotificationLevel.Error, "Your session has expired, please log in again");
        }
        else if (statusCode == 403)
        {
            NotificationCallback?.Invoke(CommonEnums.NotificationLevel.Error, "You are not allowed to access this resource");
        }
        else if (statusCode >= 500)
        {
            NotificationCallback?.Invoke(CommonEnums.NotificationLevel.Error, "The server could not answer the request (error " + statusCode + ")");
        }
    }

    private void Deliver(PendingRequest request, IHttpResponse response)
    {
        if (request.OnResponse == null)
        {
            return;
        }

        if (request.Context != null)
        {
            // Posted, not sent, so the callback runs later on the capturing thread.
            request.Context.Post(_ => Invoke(request, response), null);
        }
        else
        {
            // No context was captured, so the callback runs on the current thread.
            Invoke(request, response);
        }
    }

    private static void Invoke(PendingRequest request, IHttpResponse response)
    {
        // A throwing callback is logged and swallowed so it cannot stop OnRequestDone from
        // starting the next request.
        try
        {
            request.OnResponse(response);
        }
        catch (Exception e)
        {
            Logger.LogError("Error in the response callback of " + request.Uri + "\n" + e);
        }
    }

    private void OnUpdateCountdown(int secondsCount, string message)
    {
        lock (_lock)
        {
            // The first countdown from any request starts the handler; later ones only update it
            // until OnCountdownEnd clears the flag.
            if (!_countdownRunning)
            {
                _countdownRunning = true;
                _countdownHandler.Start(secondsCount, OnCountdownEnd);
            }
            else
            {
                _countdownHandler.Update(secondsCount, message);
            }
        }
        UpdateCountdownCallback?.Invoke(secondsCount, message);
    }

    private void OnCountdownEnd(string message)
    {
        lock (_lock)
        {
            _countdownRunning = false;
        }
        Logger.LogWarning("Network countdown ended " + message, Logger.DebugMask.Network);
    }

    private void OnBlockingError(string message)
    {
        List<PendingRequest> dropped;
        lock (_lock)
        {
            // Only the first blocking error acts; later ones, which other running requests can
            // still report, are ignored.
            if (_allRequestsBlocked)
            {
                return;
            }
            _allRequestsBlocked = true;
            dropped = new List<PendingRequest>(_pendingRequests);
            _pendingRequests.Clear();
            // Dropped HIGH requests leave the count. Requests already running are not cancelled
            // and still finish through OnRequestDone.
            _priority1RequestsCount -= dropped.FindAll(r => r.Priority == Priority.HIGH).Count;
        }

        Logger.LogError("All requests are blocked: " + message);
        NotificationCallback?.Invoke(CommonEnums.NotificationLevel.Error, message);
        OnAllRequestsBlocked?.Invoke();
        foreach (var request in dropped)
        {
            // Each dropped request is answered with UID 0, so every caller still gets a response.
            Deliver(request, new HttpResponse(request.Uri, 0));
        }
    }
}

public enum MethodType
{
    GET = 0,
    POST = 1,
    DELETE = 2,
    PUT = 3,
    /// <summary>
    /// HttpRequestController sends CUSTOM as PATCH.
    /// </summary>
    CUSTOM = 4
}

public interface INetwork
{
    /// <summary>
    /// Collects the network requests.
    /// </summary>
    /// <param name="uri">Uri.</param>
    /// <param name="postData">Post data.</param>
    /// <param name="onHttpResponseReceived">On http response received.</param>
    /// <param name="priority">Priority of the request.</param>
    void SendRequestAsync(string uri, System.Action<IHttpResponse> onHttpResponseReceived, Priority priority = Priority.NORMAL, MethodType methodType = MethodType.GET, byte[] postData = null, long overrideRequestTimeoutMs = -1, IHttpHeaders additionalHeaders = null);
    /// <summary>
    /// Blocks until one attempt ends, with no queue, priority or retries.
    /// </summary>
    IHttpResponse SendRequest(string uri, MethodType methodType, byte[] postData = null, IHttpHeaders additionalHeaders = null);

    /// <summary>
    /// Completely removes specific common header or sets its new value
    /// </summary>
    /// <param name="headerName"></param>
    /// <param name="value"></param>
    void SetCommonHeaders(string headerName, string value);

    /// <summary>
    /// Number of uncompleted High Priority requests
    /// </summary>
    int Priority1RequestsToSendCount { get; }

    event System.Action<int, string> UpdateCountdownCallback;
    event System.Action<CommonEnums.NotificationLevel, string> NotificationCallback;
    /// <summary>
    /// Raised once, on the first blocking error. After it, every request gets an empty response.
    /// </summary>
    event System.Action OnAllRequestsBlocked;
}

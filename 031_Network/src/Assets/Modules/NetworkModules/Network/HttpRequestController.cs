using System;

public interface IHttpRequestController
{
    void CreateHttpDialogAsync(Action<IHttpResponse> onHttpResponseReceived, Action<int, string> onUpdateCountdown, Action<string> onBlockingErrorReceived, float timeoutMS);
    IHttpResponse SendRequest(Action<string> onBlockingErrorReceived);
}

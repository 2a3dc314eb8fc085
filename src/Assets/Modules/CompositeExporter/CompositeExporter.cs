/*
 * Uploads a composite source string to the API as a multipart POST and reports the resulting item
 * URL through a callback. Export builds the form, then the URI and headers, and sends the request
 * at high priority. FillRequestPost stores the form in a field, and GetAdditionalHeaders reads its
 * content-type header from there, so FillRequestPost must run first. The response handler maps the
 * returned element id to a URL, or passes null on failure.
 */
using System;
using System.Collections.Generic;
using MultipartForm;
using Zenject;

public class CompositeExporter : ICompositeExporter
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly ISessionInfo _sessionInfo;
    private readonly IItemSheetUrlProvider _itemSheetUrlProvider;
    private readonly ISerializer _serializer;
    /// <summary>
    /// Not readonly because every export replaces it with a new form, which the header lookup then
    /// reads.
    /// </summary>
    private IMultipartForm _multipartForm;
    private readonly MultipartFormFactory _multipartFormFactory;

    private static readonly System.Text.Encoding _encoding = System.Text.Encoding.UTF8;

    CompositeExporter(
        INetwork network,
        API api,
        ISessionInfo sessionInfo,
        IItemSheetUrlProvider itemSheetUrlProvider,
        ISerializer serializer,
        MultipartFormFactory multipartFormFactory)
    {
        _network = network;
        _api = api;
        _sessionInfo = sessionInfo;
        _itemSheetUrlProvider = itemSheetUrlProvider;
        _serializer = serializer;
        _multipartFormFactory = multipartFormFactory;
    }

    public void Export(string compositeSource, Action<string> onCompositeUrlReceived)
    {
        // An empty string is rejected with ArgumentNullException too, not only null.
        if(string.IsNullOrEmpty(compositeSource))
        {
            throw new ArgumentNullException("compositeSource");
        }
        if (onCompositeUrlReceived is null)
        {
            throw new ArgumentNullException("onCompositeUrlReceived");
        }

        var fillRequestPost = FillRequestPost(compositeSource);

        var requestURI = BuildRequestURI();

        // Must follow FillRequestPost, since it reads the form that call stores and would
        // otherwise get none on a first export.
        var additionalHeaders = GetAdditionalHeaders();

        _network.SendRequestAsync(requestURI, (response) => OnCompositeInfoReceived(response, onCompositeUrlReceived), Priority.HIGH, MethodType.POST, fillRequestPost, overrideRequestTimeoutMs: -1, additionalHeaders);
    }

    private void OnCompositeInfoReceived(IHttpResponse response, Action<string> onCompositeUrlReceived)
    {
        // Failures still invoke the callback, with null, so callers must handle a null URL.
        if (response.StatusDone)
        {
            try
            {
                var data = _serializer.Deserialize<IElement, Element>(response.Text);
                // Only the deserialized Id is used, combined with the session's client base URL.
                var compositeUrl = _itemSheetUrlProvider.GetUrl(_sessionInfo.ClientBaseUrl, data.Id);
                onCompositeUrlReceived.Invoke(compositeUrl);
            }
            catch (Exception ex)
            {
                Logger.LogError("Composite deserialization failed:\n" + response.Text + "\n" + ex);
                onCompositeUrlReceived.Invoke(null);
            }
        }
        else
        {
            Logger.LogError("An error occurred while requesting the composite! \n" + response.Text);
            onCompositeUrlReceived.Invoke(null);
        }
    }

    private byte[] FillRequestPost(string compositeSource)
    {
        var postParameters = BuildPostParameters(compositeSource);
        _multipartForm = _multipartFormFactory.Create(postParameters);
        return _multipartForm.Payload;
    }

    private Dictionary<string, object> BuildPostParameters(string compositeSource)
    {
        var postParameters = new Dictionary<string, object>();
        // The source travels as a UTF-8 file part named itemFile.xml, next to the session's
        // element id.
        postParameters.Add("itemFile", new FileParameter(_encoding.GetBytes(compositeSource), "itemFile.xml"));
        postParameters.Add("guidelineId", _sessionInfo.ElementId);
        return postParameters;
    }

    private string BuildRequestURI()
    {
        return _api.Url + "/privates/composite3D/fromGuideline";
    }

    private IHttpHeaders GetAdditionalHeaders()
    {
        return _multipartForm.ContentTypeHeader;
    }
}

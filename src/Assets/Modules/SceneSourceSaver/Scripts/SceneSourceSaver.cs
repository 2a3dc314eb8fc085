/*
 * Uploads a scene's XML source as a multipart POST and reports the outcome through a callback.
 * Save checks its arguments, stores the request type, then builds the body, the URI and the
 * header, in that order. The URI reads the stored type, and the header comes from the form object
 * created while building the body. The request type picks both the endpoint and the form fields.
 */
using System;
using System.Collections.Generic;
using MultipartForm;
using Zenject;

/// <summary>
/// Selects the endpoint path and the form fields that SceneSourceSaver uses.
/// </summary>
public enum SourceSaverRequestType
{
    GUIDELINE,
    COMPOSITE
};

public interface ISceneSourceSaver
{
    void Save(string sceneId, string sceneSource, Action<bool> onSceneSourceSaved, SourceSaverRequestType requestType, string sceneData = null);
}

public class SceneSourceSaver : ISceneSourceSaver
{
    private SceneSourceSaver(INetwork network, API api, MultipartFormFactory multipartFormFactory)
    {
        _network = network;
        _api = api;
        _multipartFormFactory = multipartFormFactory;
    }

    public void Save(string sceneId, string sceneSource, Action<bool> onSceneSourceSaved, SourceSaverRequestType requestType, string sceneData = null)
    {
        if (onSceneSourceSaved == null)
        {
            throw new ArgumentNullException("onSceneSourceSaved");
        }

        // Empty strings are rejected the same way as null, with ArgumentNullException.
        if (string.IsNullOrEmpty(sceneId))
        {
            throw new ArgumentNullException("sceneId");
        }

        if (string.IsNullOrEmpty(sceneSource))
        {
            throw new ArgumentNullException("sceneSource");
        }

        // Must be set before the helpers below, because BuildRequestURI and FillRequestPost branch
        // on it.
        _requestType = requestType;
        var post = FillRequestPost(sceneId, sceneSource, sceneData);
        var uri = BuildRequestURI(sceneId);
        // Must come after FillRequestPost, which creates the form whose content-type header is
        // read here.
        var additionalHeaders = GetAdditionalHeaders();
        _network.SendRequestAsync(
            uri,
            response => OnSceneSourceSaved(response, onSceneSourceSaved),
            Priority.HIGH,
            MethodType.POST,
            post,
            -1,
            additionalHeaders
        );
    }

    private string BuildRequestURI(string sceneId)
    {
        // For example, sceneId abc gives Url + /privates/guidelines/abc/files/source; any other
        // type goes to /items/abc/files/source.
        if (_requestType == SourceSaverRequestType.GUIDELINE)
        {
            return _api.Url + "/privates/guidelines/" + sceneId + "/files/source";
        }
        return _api.Url + "/items/" + sceneId + "/files/source";
    }

    private IHttpHeaders GetAdditionalHeaders()
    {
        return _multipartForm.ContentTypeHeader;
    }

    private byte[] FillRequestPost(string sceneId, string sceneSource, string sceneData)
    {
        Dictionary<string, object> postParameters;
        if (_requestType == SourceSaverRequestType.GUIDELINE)
        {
            // Guideline uploads need sceneData; a missing or empty value throws before any request
            // is sent.
            if (string.IsNullOrEmpty(sceneData))
            {
                throw new ArgumentNullException("sceneData");
            }

            postParameters = BuildPostParameters(sceneSource, sceneData);
        }
        else
        {
            postParameters = BuildPostParameters(sceneSource);
        }

        _multipartForm = _multipartFormFactory.Create(postParameters);
        return _multipartForm.Payload;
    }

    private Dictionary<string, object> BuildPostParameters(string sceneSource, string sceneData)
    {
        // The source text becomes a UTF-8 file part, and sceneData is sent as a plain field.
        return new Dictionary<string, object>()
        {
            {"guidelineFile", new FileParameter(_encoding.GetBytes(sceneSource), "guidelineFile.xml")},
            {"guidelineData", sceneData}
        };
    }

    private Dictionary<string, object> BuildPostParameters(string sceneSource)
    {
        return new Dictionary<string, object>()
        {
            {"itemFile", new FileParameter(_encoding.GetBytes(sceneSource), "itemFile.xml")}
        };
    }

    private void OnSceneSourceSaved(IHttpResponse response, Action<bool> onSceneSourceSaved)
    {
        // Only StatusDone is passed on; the response body is not.
        onSceneSourceSaved(response.StatusDone);
    }

    private static readonly System.Text.Encoding _encoding = System.Text.Encoding.UTF8;

    private readonly INetwork _network;
    private readonly API _api;

    private SourceSaverRequestType _requestType;
    private readonly MultipartFormFactory _multipartFormFactory;
    /// <summary>
    /// Replaced on every save; it holds the form between building the body and reading its header.
    /// </summary>
    private IMultipartForm _multipartForm;
}

/*
 * Builds a planogram-textures URI for either a guideline or a composite, serializes the texture
 * ids into a JSON array of id objects, and sends the result as UTF-8 JSON through the injected
 * network. The response's StatusDone flag is passed to the caller's callback. The two public
 * methods differ only in their path segment and share SaveTextureLinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

public class PlanogramTextureLinksSaver : IPlanogramTextureLinksSaver
{
    private readonly INetwork _network;
    private readonly API _api;

    public PlanogramTextureLinksSaver(INetwork network, API api)
    {
        _network = network;
        _api = api;
    }

    public void SaveGuidelineTextureLinks(string guidelineId, List<string> textureIds, Action<bool> onComplete)
    {
        var uri = _api.Url + "/privates/guidelines/" + guidelineId + "/planogram/textures";
        SaveTextureLinks(uri, textureIds, onComplete);
    }

    public void SaveCompositeTextureLinks(string compositeId, List<string> textureIds, Action<bool> onComplete)
    {
        var uri = _api.Url + "/privates/composite3D/" + compositeId + "/planogram/textures";
        SaveTextureLinks(uri, textureIds, onComplete);
    }

    private void SaveTextureLinks(string uri, List<string> textureIds, Action<bool> onComplete)
    {
        var jsonTextureIds = SerializeTextureIdsForTheAPI(textureIds);
        Logger.Log("Texture links:\n" + jsonTextureIds);

        var data = Encoding.UTF8.GetBytes(jsonTextureIds);
        var headers = new HttpHeaders(new Dictionary<string, List<string>>{ { "content-type", new List<string>() { "application/json" } } });
        // onComplete is called from inside the response callback, so the caller learns the outcome
        // only when the network invokes that callback.
        _network.SendRequestAsync(uri, (response) => { onComplete(response.StatusDone); }, Priority.HIGH, MethodType.CUSTOM, data, -1, headers);
    }

    private string SerializeTextureIdsForTheAPI(List<string> textureIds)
    {
        // Wraps each id in an object, so ["a","b"] becomes [{"id":"a"},{"id":"b"}] and an empty
        // list gives []. A null id loses its property and is sent as {}.
        return JsonConvert.SerializeObject(textureIds.Select(textureId => new
            {
                id = textureId
            }),
            Formatting.None,
            new JsonSerializerSettings() {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore
            });
    }
}

/*
 * Fetches a planogram texture's details over the network and turns them into an image location for
 * the caller. RequestTexture checks its arguments, builds the URL from the API base and sends the
 * request. OnTexturesRequestAnswered then deserializes the response body into file details and
 * passes the result to the callback.
 */
using System;

public class PlanogramTexturesRequester : IPlanogramTexturesRequester
{
	readonly INetwork _network;
	readonly API _api;
	readonly ISerializer _serializer;

	public PlanogramTexturesRequester (INetwork network, API api, ISerializer serializer)
	{
		_network = network;
		_api = api;
		_serializer = serializer;
	}

	public void RequestTexture (string textureId, Action<IImageLocation> callback)
	{
		if (string.IsNullOrEmpty (textureId))
		{
			throw new ArgumentNullException ("textureId");
		}
		if (callback == null)
		{
			throw new ArgumentNullException ("callback");
		}
		var requestURL = _api.Url + "/privates/planogram/textures/" + textureId;
		_network.SendRequestAsync (requestURL, (response) => OnTexturesRequestAnswered (response, callback));
	}

	void OnTexturesRequestAnswered (IHttpResponse response, Action<IImageLocation> callback)
	{
		// Stays null when the request fails or deserialization throws, so the callback is still
		// invoked on every path and callers must handle null.
		IImageLocation imageLocation = null;
		if (response.StatusDone)
		{
			try
			{
				FileDetails deserializedPlanogramsData = _serializer.Deserialize<FileDetails> (response.Text);
				imageLocation = new ImageLocation (deserializedPlanogramsData.Id, deserializedPlanogramsData.Url, deserializedPlanogramsData.Url);
			}
			catch (Exception e)
			{
				Logger.LogError ("Error deserializing planogram texture " + e.Message);
			}
		}
		else
		{
			Logger.LogError ("Error requesting : " + response.RequestURI);
		}

		callback (imageLocation);
	}
}

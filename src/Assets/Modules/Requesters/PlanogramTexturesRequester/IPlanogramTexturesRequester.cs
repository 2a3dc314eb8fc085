/*
 * Contract for turning a texture id into an image location, delivered through a callback.
 */
using System;

public interface IPlanogramTexturesRequester
{
	void RequestTexture (string textureId, Action<IImageLocation> callback);
}

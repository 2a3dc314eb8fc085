/*
 * Checks whether one side of a model shows any non-opaque texture pixel.
 */
using UnityEngine;

public interface ITransparencyDetector
{
	bool HasTransparency(GameObject model, Texture2D texture, Direction side);
}

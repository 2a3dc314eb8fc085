/*
 * Adds a size to the inherited catalog entry fields. Bounds2DInMeters passes both Vector3 values
 * as Vector2, so z and depth drop out of the rect.
 */
using Newtonsoft.Json;
using UnityEngine;

[JsonObjectAttribute(MemberSerialization.OptIn)]
public class Visual2D : CatalogItem2D
{
	[JsonProperty(PropertyName = "width")]
	public double Width { get; private set; }

	[JsonProperty(PropertyName = "height")]
	public double Height { get; private set; }

	[JsonProperty(PropertyName = "depth")]
	public double Depth { get; private set; }

	public Vector3 SizeInMeters => Editor2DUnitConverter.ConvertToMeters(new Vector3((float) Width, (float) Height, (float) Depth));

	public Rect Bounds2DInMeters => new Rect(PositionInMeters, SizeInMeters);
}

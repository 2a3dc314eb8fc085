/*
 * Reads a hook's position, box size and comment from JSON, plus the single catalog entry hooked on
 * it. Position and size are also exposed in meters through Editor2DUnitConverter.
 */
using Newtonsoft.Json;
using UnityEngine;

[JsonObjectAttribute(MemberSerialization.OptIn)]
public class Hook2D
{
	[JsonProperty(PropertyName = "x")]
	public double X { get; private set; }

	[JsonProperty(PropertyName = "y")]
	public double Y { get; private set; }

	[JsonProperty(PropertyName = "z")]
	public double Z { get; private set; }

	public Vector3 PositionInMeters => Editor2DUnitConverter.ConvertToMeters(new Vector3((float) X, (float) Y, (float) Z));

	[JsonProperty(PropertyName = "width")]
	public double Width { get; private set; }

	[JsonProperty(PropertyName = "height")]
	public double Height { get; private set; }

	[JsonProperty(PropertyName = "depth")]
	public double Depth { get; private set; }

	/// <summary>
	/// Built fresh on each read like PositionInMeters, with width, height and depth as x, y and z
	/// in that order.
	/// </summary>
	public Vector3 SizeInMeters => Editor2DUnitConverter.ConvertToMeters(new Vector3((float) Width, (float) Height, (float) Depth));

	[JsonProperty(PropertyName = "comment")]
	public string Comment { get; private set; }

	[JsonProperty(PropertyName = "hookedItem")]
	public CatalogItem2D HookedItem { get; private set; }
}

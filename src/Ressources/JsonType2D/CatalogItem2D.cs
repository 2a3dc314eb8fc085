/*
 * Deserializes one placed catalog entry of the 2D document. Opt-in serialization reads only
 * members marked with JsonProperty, and Json.NET fills their private setters. Stack and
 * GlorifiedItems hold further entries of the same type, so one entry can head a tree of entries.
 */
using Newtonsoft.Json;
using UnityEngine;

[JsonObjectAttribute(MemberSerialization.OptIn)]
public class CatalogItem2D
{
	[JsonProperty(PropertyName = "id")]
	public string Id { get; private set; }

	[JsonProperty(PropertyName = "x")]
	public double X { get; private set; }

	[JsonProperty(PropertyName = "y")]
	public double Y { get; private set; }

	[JsonProperty(PropertyName = "z")]
	public double Z { get; private set; }

	/// <summary>
	/// Recomputed on every read from the raw doubles, which are narrowed to float before
	/// conversion.
	/// </summary>
	public Vector3 PositionInMeters => Editor2DUnitConverter.ConvertToMeters(new Vector3((float) X, (float) Y, (float) Z));

	[JsonProperty(PropertyName = "markedAsNew")]
	public bool MarkedAsNew { get; private set; }

	[JsonProperty(PropertyName = "comment")]
	public string Comment { get; private set; }

	[JsonProperty(PropertyName = "stack")]
	public CatalogItem2D[] Stack { get; private set; }

	[JsonProperty(PropertyName = "imageRotation")]
	public double ImageRotation { get; private set; }

	[JsonProperty(PropertyName = "glorifier")]
	public bool IsGlorifier { get; private set; }

	[JsonProperty(PropertyName = "glorifiedItems")]
	public CatalogItem2D[] GlorifiedItems { get; private set; }
}

/*
 * Holds an item holder's raw position, box size and comment as read from JSON. Unlike the sibling
 * types it offers no meter conversion, so callers get the values exactly as the document stores
 * them.
 */
using Newtonsoft.Json;

[JsonObjectAttribute(MemberSerialization.OptIn)]
public class ItemHolder2D
{
	[JsonProperty(PropertyName = "x")]
	public double X { get; private set; }

	[JsonProperty(PropertyName = "y")]
	public double Y { get; private set; }

	[JsonProperty(PropertyName = "z")]
	public double Z { get; private set; }

	[JsonProperty(PropertyName = "width")]
	public double Width { get; private set; }

	[JsonProperty(PropertyName = "height")]
	public double Height { get; private set; }

	[JsonProperty(PropertyName = "depth")]
	public double Depth { get; private set; }

	[JsonProperty(PropertyName = "comment")]
	public string Comment { get; private set; }
}

/*
 * Reads a tray's box, its own color and texture, and four frame sides from JSON. The left and
 * right sides carry a width, while the top and bottom carry a height. Each side has its own color
 * string, texture id and optional fill mode. Values stay as the document stores them: nothing here
 * converts units or parses colors.
 */
using Newtonsoft.Json;

[JsonObjectAttribute(MemberSerialization.OptIn)]
public class MakeupTray2D
{
	[JsonProperty(PropertyName = "frameLeftWidth")]
	public double FrameLeftWidth { get; private set; }

	[JsonProperty(PropertyName = "frameLeftColor")]
	public string FrameLeftColor { get; private set; }

	[JsonProperty(PropertyName = "frameLeftTextureId")]
	public string FrameLeftTextureId { get; private set; }

	/// <summary>
	/// Nullable, so an absent key stays null instead of becoming the enum's first value; the same
	/// holds for every FillMode? member here.
	/// </summary>
	[JsonProperty(PropertyName = "frameLeftTextureFillMode")]
	public FillMode? FrameLeftTextureFillMode { get; private set; }

	[JsonProperty(PropertyName = "frameRightWidth")]
	public double FrameRightWidth { get; private set; }

	[JsonProperty(PropertyName = "frameRightColor")]
	public string FrameRightColor { get; private set; }

	[JsonProperty(PropertyName = "frameRightTextureId")]
	public string FrameRightTextureId { get; private set; }

	[JsonProperty(PropertyName = "frameRightTextureFillMode")]
	public FillMode? FrameRightTextureFillMode { get; private set; }

	[JsonProperty(PropertyName = "frameTopHeight")]
	public double FrameTopHeight { get; private set; }

	[JsonProperty(PropertyName = "frameTopColor")]
	public string FrameTopColor { get; private set; }

	[JsonProperty(PropertyName = "frameTopTextureId")]
	public string FrameTopTextureId { get; private set; }

	[JsonProperty(PropertyName = "frameTopTextureFillMode")]
	public FillMode? FrameTopTextureFillMode { get; private set; }

	[JsonProperty(PropertyName = "frameBottomHeight")]
	public double FrameBottomHeight { get; private set; }

	[JsonProperty(PropertyName = "frameBottomColor")]
	public string FrameBottomColor { get; private set; }

	[JsonProperty(PropertyName = "frameBottomTextureId")]
	public string FrameBottomTextureId { get; private set; }

	[JsonProperty(PropertyName = "frameBottomTextureFillMode")]
	public FillMode? FrameBottomTextureFillMode { get; private set; }

	/// <summary>
	/// Tray box position and size in document units; this type offers no meter conversion.
	/// </summary>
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

	/// <summary>
	/// Color of the tray body itself, kept as the raw string; each frame side has its own color
	/// string above.
	/// </summary>
	[JsonProperty(PropertyName = "color")]
	public string Color { get; private set; }

	[JsonProperty(PropertyName = "textureId")]
	public string TextureId { get; private set; }

	[JsonProperty(PropertyName = "textureFillMode")]
	public FillMode? TextureFillMode { get; private set; }
}

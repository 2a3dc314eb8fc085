using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Class representing a bay element which will be recreated in Ralvenor as a Presentation2D.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Bay2D
{
    /// <summary>
    /// Gets the background color of this bay.
    /// </summary>
    /// <value>A string containing the value of this color in a HTML format.</value>
    [JsonProperty(PropertyName = "backpanelColor")]
    public string BackPanelColorString { get; private set; }

    /// <summary>
    /// Gets the background color of this bay.
    /// </summary>
    /// <value>The color of this background.</value>
    public Color BackPanelColor
    {
        // The color is parsed again on every read and nothing is cached, so each access pays for
        // the parse.
        get
        {
            // Unity accepts "#RGB", "#RRGGBB", "#RGBA", "#RRGGBBAA" and named colors such as
            // "red". A null, empty or malformed string makes this return false instead of
            // throwing.
            if (ColorUtility.TryParseHtmlString(BackPanelColorString, out Color color))
            {
                // Each hex pair is divided by 255, and alpha is 1 when it is omitted: "#FF8000"
                // gives (1, 0.502, 0, 1).
                return color;
            }
            else
            {
                // This fallback is used when the JSON has no back panel color or an unreadable
                // one, so the panel still renders, in opaque white.
                return Color.white;
            }
        }
    }

    /// <summary>
    /// Gets the texture id of the back panel.
    /// </summary>
    /// <value>The texture id of the back panel.</value>
    [JsonProperty(PropertyName = "backpanelTextureId")]
    public string BackPanelTextureId { get; private set; }

    /// <summary>
    /// Gets the fill mode of the back panel.
    /// </summary>
    /// <value>The fill mode of the back panel.</value>
    [JsonProperty(PropertyName = "backpanelTextureFillMode")]
    public FillMode? BackPanelTextureFillMode { get; private set; }

    /// <summary>
    /// Gets the visuals of the back panel in case of a composite.
    /// </summary>
    /// <value>The visuals of the composite.</value>
    [JsonProperty(PropertyName = "visuals")]
    public System.Collections.Generic.List<Visual2D> BackPanelVisuals { get; private set; }

    /// <summary>
    /// Gets the color of the footer.
    /// </summary>
    /// <value>A string containing the hex value of this color.</value>
    [JsonProperty(PropertyName = "footerColor")]
    public string FooterColorString { get; private set; }

    /// <summary>
    /// Gets the color of the footer.
    /// </summary>
    /// <value>The color of the footer.</value>
    public Color FooterColor
    {
        // Same parsing rules as BackPanelColor. It is also evaluated on every read.
        get
        {
            // Returns false for a null, empty or malformed FooterColorString, and no exception
            // reaches the caller.
            if (ColorUtility.TryParseHtmlString(FooterColorString, out Color color))
            {
                // An alpha pair is honoured: "#00000080" gives black with alpha 128/255, about
                // 0.502.
                return color;
            }
            else
            {
                // A footer without a usable color renders opaque white, never transparent.
                return Color.white;
            }
        }
    }

    /// <summary>
    /// Gets the free definition id of the footer texture.
    /// </summary>
    /// <value>The texture id of the footer.</value>
    [JsonProperty(PropertyName = "footerTextureId")]
    public string FooterTextureId { get; private set; }

    /// <summary>
    /// Gets the fill mode of the texture of the footer.
    /// </summary>
    /// <value>The fill mode of the footer.</value>
    [JsonProperty(PropertyName = "footerTextureFillMode")]
    public FillMode? FooterTextureFillMode { get; private set; }

    /// <summary>
    /// Gets the height in centimeters of the footer.
    /// </summary>
    /// <value>The height of the footer.</value>
    [JsonProperty(PropertyName = "footerHeight")]
    public double FooterHeight { get; private set; }

    /// <summary>
    /// Gets height in meters of the footer panel.
    /// </summary>
    /// <value>The footer height in meters.</value>
    public float FooterHeightInMeters { get { return Editor2DUnitConverter.ConvertToMeters(FooterHeight); } }

    /// <summary>
    /// Gets the visuals of the footer panel in case of a composite.
    /// </summary>
    /// <value>The visuals of the composite.</value>
    [JsonProperty(PropertyName = "footerVisuals")]
    public System.Collections.Generic.List<Visual2D> FooterVisuals { get; private set; }

    /// <summary>
    /// Gets the color of the header.
    /// </summary>
    /// <value>A string containing the hex value of this color.</value>
    [JsonProperty(PropertyName = "headerColor")]
    public string HeaderColorString { get; private set; }

    /// <summary>
    /// Gets the color of the header.
    /// </summary>
    /// <value>The color of this header.</value>
    public Color HeaderColor
    {
        // Same parsing rules as BackPanelColor, re-run on every access.
        get
        {
            // Returns false for a null, empty or malformed HeaderColorString, without throwing.
            if (ColorUtility.TryParseHtmlString(HeaderColorString, out Color color))
            {
                // Short forms expand per digit: "#F00" gives the same (1, 0, 0, 1) as "#FF0000".
                return color;
            }
            else
            {
                // A header without a usable color renders opaque white.
                return Color.white;
            }
        }
    }

    /// <summary>
    /// Gets the free definition id of the header texture.
    /// </summary>
    /// <value>The texture id of the header.</value>
    [JsonProperty(PropertyName = "headerTextureId")]
    public string HeaderTextureId { get; private set; }

    /// <summary>
    /// Gets the texture mode of the header panel.
    /// </summary>
    /// <value>The fill mode of the texture.</value>
    [JsonProperty(PropertyName = "headerTextureFillMode")]
    public FillMode? HeaderTextureFillMode { get; private set; }

    /// <summary>
    /// Gets the height in centimeters of the header.
    /// </summary>
    /// <value>The header height.</value>
    [JsonProperty(PropertyName = "headerHeight")]
    public double HeaderHeight { get; private set; }

    /// <summary>
    /// Gets height in meters of the header panel.
    /// </summary>
    /// <value>The header height in meters.</value>
    public float HeaderHeightInMeters { get { return Editor2DUnitConverter.ConvertToMeters(HeaderHeight); } }

    /// <summary>
    /// Gets the visuals of the header panel in case of a composite.
    /// </summary>
    /// <value>The visuals of the composite.</value>
    [JsonProperty(PropertyName = "headerVisuals")]
    public System.Collections.Generic.List<Visual2D> HeaderVisuals { get; private set; }

    /// <summary>
    /// Gets the color of the left side.
    /// </summary>
    /// <value>A string containing the value of this color in a HTML format.</value>
    [JsonProperty(PropertyName = "leftSideColor")]
    public string LeftSideColorString { get; private set; }

    /// <summary>
    /// Gets the color of the left side.
    /// </summary>
    /// <value>The color of the left side.</value>
    public Color LeftSideColor
    {
        // Same parsing rules as BackPanelColor, re-run on every access.
        get
        {
            // Returns false for a null, empty or malformed LeftSideColorString, without throwing.
            if (ColorUtility.TryParseHtmlString(LeftSideColorString, out Color color))
            {
                // Named colors are accepted too, so "blue" yields (0, 0, 1, 1).
                return color;
            }
            else
            {
                // A left side without a usable color renders opaque white.
                return Color.white;
            }
        }
    }

    /// <summary>
    /// Gets the texture id of the left side.
    /// </summary>
    /// <value>The texture id of the left side.</value>
    [JsonProperty(PropertyName = "leftSideTextureId")]
    public string LeftSideTextureId { get; private set; }

    /// <summary>
    /// Gets the fill mode of the left side.
    /// </summary>
    /// <value>The fill mode of the left side.</value>
    [JsonProperty(PropertyName = "leftSideTextureFillMode")]
    public FillMode? LeftSideTextureFillMode { get; private set; }

    /// <summary>
    /// Gets the width of the left side panel.
    /// </summary>
    /// <value>The width of the left side panel.</value>
    [JsonProperty(PropertyName = "leftSideWidth")]
    public double LeftSideWidth { get; private set; }

    /// <summary>
    /// Gets the width in meters of the left side.
    /// </summary>
    /// <value>The width of the left side.</value>
    public float LeftSideWidthInMeters { get { return Editor2DUnitConverter.ConvertToMeters(LeftSideWidth); } }

    /// <summary>
    /// Gets the visuals of the left side panel in case of a composite.
    /// </summary>
    /// <value>The visuals of the composite.</value>
    [JsonProperty(PropertyName = "leftSideVisuals")]
    public System.Collections.Generic.List<Visual2D> LeftSideVisuals { get; private set; }

    /// <summary>
    /// Gets the color of the right side.
    /// </summary>
    /// <value>A string containing the value of this color in a HTML format.</value>
    [JsonProperty(PropertyName = "rightSideColor")]
    public string RightSideColorString { get; private set; }

    /// <summary>
    /// Gets the color of the right side.
    /// </summary>
    /// <value>The color of the right side.</value>
    public Color RightSideColor
    {
        // Same parsing rules as BackPanelColor, re-run on every access.
        get
        {
            // Returns false for a null, empty or malformed RightSideColorString, without throwing.
            if (ColorUtility.TryParseHtmlString(RightSideColorString, out Color color))
            {
                // For example, "#808080" gives a grey of about 0.502 on each channel, with alpha
                // 1.
                return color;
            }
            else
            {
                // A right side without a usable color renders opaque white, matching the other
                // panels.
                return Color.white;
            }
        }
    }

    /// <summary>
    /// Gets the texture id of the right side.
    /// </summary>
    /// <value>The texture id of the right side.</value>
    [JsonProperty(PropertyName = "rightSideTextureId")]
    public string RightSideTextureId { get; private set; }

    /// <summary>
    /// Gets the fill mode of the right side.
    /// </summary>
    /// <value>The fill mode of the right side.</value>
    [JsonProperty(PropertyName = "rightSideTextureFillMode")]
    public FillMode? RightSideTextureFillMode { get; private set; }

    /// <summary>
    /// Gets the width of the right side panel.
    /// </summary>
    /// <value>The width of the right side panel.</value>
    [JsonProperty(PropertyName = "rightSideWidth")]
    public double RightSideWidth { get; private set; }

    /// <summary>
    /// Gets the width in meters of the right side.
    /// </summary>
    /// <value>The width in meters of the right side.</value>
    public float RightSideWidthInMeters { get { return Editor2DUnitConverter.ConvertToMeters(RightSideWidth); } }

    /// <summary>
    /// Gets the visuals of the right side panel in case of a composite.
    /// </summary>
    /// <value>The visuals of the composite.</value>
    [JsonProperty(PropertyName = "rightSideVisuals")]
    public System.Collections.Generic.List<Visual2D> RightSideVisuals { get; private set; }

    /// <summary>
    /// Gets the x position of the bay.
    /// </summary>
    /// <value>The x of the bay.</value>
    [JsonProperty(PropertyName = "x")]
    public double X { get; private set; }

    /// <summary>
    /// Gets the y position of the bay.
    /// </summary>
    /// <value>The y of the bay.</value>
    [JsonProperty(PropertyName = "y")]
    public double Y { get; private set; }

    /// <summary>
    /// Gets the z position of the bay.
    /// </summary>
    /// <value>The z of the bay.</value>
    [JsonProperty(PropertyName = "z")]
    public double Z { get; private set; }

    /// <summary>
    /// Gets the wanted position in meters of this bay.
    /// </summary>
    /// <value>The wanted world position of this bay.</value>
    public Vector3 PositionInMeters { get { return Editor2DUnitConverter.ConvertToMeters(new Vector3((float)X, (float)Y, (float)Z)); } }

    /// <summary>
    /// Gets the width of the back panel.
    /// </summary>
    /// <value>The width of this bay.</value>
    [JsonProperty(PropertyName = "width")]
    public double Width { get; private set; }

    /// <summary>
    /// Gets the height of the back panel.
    /// </summary>
    /// <value>The height of this bay.</value>
    [JsonProperty(PropertyName = "height")]
    public double Height { get; private set; }

    /// <summary>
    /// Gets the depth of the bay.
    /// </summary>
    /// <value>The depth of this bay.</value>
    [JsonProperty(PropertyName = "depth")]
    public double Depth { get; private set; }

    /// <summary>
    /// Gets the size in meters of this bay.
    /// </summary>
    /// <value>The wanted size of this bay.</value>
    public Vector3 SizeInMeters { get { return Editor2DUnitConverter.ConvertToMeters(new Vector3((float)Width, (float)Height, (float)Depth)); } }

    /// <summary>
    /// Gets the comment of this bay.
    /// </summary>
    /// <value>The comment about this bay.</value>
    [JsonProperty(PropertyName = "comment")]
    public string Comment { get; private set; }

    /// <summary>
    /// Gets the available shelves in this bay.
    /// </summary>
    /// <value>A list of all shelves inside this bay.</value>
    [JsonProperty(PropertyName = "shelves")]
    public System.Collections.Generic.List<Shelf2D> Shelves { get; private set; }

    /// <summary>
    /// Gets the available vertical separators in this bay.
    /// </summary>
    /// <value>A list of all vertical separators inside this bay.</value>
    [JsonProperty(PropertyName = "verticalSeparators")]
    public System.Collections.Generic.List<VerticalSeparator2D> VerticalSeparators { get; private set; }

    /// <summary>
    /// Gets the available hooks in this bay.
    /// </summary>
    /// <value>A list of all hooks inside this bay.</value>
    [JsonProperty(PropertyName = "hooks")]
    public System.Collections.Generic.List<Hook2D> Hooks { get; private set; }
}

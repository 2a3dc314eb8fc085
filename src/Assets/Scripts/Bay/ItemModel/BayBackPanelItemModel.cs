/*
 * Holds the size, colour, texture id and texture fill mode for the item type "BayBackPanel", and
 * round-trips them through XML as string attributes. The typed properties are XmlIgnore with
 * private setters, so XmlSerializer reads and writes them only through sSize, sTextureId,
 * sTextureFillMode and sColor, which parse on set and format on get.
 */
using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

public class BayBackPanelItemModel : ItemModel
{
    [XmlIgnore]
    public Vector3 Size { get; private set; } = Vector3.one;

    [XmlIgnore]
    public FillMode TextureFillMode { get; private set; } = FillMode.Stretched;

    [XmlIgnore]
    public string TextureId { get; private set; }

    [XmlIgnore]
    public Color Color { get; private set; } = Color.white;

    public BayBackPanelItemModel()
    {
    }

    public BayBackPanelItemModel(Vector3 size, Color color, string textureId, FillMode? textureFillMode)
    {
        Size = size;
        TextureId = textureId;
        // A null fill mode falls back to Stretched, the same default as the property initializer.
        TextureFillMode = textureFillMode != null ? (FillMode)textureFillMode : FillMode.Stretched;
        Color = color;
    }

    /// <summary>
    /// Only the base ItemModel state is copied; Size, colour, texture id and fill mode keep their
    /// defaults of Vector3.one, white, null and Stretched.
    /// </summary>
    public BayBackPanelItemModel(ItemModel model) : base(model)
    {
    }

    public BayBackPanelItemModel(BayBackPanelItemModel model) : base(model)
    {
        Size = model.Size;
        TextureId = model.TextureId;
        TextureFillMode = model.TextureFillMode;
        Color = model.Color;
    }

    public override string GetExternalId()
    {
        return "-1";
    }

    public override string GetItemType()
    {
        return "BayBackPanel";
    }

    [XmlAttribute("size")]
    public string sSize
    {
        get { return VectorUtils.VectorToString(Size); }
        set { Size = VectorUtils.ParseVector3(value); }
    }

    [XmlAttribute("textureId")]
    public string sTextureId
    {
        get { return TextureId; }
        set { TextureId = value; }
    }

    [XmlAttribute("textureFillMode")]
    public string sTextureFillMode
    {
        get { return TextureFillMode.ToString(); }
        // Unparsable or null text leaves the current fill mode unchanged.
        set { if (Enum.TryParse(value, out FillMode fillMode)) TextureFillMode = fillMode; }
    }

    [XmlAttribute("color")]
    public string sColor
    {
        // Written as '#' plus eight hex digits in RGBA order, so white becomes #FFFFFFFF.
        get { return "#" + ColorUtility.ToHtmlStringRGBA(Color); }
        set
        {
            if (ColorUtility.TryParseHtmlString(value, out Color result))
                Color = result;
            else
                Color = Color.white;
        }
    }

    public override bool IsValid()
    {
        return true;
    }

    public override bool ShouldSerialize()
    {
        return true;
    }
}

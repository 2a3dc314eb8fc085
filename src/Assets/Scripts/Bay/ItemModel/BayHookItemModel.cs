/*
 * Stores one length for the item type "BayHook" and serializes it as the XML attribute "length"
 * through sLength, since Length is XmlIgnore with a private setter.
 */
using System;
using System.Xml.Serialization;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

public class BayHookItemModel : ItemModel
{
    [XmlIgnore]
    public float Length { get; private set; } = 1;

    public BayHookItemModel()
    {
    }

    public BayHookItemModel(float length)
    {
        Length = length;
    }

    public BayHookItemModel(ItemModel model) : base(model)
    {
    }

    public BayHookItemModel(BayHookItemModel model) : base(model)
    {
        Length = model.Length;
    }

    public override string GetExternalId()
    {
        return "-1";
    }

    public override string GetItemType()
    {
        return "BayHook";
    }

    [XmlAttribute("length")]
    public string sLength
    {
        // Invariant culture keeps '.' as the decimal separator, so 0.5 is written "0.5" on any
        // machine locale.
        get { return Length.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        // The TryParse result is not checked: text that fails to parse leaves f at 0, and Length
        // becomes 0.
        set { Single.TryParse(value, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture, out var f); Length = f; }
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

/*
 * Variant description covering type, shape, size, model or texture, colour, crop and rounding,
 * default flag, pivot, up direction and vertical offset; each enum member carries its serialized
 * string name.
 */
using Newtonsoft.Json;

using System.Runtime.Serialization;
using UnityEngine;

public enum VariantType
{
    /// <summary>
    /// IMAGE takes the implicit value 0; after the explicit 1 and 2, the rest continue as
    /// SPECIFIC_3DMODEL = 3, VISUAL = 4 and FLOORPLAN = 5.
    /// </summary>
    [EnumMember(Value = "extrudableImage")] IMAGE,
    [EnumMember(Value = "orientedPlane")] ORIENTED_PLANE = 1,
    [EnumMember(Value = "twoSided")] TWO_SIDED = 2,
    [EnumMember(Value = "model3d")] SPECIFIC_3DMODEL,
    [EnumMember(Value = "visual")] VISUAL,
    [EnumMember(Value = "floorplan")] FLOORPLAN,
}

public enum ShapeType
{
    [EnumMember(Value = "laid")] LAID,
    [EnumMember(Value = "hanging")] HANGING,
    [EnumMember(Value = "mannequin")] MANNEQUIN,
}

public interface IVariantInfo
{
    string Id { get; }

    string Name { get; }

    VariantType Type { get; }

    ShapeType ShapeType { get; }

    Vector3 Size { get; }

    IModel3D Model3D { get; }

    IImageLocation TextureLocation { get; set; }

    Color Color { get; set; }

    CropArea CropArea { get; }

    int EdgeRoundingLevel { get; }

    bool IsDefault { get; set; }

    ICropData CropData { get; }

    Vector3 ModelPivot { get; }

    Direction ModelUp { get; }

    float YOffset { get; }
}

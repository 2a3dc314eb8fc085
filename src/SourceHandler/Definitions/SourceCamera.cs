/*
 * Maps one camera element's XML attributes onto an ICameraBase implementation; the Vector3 pose
 * values are excluded from XML and instead round-trip through string properties that VectorUtils
 * formats and parses.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlType(TypeName = "Camera")]
public class SourceCamera: ICameraBase
{
    [XmlAttribute("uid")] public string Uid;
    [XmlAttribute("name")] public string Name;
    /// <summary>
    /// Keeps 45 when the fov attribute is absent, because XmlSerializer only assigns attributes
    /// that are present.
    /// </summary>
    [XmlAttribute("fov")] public float HFov { get; set; } = 45f;
    [XmlAttribute("nearClipPlane")] public float NearClipPlane { get; set; } = 0.1f;

    [XmlIgnore] public Vector3 Translate { get; private set; } = Vector3.zero;
    [XmlAttribute("translate")]
    public string TranslateString
    {
        get { return VectorUtils.VectorToString(Translate); }
        set { Translate = VectorUtils.ParseVector3(value); }
    }

    [XmlIgnore] public Vector3 Rotate { get; private set; } = Vector3.zero;
    [XmlAttribute("rotate")]
    public string RotateString
    {
        get { return VectorUtils.VectorToString(Rotate); }
        set { Rotate = VectorUtils.ParseVector3(value); }
    }

    public SourceCamera(string id, string name, float hFov, float nearClip, Vector3 translate, Vector3 rotate)
    {
        Uid = id;
        Name = name;
        HFov = hFov;
        NearClipPlane = nearClip;
        Translate = translate;
        Rotate = rotate;
    }

    /// <summary>
    /// XmlSerializer creates instances through this public parameterless constructor before it sets
    /// the attributes.
    /// </summary>
    public SourceCamera()
    {
        Uid = string.Empty;
        Name = string.Empty;
    }
}

/*
 * Holds a virtual camera's settings and serializes them as JSON strings. Because of OptIn, only
 * the four private string properties below are written, never the raw Vector3 and float values.
 */
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class ExportCamera : IExportCamera
{
    public Vector3 Translate { get; }
    public Vector3 Rotate { get; }
    public float HFov { get; }
    public float NearClipPlane { get; }

    [JsonProperty("translate")]
    private string TranslateString => VectorUtils.VectorToString(Translate);
    [JsonProperty("rotate")] private string RotateString => VectorUtils.VectorToString(Rotate);
    /// <summary>
    /// Invariant culture keeps the dot as the decimal separator on every locale, so 60.5 is written
    /// as "60.5" and not "60,5".
    /// </summary>
    [JsonProperty("hFov")] private string HFovString => HFov.ToString(CultureInfo.InvariantCulture);
    [JsonProperty("nearClipPlane")] private string NearClipPlaneString => NearClipPlane.ToString(CultureInfo.InvariantCulture);

    public ExportCamera(float hFov, float nearClip, Vector3 translate, Vector3 rotate)
    {
        HFov = hFov;
        NearClipPlane = nearClip;
        Translate = translate;
        Rotate = rotate;
    }
}

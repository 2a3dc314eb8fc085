// Stand-in for UnityEngine.TextureFormat, TextureWrapMode, FilterMode, RenderTextureFormat, RenderTextureReadWrite (Unity engine).
namespace UnityEngine
{
    /// <summary>
    /// Only some members of Unity's enums, with Unity's values.
    /// </summary>
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }
}

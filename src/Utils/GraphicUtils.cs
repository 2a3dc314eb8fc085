using System.Collections.Generic;
using UnityEngine;

public static class GraphicUtils
{
    /// <summary>
    /// Parses "#RRGGBB", "#RRGGBBAA" or a colour name; null when the string is not a colour.
    /// </summary>
    public static Color? ParseColorStringToColor(string colorString)
    {
        if (string.IsNullOrEmpty(colorString))
        {
            return null;
        }
        string html = colorString.Trim();
        // Bare hex of 6 or 8 characters gets a "#" so it is read as hex rather than as a colour
        // name. Only the first six characters are checked. Example: "ff0000" becomes "#ff0000".
        if (!html.StartsWith("#") && (html.Length == 6 || html.Length == 8) && int.TryParse(html.Substring(0, 6), System.Globalization.NumberStyles.HexNumber, null, out _))
        {
            html = "#" + html;
        }
        return ColorUtility.TryParseHtmlString(html, out Color color) ? color : (Color?)null;
    }

    /// <summary>
    /// Implicit conversion that scales channels from 0..1 to 0..255.
    /// </summary>
    public static Color32 ConvertTo32Bits(Color color)
    {
        return color;
    }

    /// <summary>
    /// Finds the kernel and reads its thread group sizes.
    /// </summary>
    public static void InitComputeShaderKernel(ComputeShader computeShader, string kernelName, ref int kernelHandle,
        ref Vector3Int threadGroups)
    {
        kernelHandle = computeShader.FindKernel(kernelName);
        // These sizes are the kernel's declared thread counts per group.
        computeShader.GetKernelThreadGroupSizes(kernelHandle, out uint x, out uint y, out uint z);
        threadGroups = new Vector3Int((int)x, (int)y, (int)z);
    }

    /// <summary>
    /// Number of thread groups that cover the given size.
    /// </summary>
    public static int GetComputeShaderDispatchCount(int size, int threadGroupSize)
    {
        // Ceiling division; threadGroupSize must be positive. Example: size 100 with groups of 64
        // gives 2.
        return (size + threadGroupSize - 1) / threadGroupSize;
    }

    /// <summary>
    /// Copies a texture through the GPU into a new readable texture; -1 keeps the source's width or height.
    /// </summary>
    public static Texture2D BlitToTexture2D(Texture2D source, TextureFormat format, bool mipChain, int width, int height,
        RenderTextureFormat renderTextureFormat)
    {
        // Only negative values fall back to the source size; 0 is passed through.
        width = width < 0 ? source.width : width;
        height = height < 0 ? source.height : height;
        RenderTexture renderTexture = RenderTexture.GetTemporary(width, height, 0, renderTextureFormat, RenderTextureReadWrite.Linear);
        // ReadPixels reads from the active render texture, so the previous one is saved and
        // restored.
        RenderTexture previous = RenderTexture.active;
        Graphics.Blit(source, renderTexture);
        RenderTexture.active = renderTexture;
        var copy = new Texture2D(width, height, format, mipChain) { name = source.name };
        copy.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        copy.Apply();
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(renderTexture);
        return copy;
    }

    /// <summary>
    /// The contour of the whole texture, in pixels, counter-clockwise from the bottom-left corner.
    /// </summary>
    public static List<Vector2> GenerateRectangleContour(Texture2D texture)
    {
        // Corners in pixel units, not normalised.
        return new List<Vector2>
        {
            new Vector2(0, 0),
            new Vector2(texture.width, 0),
            new Vector2(texture.width, texture.height),
            new Vector2(0, texture.height)
        };
    }
}

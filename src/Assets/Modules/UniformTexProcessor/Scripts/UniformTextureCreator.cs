using UnityEngine;

public class UniformTextureCreator
{
    /// <summary>
    /// Uncompressed format for a uniform copy of a texture of the given format.
    /// </summary>
    public TextureFormat DetectFormat(TextureFormat format)
    {
        // RGB24 stays RGB24. Every other format, compressed ones included, maps to RGBA32.
        return format == TextureFormat.RGB24 ? TextureFormat.RGB24 : TextureFormat.RGBA32;
    }

    public Texture2D CreateUniformTexture(TextureFormat format, Color32 color, bool linear, int width, int height)
    {
        // The texture has no mipmaps. linear picks linear rather than sRGB sampling.
        var texture = new Texture2D(width, height, format, false, linear);
        var pixels = new Color32[width * height];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = color;
        }
        texture.SetPixels32(pixels);
        // Apply uploads the filled pixels. Without it the GPU copy would not show the colour.
        texture.Apply();
        return texture;
    }
}

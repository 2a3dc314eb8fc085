/*
 * Swaps a one-color texture for a 2x2 texture of the same color. Null textures and textures under
 * 16 pixels in both width and height are skipped. Only then does the code check uniformity, so
 * small textures never reach the GPU.
 */
using UnityEngine;

public class UniformTextureProcessor
{
    private UniformTextureDetector _detector;
    private UniformTextureCreator _creator;

    public UniformTextureProcessor(ComputeShader computeShader)
    {
        _creator = new UniformTextureCreator();
        _detector = new UniformTextureDetector(computeShader);
    }

    /// <summary>
    /// The ref argument is assigned only when this returns true; otherwise the caller's texture is
    /// left as it was.
    /// </summary>
    public bool TryGetResizedUniform(Texture2D tex, ref Texture2D resizedUniformTexture, bool isLinear)
    {
        if (tex == null)
            return false;

        if (!TextureNeedsResizing(tex))
        {
            return false;
        }

        if (_detector.CheckUniform(tex, out var color))
        {
            TextureFormat format = _creator.DetectFormat(tex.format);
            // The detector's color is linear, so it is converted to gamma space unless a linear
            // texture is requested.
            Color32 color32 = GraphicUtils.ConvertTo32Bits(isLinear ? color : color.gamma);
            
            // We don't need to download the texture to resize it, we can use a 2x2 texture
            resizedUniformTexture = _creator.CreateUniformTexture(format, color32, isLinear, 2, 2);
            resizedUniformTexture.name = tex.name + "_Uniform";
            return true;
        }

        return false;
    }

    public bool TextureNeedsResizing(Texture2D tex, int sizeLimit = 16)
    {
        // An 8x8 texture returns false, while 8x32 returns true because its height is not below
        // 16.
        if (tex.width < sizeLimit && tex.height < sizeLimit) 
            return false;

        return true;
    }
}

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
        if (!html.StartsWith("#") && (html.Length == 6 || html.Length == 8) && int.TryParse(html.Substring(0, 6), System.Globalization.NumberStyles.HexNumber, null, out _))
        {
            html = "#" + html;
        }
        return ColorUtility.TryParseHtmlString(html, out Color color) ? color : (Color?)null;
    }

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
        computeShader.GetKernelThreadGroupSizes(kernelHandle, out uint x, out uint y, out uint z);
        threadGroups = new Vector3Int((int)x, (int)y, (int)z);
    }

    /// <summary>
    /// Number of thread groups that cover the given size.
    /// </summary>
    public static int GetComputeShaderDispatchCount(int size, int threadGroupSize)
    {
        return (size + threadGroupSize - 1) / threadGroupSize;
    }
}

/*
 * Converts a Vector3 to and from comma-separated text in the invariant culture, so the decimal
 * separator stays a dot whatever the system locale.
 */
using System.Globalization;
using UnityEngine;

public static class VectorUtils
{
    public static string VectorToString(Vector3 vector)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", vector.x, vector.y, vector.z);
    }

    /// <summary>
    /// Reads "x,y,z"; a vector of NaN when the string is not one.
    /// </summary>
    public static Vector3 ParseVector3(string value)
    {
        // Null becomes empty, and parentheses and spaces around the text are stripped, so "(1, 2,
        // 3)" also parses.
        string[] parts = (value ?? string.Empty).Trim('(', ')', ' ').Split(',');
        var vector = new Vector3(float.NaN, float.NaN, float.NaN);
        // Any part count other than three skips the loop and leaves all NaN. For example, "1,2"
        // gives (NaN,NaN,NaN).
        for (int i = 0; i < 3 && parts.Length == 3; i++)
        {
            if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float component))
            {
                // A single bad component makes the whole vector NaN, not just that axis.
                return new Vector3(float.NaN, float.NaN, float.NaN);
            }
            vector[i] = component;
        }
        return vector;
    }
}

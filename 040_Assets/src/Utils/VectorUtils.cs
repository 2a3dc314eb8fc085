using System;
using System.Globalization;
using UnityEngine;

public static class VectorUtils
{
    public static string VectorToString(Vector3 vector)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", vector.x, vector.y, vector.z);
    }

    public static Vector3 ParseVector3(string value)
    {
        string[] parts = value.Trim('(', ')', ' ').Split(',');
        if (parts.Length != 3)
        {
            throw new FormatException("Not a 3D vector: " + value);
        }
        return new Vector3(
            float.Parse(parts[0], CultureInfo.InvariantCulture),
            float.Parse(parts[1], CultureInfo.InvariantCulture),
            float.Parse(parts[2], CultureInfo.InvariantCulture));
    }
}

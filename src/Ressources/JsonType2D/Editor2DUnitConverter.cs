using UnityEngine;

/// <summary>
/// The 2D editor measures in centimetres; the scene in metres.
/// </summary>
public static class Editor2DUnitConverter
{
    private const float CENTIMETERS_PER_METER = 100f;

    /// <summary>
    /// Divides in double before narrowing to float. For example, 250 cm gives 2.5f m.
    /// </summary>
    public static float ConvertToMeters(double centimeters)
    {
        return (float)(centimeters / CENTIMETERS_PER_METER);
    }

    public static Vector3 ConvertToMeters(Vector3 centimeters)
    {
        return centimeters / CENTIMETERS_PER_METER;
    }
}

using UnityEngine;

/// <summary>
/// Axis-aligned rectangle given by its bottom-left and top-right corners.
/// </summary>
public class Rectangle
{
    public Vector2 BottomLeft { get; }
    public Vector2 TopRight { get; }
    public Vector2 TopLeft => new Vector2(BottomLeft.x, TopRight.y);
    public Vector2 BottomRight => new Vector2(TopRight.x, BottomLeft.y);
    /// <summary>
    /// Corners are not reordered, so Size is negative on an axis where they are swapped.
    /// </summary>
    public Vector2 Size => TopRight - BottomLeft;

    public Rectangle(Vector2 bottomLeft, Vector2 topRight)
    {
        BottomLeft = bottomLeft;
        TopRight = topRight;
    }
}

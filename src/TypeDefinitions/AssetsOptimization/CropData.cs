/*
 * Checks that a crop, given by centre and size, fits inside a variant, and stores it as
 * bottom-left and top-right corners. When topLeftOrigin is set, a centre measured from the top
 * edge is converted to one measured from the bottom edge.
 */
using System;
using UnityEngine;

public class CropData : ICropData
{
    public Rectangle Corners { get; }

    public CropData(Vector3 variantSize, Vector2 cropCenter, Vector2 cropSize, bool topLeftOrigin)
    {
        if (cropSize.x <= 0 || cropSize.y <= 0)
        {
            throw new ArgumentException("Invalid crop size " + cropSize);
        }
        // Flips y for a top-left origin. For example, variant height 2 and centre y 0.5 give 1.5.
        Vector2 center = topLeftOrigin ? new Vector2(cropCenter.x, variantSize.y - cropCenter.y) : cropCenter;
        Vector2 bottomLeft = center - cropSize / 2f;
        Vector2 topRight = center + cropSize / 2f;
        // A small slack so that rounding doesn't reject a crop that exactly touches an edge. For
        // example, a 2×2 variant with centre (1,1) and size (2,2) passes with corners (0,0) and
        // (2,2), while size 2.1 throws.
        const float tolerance = 0.0001f;
        if (bottomLeft.x < -tolerance || bottomLeft.y < -tolerance
            || topRight.x > variantSize.x + tolerance || topRight.y > variantSize.y + tolerance)
        {
            throw new ArgumentException("Crop area " + cropCenter + " " + cropSize + " is outside the variant of size " + variantSize);
        }
        Corners = new Rectangle(bottomLeft, topRight);
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Crops contours based on a rectangle.
/// </summary>
public interface IContourCropper {
    /// <summary>
    /// Crops a contour based on the rectangle's borders.
    /// </summary>
    /// <param name="contourPoints">Points of a contour, have to be sorted into a contour specified by their coordinates, order is counter-clockwise.</param>
    /// <param name="cropRectangle">Rectangle defining the crop area.</param>
    /// <returns>Returns a new contour points list, which was cut by the rectangle.</returns>
    /// <exception cref="System.Exception">Thrown when an error occurs during cropping.</exception>
    List<Vector2> Crop(List<Vector2> contourPoints, Rectangle cropRectangle);
}

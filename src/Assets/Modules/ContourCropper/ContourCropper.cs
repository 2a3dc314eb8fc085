/*
 * Clips a closed contour to a rectangle with the Clipper polygon library. Points become Clipper
 * integer points, the contour is intersected with the rectangle's four corners under even-odd
 * fill, and the first resulting polygon is converted back to Vector2 with its winding matched to
 * the input. Failures inside the clipping step, including an empty result, are rethrown wrapped in
 * a general Exception.
 */
using ClipperLib;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ContourCropper : IContourCropper {
    public List<Vector2> Crop(List<Vector2> contourPoints, Rectangle cropRectangle) {
        
        if (contourPoints is null) {
            throw new ArgumentNullException(nameof(contourPoints));
        }
        if (contourPoints.Count == 0) {
            throw new ArgumentException("contourPoints list is empty");
        }
        if(cropRectangle.Size.x <= 0 || cropRectangle.Size.y <= 0) {
            throw new ArgumentException("cropRectangle has invalid size: " + cropRectangle.Size);
        }

        // IntPoint casts coordinates to integers, so fractions are truncated toward zero: (2.7,
        // -1.3) becomes (2, -1).
        List<IntPoint> contourIntPoints = contourPoints.ConvertAll(elem => new IntPoint(elem.x, elem.y));
        List<IntPoint> cropPoints = new List<IntPoint>() {
            new IntPoint(cropRectangle.BottomLeft.x, cropRectangle.BottomLeft.y),
            new IntPoint(cropRectangle.TopLeft.x, cropRectangle.TopLeft.y),
            new IntPoint(cropRectangle.TopRight.x, cropRectangle.TopRight.y),
            new IntPoint(cropRectangle.BottomRight.x, cropRectangle.BottomRight.y)
        };

        try {
            Clipper clpr = new Clipper();
            clpr.AddPath(contourIntPoints, PolyType.ptSubject, true);
            clpr.AddPath(cropPoints, PolyType.ptClip, true);

            List<List<IntPoint>> solution = new List<List<IntPoint>>();
            bool succeeded = clpr.Execute(ClipType.ctIntersection, solution, PolyFillType.pftEvenOdd);

            if (succeeded) {
                // Only the first polygon is returned, so further pieces of a split intersection
                // are dropped.
                if(solution.Count == 0 || solution[0]?.Count == 0) {
                    throw new Exception("Cropped contour has no points.");
                }
                List<Vector2> croppedPoints = solution[0].ConvertAll(elem => new Vector2(elem.X, elem.Y));

                // Reversing when the orientations differ keeps the input's winding direction.
                if (Clipper.Orientation(contourIntPoints) != Clipper.Orientation(solution[0])) {
                    croppedPoints.Reverse();
                }
                return croppedPoints;
            }
            else {
                throw new Exception("Could not crop contour.");
            }
        } catch(Exception ex) {
            throw new Exception("Exception while cropping contour: " + ex);
        }
    }
}

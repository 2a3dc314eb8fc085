/*
 * Declares the contract for turning a 2D contour into a Unity Mesh extruded to a given depth.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IImageToMeshExtruder
{
    /// <summary>
    /// Returns a new Mesh built from the contour, its depth, scaling, pivot, up direction and
    /// vertex color.
    /// </summary>
    Mesh Extrude(List<Vector2> contourPoints, float depthInM, int edgeRoundingLevel, Vector2 pixelToMeter, Vector2 pixelToUv, float uvInset, Vector3 pivot, Direction upDirection, string meshName, float localUpOffsetFromPivot, Color vertexColor);
}

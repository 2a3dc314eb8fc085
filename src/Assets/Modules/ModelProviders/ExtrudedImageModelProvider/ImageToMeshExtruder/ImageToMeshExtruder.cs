using ClipperLib;
using LibTessDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LORREDORGraphicUtils;

/// <summary>
/// Turns a 2D pixel contour into a closed, double-sided mesh. The front comes from tessellated
/// offset contours and the back is a mirrored copy. Sides are either explicit quads (square) or
/// offset slices at increasing depth (rounded). Vertex alpha marks vertices by depth.
/// </summary>
public class ImageToMeshExtruder : IImageToMeshExtruder
{
    #region Private Const Fields

    // This threshold determines when we are enlarging an extruded cutout, is it allowed to consider our vertices
    // as transparent (and given a higher weight while calculating SubMesh[2] ) depending on their depth (how deep
    // they are when those are enlarged outside original cutout drawn on texture). Only if they are larger
    // than a specified threshold (distance*halfSpan), they are considered transparent.
    // Threshold is chosen to be a half distance from the cutout drawing plane, to the edge of the extruded shape.
    // Anything closer to the cutout drawing plane should be left intact.
    private const float THRESHOLD_TO_ALLOW_TRANSPARENCY = 0.5f;

    #endregion
    #region Public Interface functions

    /// <summary>
    /// Extrudes the given model contours to actual mesh
    /// </summary>
    /// <param name="contourPoints">Cutout shape to extrude in pixels</param>
    /// <param name="depthInM">Depth of the extruded mesh in meters</param>
    /// <param name="edgeRoundingLevel">How extruded mesh edges should round. Controls number of slices on the mesh
    ///                                 side along the Z axis. Use edgeRoundingLevel=0 for 90 degrees angle.</param>
    /// <param name="pixelToMeter">Width, Height conversion constants from pixels to meters</param>
    /// <param name="pixelToUv">Width, Height conversion constants from pixels to UV coordinates</param>
    /// <param name="uvInset">Shifts UV coordinates to inside the cutout contour by this amount of pixels</param>
    /// <param name="pivot">Origin of the model transform gizmo, also called Pivot</param>
    /// <param name="upDirection">Upward direction for the generated model</param>
    /// <param name="meshName">Name of the Mesh</param>
    /// <param name="localUpOffsetFromPivot">Offset from the pivot in the direction of mesh's Up vector in meters</param>
    /// <returns>Extruded Mesh</returns>
    public Mesh Extrude(List<Vector2> contourPoints,
        float depthInM,
        int edgeRoundingLevel,
        Vector2 pixelToMeter,
        Vector2 pixelToUv,
        float uvInset,
        Vector3 pivot,
        Direction upDirection,
        string meshName,
        float localUpOffsetFromPivot,
        Color vertexColor)
    {
        // ERROR CHECKING

        // Empty contour
        if (contourPoints == null || contourPoints.Count == 0)
        {
            throw new ArgumentException("No valid contour specified for mesh " + meshName);
        }

        // Negative or zero depth
        if (depthInM <= 0)
        {
            throw new ArgumentException("Invalid depth specified " + depthInM + " for mesh " + meshName);
        }

        // Negative or zero scaling factor
        if (pixelToMeter.x <= 0 || pixelToMeter.y <= 0)
        {
            throw new ArgumentException("Invalid pixel to meter conversion constant " + pixelToMeter + " for mesh " + meshName);
        }

        // Invalid Pivot
        if (pivot.x < 0 || pivot.x > 1 || pivot.y < 0 || pivot.y > 1 || pivot.z < 0 || pivot.z > 1)
        {
            throw new ArgumentException("Invalid pivot specified : " + pivot + " for mesh " + meshName);
        }

        // Empty rectangle bounds
        Rectangle contourRectangle = GetContourRectangle(contourPoints);
        if (contourRectangle.Size.x == 0 || contourRectangle.Size.y == 0)
        {
            throw new ArgumentException("Invalid contour bounds " + contourRectangle.Size + " for mesh " + meshName);
        }

        // GENERATE MESH VERTICES/FACES

        // Calculate depth in pixels
        float depth = depthInM / (pixelToMeter.y * 0.5f + pixelToMeter.x * 0.5f);

        // Generate offsets for the Contour (simple and rounded) by the Depth value using clipper API
        List<List<ContourVertex>> contours = GenerateOffsets(contourPoints, edgeRoundingLevel, depth * 0.5f, uvInset);

        // Only one path survived offsetting, so there are no slices to round between. The square
        // path with side quads is used instead.
        if (contours.Count == 1 && edgeRoundingLevel != 0)
        {
            // if rouded edges was commanded, but there is only one shape
            Logger.LogWarning(meshName + ": Could not offset contour for rounded edge, fallback to square extrusion", Logger.DebugMask.ModelProvider);
            edgeRoundingLevel = 0;
        }

        // Generate triangles, vertices and UV maps for the meshes
        Tess triangulator;
        // The inner catch applies only to rounded meshes and retries once as square. Any remaining
        // failure, including one from the retry, is wrapped with the mesh name.
        try
        {
            try
            {
                triangulator = Triangulate(contours);
            }
            catch (Exception e) when (edgeRoundingLevel > 0)
            {
                Logger.LogError(meshName + ": Triangulation exception on rounded mesh. Fallback to square extrusion \n" + e, Logger.DebugMask.ModelProvider);
                edgeRoundingLevel = 0;
                contours = GenerateOffsets(contourPoints, edgeRoundingLevel, depth * 0.5f, uvInset);
                triangulator = Triangulate(contours);
            }
        }
        catch (Exception e)
        {
            throw new Exception("Triangulation exception, cannot extrude mesh " + meshName + "\n", e);
        }

        List<Vector3> meshVertices = triangulator.Vertices.ToList().ConvertAll(v => new Vector3(v.Position.X, v.Position.Y, v.Position.Z));
        List<int> meshTriangles = triangulator.Elements.ToList();

        MirrorBackHalf(ref meshVertices, ref meshTriangles);
        // This is the index of the last tessellated or mirrored vertex. Every vertex after it was
        // appended by AddSidesForSquareExtrusion.
        int frontVertexCount = meshVertices.Count - 1;

        // Rounded meshes get no side quads. Their sides come from the offset slices.
        if (edgeRoundingLevel == 0) // if edge rounding is set to 0, then we just need to create 4 triangles that
        {                           // connect bottom and top of our mesh pretty easily
            AddSidesForSquareExtrusion(ref meshVertices, ref meshTriangles, contours);
        }

        Color[] vertexColors = new Color[meshVertices.Count];

        float halfDepth = depth * 0.5f;
        // Rounded front vertices lie in [-halfDepth, 0] and mirrored ones in [0, halfDepth]. Those
        // with |z| above half of halfDepth get alpha 0, the rest alpha 1. With depth 20 px, z = -6
        // gives 0.6 > 0.5, so alpha 0.
        for (int i = 0; i < meshVertices.Count; i++)
        {
            float transparency = 0f;
            // In the square case, front and back face vertices get alpha 0 and the duplicated side
            // vertices get alpha 1.
            if (edgeRoundingLevel == 0) // if edge rounding is set to 0, we know opaque vertices by indexes
            {
                transparency = i > frontVertexCount ? 1 : 0;
            }
            else
            {
                // Assign the strongest weight to vertices that are farthest away from the Mesh front surface
                // because other vertices rely on it
                transparency = AllowVertexTransparencyByDepth(meshVertices[i].z, halfDepth) ? 0.0f : 1.0f;
            }
            // Only alpha carries this flag. RGB is the caller's vertexColor on every vertex.
            vertexColors[i] = new Color(vertexColor.r, vertexColor.g, vertexColor.b, transparency);
        }

        // UVs are taken from pixel coordinates, so this must stay ahead of
        // SetScalePivotAndDirection, which rewrites meshVertices in place. For example, x = 250
        // with pixelToUv.x = 1/1000 gives u = 0.25.
        List<Vector2> meshUVs =
            meshVertices.ConvertAll(v => new Vector2(v.x * pixelToUv.x, v.y * pixelToUv.y));

        // SET MESH SCALE, PIVOT SHIFT AND DIRECTION

        // Convert bounds to meters
        Vector3 sizeInM = new Vector3(pixelToMeter.x * contourRectangle.Size.x,
            pixelToMeter.y * contourRectangle.Size.y,
            depthInM);

        // Get Contour bounds to shift the mesh according to pivot setting
        Rectangle backContourBounds = GetXYBounds(contours);

        // Z spans the full mirrored depth, from -halfDepth to halfDepth.
        Bounds meshBoundsInPixels = new Bounds();
        meshBoundsInPixels.SetMinMax(
            new Vector3(backContourBounds.BottomLeft.x,
                        backContourBounds.BottomLeft.y,
                        -halfDepth),
            new Vector3(backContourBounds.TopRight.x,
                        backContourBounds.TopRight.y,
                        halfDepth));

        SetScalePivotAndDirection(ref meshVertices, meshBoundsInPixels, sizeInM, pivot, localUpOffsetFromPivot, upDirection);

        // GENERATE MESH

        return CreateMesh(meshName, meshVertices, meshTriangles, meshUVs, vertexColors);
    }

    #endregion
    #region Private Helper functions

    /// <summary>
    /// Enlarging a mesh causes it to stretch outward. Those added vertices and ones close to the
    /// edge of the mesh should be marked as transparent for Arcore. Otherwise, Arcore has no way of
    /// knowing that it's inside only our cutout and not all enlarged mesh part
    /// </summary>
    /// <param name="vertexDepth">Depth of the enlarged mesh</param>
    /// <param name="halfDepth">Half of the extruded mesh depth</param>
    /// <returns></returns>
    private bool AllowVertexTransparencyByDepth(float vertexDepth, float halfDepth)
    {
        // With halfDepth 10, z = -6 gives 0.6, so true. z = -4 gives 0.4, so false.
        return Mathf.Abs(vertexDepth / halfDepth) > THRESHOLD_TO_ALLOW_TRANSPARENCY;
    }

    /// <summary>
    /// Generate array of arrays of ContourVertex for each required slice on the 
    /// edge of the mesh. Single slice can be split into multiple sections with separate normals
    /// </summary>
    /// <param name="contourPoints">Points of the original contour shape</param>
    /// <param name="uvInset">distance in pixels to inset the UV, making white fringes smaller</param>
    /// <returns>List of contours, to mesh by triangulation</returns>
    private List<List<ContourVertex>> GenerateOffsets(List<Vector2> contourPoints, int edgeRoundingLevel, float depthSpan, float uvInset)
    {
        // Offset is much more stable in Int array format.
        // Multiplying points by 1000 allows it to work better with float to int conversion
        List<IntPoint> contour = new List<IntPoint>();
        // Clipper works on integers, so coordinates, inset and depth are all scaled by 1000,
        // keeping three decimal places. They are divided back when the ContourVertex list is
        // built.
        contour.AddRange(contourPoints.ConvertAll(p => new IntPoint(p.x * 1000, p.y * 1000)));
        uvInset *= 1000;
        depthSpan *= 1000;


        if (!Clipper.Orientation(contour)) // Clipper API requires counter-clockwise orientation to require
        {                                  // a shape as a basis for offsets
            contour.Reverse();
        }

        ClipperOffset clipper = new ClipperOffset();
        // Miter joins keep the offset outline's corners sharp, up to Clipper's miter limit.
        clipper.AddPath(contour, JoinType.jtMiter, EndType.etClosedPolygon);

        // Split Offset shape in several slices depending on roundness that we want
        // Each slice is another outline of the shape caused by offsetting with a certain depth
        float radiusX = depthSpan;
        float radiusY = radiusX;
        // In square extrusion, radiusY 0 makes every slice offset only by uvInset.
        if (edgeRoundingLevel == 0)
        {
            radiusY = 0;
        }

        // There is one slice per rounding level plus one more, so level 0 gives exactly one.
        int sectionCount = edgeRoundingLevel + 1;

        float sectionStepZ = radiusX;
        if (edgeRoundingLevel > 0)
        {
            sectionStepZ = radiusX / edgeRoundingLevel;
        }

        List<List<List<IntPoint>>> keyOffsets = new List<List<List<IntPoint>>>();


        for (int sectionIndex = 0; sectionIndex < sectionCount; sectionIndex++)
        {
            // Get arch section points of Ellipse with radius adjusted by iteration
            // Radius of the shape is different by Z approach
            float z = radiusX - sectionIndex * sectionStepZ;

            float shapeRadiusY = 0;
            if (radiusX > z)
            {
                shapeRadiusY = Mathf.Sqrt(radiusX * radiusX - z * z);
            }
            float iterationOffsetXY = radiusY * shapeRadiusY / radiusX;


            int offset = Mathf.RoundToInt(radiusY - iterationOffsetXY + uvInset);

            List<List<IntPoint>> result = new List<List<IntPoint>>();
            try
            {
                // A negative delta shrinks the outline inward.
                clipper.Execute(ref result, -offset);

                if (result.Count == 0)
                {
                    // EndType.etClosedPolygon should not normally fail, but if it does, we cannot process it properly
                    throw new Exception("ClipperOffset returned an empty solution");
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("Skipping slice " + sectionIndex + " with offset " + offset + "\n" + e, Logger.DebugMask.ModelProvider);
                // A skipped slice shifts later slices down the list. Depth steps are recomputed
                // below from the slices that survived.
                continue; // retiring is better than just crashing out with no outline or mesh built
            }
            keyOffsets.Add(result);
        }

        List<List<ContourVertex>> contours = new List<List<ContourVertex>>(keyOffsets.Count);

        if (edgeRoundingLevel > 0 && keyOffsets.Count > 1)
        {
            // Calculate size of a step
            sectionStepZ = depthSpan / (keyOffsets.Count - 1);
        }

        for (int i = 0; i < keyOffsets.Count; i++)
        {
            List<List<IntPoint>> slice = keyOffsets[i];

            // split by disjoint contours might cause local valleys which cannot be offset further
            float zPos = -(depthSpan - i * sectionStepZ);
            if (zPos > 0)
            {
                zPos = 0;
            }

            // A slice can hold several disjoint paths. Each becomes its own contour at the same
            // depth.
            foreach (List<IntPoint> pointList in slice)
            {
        
                // convert the path into contours format. Each contour point is positioned in 3D space
                // in the center of the tile offset (XY), lower than the top level by nSize (Z)
                contours.Add(
                    pointList.ConvertAll(p => new ContourVertex(new Vec3(p.X / 1000f, p.Y / 1000f, zPos / 1000f), null)));
            }
        }

        // if the contour could not be offset (due to nasty geomentry), fall back to the original contour
        if (contours.Count == 0)
        {
            Logger.LogWarning("Could not offset contour at all, using original", Logger.DebugMask.ModelProvider);
            // The fallback uses the oriented original contour without uvInset, placed on the front
            // plane at -depthSpan.
            contours.Add(contour.ConvertAll(p => new ContourVertex(new Vec3(p.X / 1000f, p.Y / 1000f, -radiusX / 1000f), null)));
        }

        return contours;
    }

    /// <summary>
    /// Generates triangles from given array of polygon contours. Triangles
    /// are created for the front surface of the mesh in XY coordinates
    /// </summary>
    /// <param name="paths">List of lists (Sections) of ContourVertex which are polygons passed to Tess</param>
    /// <returns>List of Vector3 vertices and triangles built over those vertices</returns>
    private Tess Triangulate(List<List<ContourVertex>> paths)
    {
        // Convert 3D geometry points into polygons for mesh triangulation
        Tess triangulator = new Tess();

        foreach (List<ContourVertex> sectionPath in paths)
        {
            // Contours are declared counter-clockwise to match the orientation set in
            // GenerateOffsets.
            triangulator.AddContour(sectionPath, ContourOrientation.CounterClockwise);
        }

        triangulator.NoEmptyPolygons = true;
        // WindingRule.Positive fills counter-clockwise enclosed regions, and polygon size 3 yields
        // plain triangles. The (0,0,-1) normal projects onto XY, so the slices' differing z does
        // not affect the tessellation.
        triangulator.Tessellate(WindingRule.Positive, ElementType.Polygons, 3, null, new Vec3(0, 0, -1));
        
        // Empty output throws so that Extrude can fall back to square extrusion or report the
        // failure.
        if (triangulator.VertexCount == 0 || triangulator.ElementCount == 0)
        {
            // This core function should never fail unnoticed
            throw new Exception("Could not triangulate extruded mesh");
        }

        return triangulator;
    }

    /// <summary>
    /// Setting mesh scale, pivot and angle to their respective values
    /// </summary>
    /// <param name="meshVertices">Mesh triangulation vertices</param>
    /// <param name="currentBoundsInPixels">Current bounds of the mesh in pixels</param>
    /// <param name="sizeInM">Expected size of the mesh at the end in meters</param>
    /// <param name="pivot">Unified pivot specifier</param>
    /// <param name="yOffsetInM">Specified mesh offset in meters (for rotated meshes, yOffset becomes zOffset)</param>
    /// <param name="upDirection">Enum Direction for the Mesh's Up vector</param>
    private void SetScalePivotAndDirection(ref List<Vector3> meshVertices, Bounds currentBoundsInPixels,
        Vector3 sizeInM, Vector3 pivot, float yOffsetInM, Direction upDirection)
    {
        switch (upDirection)
        {
            case Direction.Up:
            case Direction.ZUp:

                // If mesh is Horizontal (Up=Y) then depth is mapped to Z and image Y-coordinates to Y
                // It seems so because we move and mirror given shapes only in two dimensions
                // If mesh is Vertical (Up=Z [weird coordinates] or Up=Z [standard coordinates])
                // then depth is mapped to Y and image Y-coordinates are mapped to Z
                // This is a lot more easy to see when mesh is Vertical and has Up=z,  because one coordinate needs
                // to be mapped to a negative value (whichever one it was starting on)

                Vector3 scale = sizeInM.Divide(currentBoundsInPixels.size); // A normalized size value for

                if (upDirection == Direction.ZUp)
                {
                    // After the ZUp rotation the depth lies along Y, so the size used for the
                    // pivot shift swaps Y and Z.
                    sizeInM = new Vector3(sizeInM.x, sizeInM.z, sizeInM.y);
                }

                Vector3 pivotShift = Vector3.Scale(pivot, sizeInM);
                Quaternion rotation = Quaternion.Euler(90, 0, 0);

                for (int i = 0; i < meshVertices.Count; i++)
                {
                    Vector3 vert = meshVertices[i];
                    // Moves the bounds minimum to the origin, so scaled vertices span 0 to
                    // sizeInM.
                    vert -= currentBoundsInPixels.min;
                    vert.Scale(scale);

                    if (upDirection == Direction.ZUp)
                    {
                        // Euler(90,0,0) sends (x, y, z) to (x, -z, y): image Y becomes Z and depth
                        // becomes -Y. Adding the depth brings Y back into 0..depth.
                        vert = rotation * vert;
                        vert.y += sizeInM.y;
                    }

                    // The pivot is a 0..1 fraction of the final size. Pivot (0.5, 0, 0.5) on a 2 ×
                    // 1 × 0.1 m mesh shifts by (1, 0, 0.05).
                    vert -= pivotShift;
                    // The extra offset is always along the final Y axis and applied after the
                    // pivot shift.
                    vert.y -= yOffsetInM;
                    meshVertices[i] = vert;
                }

                break; // SetScalePivotAndDirection

            default:
                throw new System.Exception("Unsupported direction : " + upDirection +
                                           ", can't scale and rotate the mesh.");
        }
    }

    /// <summary>
    /// Gets XY Bounds from the offset contour representing back Z boundary of the contour
    /// </summary>
    /// <param name="contours">Contours representing outline of the back Z boundary</param>
    /// <returns>Bounds that cover back boundary of any selected offset shape</returns>
    private Rectangle GetXYBounds(List<List<ContourVertex>> contours)
    {
        // Empty input would leave min at MaxValue, but GenerateOffsets always returns at least one
        // contour.
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);

        foreach (List<ContourVertex> sectionContour in contours)
        {
            foreach (ContourVertex contourPoint in sectionContour)
            {
                if (min.x > contourPoint.Position.X)
                {
                    min.x = contourPoint.Position.X;
                }
                if (min.y > contourPoint.Position.Y)
                {
                    min.y = contourPoint.Position.Y;
                }
                if (max.x < contourPoint.Position.X)
                {
                    max.x = contourPoint.Position.X;
                }
                if (max.y < contourPoint.Position.Y)
                {
                    max.y = contourPoint.Position.Y;
                }
            }
        }

        return new Rectangle(min, max);
    }

    /// <summary>
    /// Gets XY Bounds of the contour
    /// </summary>
    /// <param name="contour">Points representing offset contour</param>
    /// <returns>Bounds that cover back boundary of any selected offset shape</returns>
    private Rectangle GetContourRectangle(List<Vector2> contour)
    {
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);

        foreach (Vector2 contourPoint in contour)
        {
            if (min.x > contourPoint.x)
            {
                min.x = contourPoint.x;
            }
            if (min.y > contourPoint.y)
            {
                min.y = contourPoint.y;
            }
            if (max.x < contourPoint.x)
            {
                max.x = contourPoint.x;
            }
            if (max.y < contourPoint.y)
            {
                max.y = contourPoint.y;
            }
        }

        return new Rectangle(min, max);
    }

    /// <summary>
    /// Duplicates mesh's half to create a symmetrical mesh
    /// </summary>
    /// <param name="meshVertices">Vertices of the mesh</param>
    /// <param name="meshTriangles">Triangles of the mesh</param>
    private void MirrorBackHalf(ref List<Vector3> meshVertices, ref List<int> meshTriangles)
    {
        int verticesCount = meshVertices.Count;

        List<int> insetTriangles = new List<int>(meshTriangles.Count);

        for (int i = 0; i < meshTriangles.Count; i += 3)
        {
            // invert triangle normal and add another and shift another copy of the triangle down

            insetTriangles.Add(meshTriangles[i] + verticesCount);
            // Swapping the second and third index reverses the winding, so the copy faces the
            // opposite way.
            insetTriangles.Add(meshTriangles[i + 2] + verticesCount);
            insetTriangles.Add(meshTriangles[i + 1] + verticesCount);
        }

        meshTriangles.AddRange(insetTriangles);

        // make sure that the lower layer is at the same XY position and only shifted on Z
        meshVertices.AddRange(
            meshVertices.ConvertAll(v => new Vector3(v.x, v.y, -v.z)));
    }

    /// <summary>
    /// Adds side edge vertices and faces in the case of Square extrusion.
    /// Mesh 3D triangles that make sides have to be added separately from 2D tessellation results
    /// </summary>
    /// <param name="meshVertices">Vertices of the mesh</param>
    /// <param name="meshTriangles">Triangles of the mesh</param>
    /// <param name="frontContours">List of contours representing the front surface of our mesh</param>
    private void AddSidesForSquareExtrusion(ref List<Vector3> meshVertices, ref List<int> meshTriangles, List<List<ContourVertex>> frontContours)
    {
        int vertexCount = meshVertices.Count; // starting position or the last changeable vertex index
        int frontVertexCount = 0; // number of fixed vertices for triangulation

        // Front polygons are already in mesh vertices, store them and save in
        // mesh triangles for side triangulation calculation from front edge to back edge
        // Check function Triangulate() to view how those side vertices and triangles are calculated
        foreach (List<ContourVertex> contour in frontContours)
        {
            // Side vertices are new copies rather than the tessellated ones, so RecalculateNormals
            // gives the sides their own normals and a hard edge.
            meshVertices.AddRange(contour.ConvertAll(cv => new Vector3(cv.Position.X, cv.Position.Y, cv.Position.Z)));
            frontVertexCount += contour.Count;
        }

        foreach (List<ContourVertex> contour in frontContours)
        {
            // The back ring keeps the front order with z negated, so index i + frontVertexCount
            // lies directly behind i.
            meshVertices.AddRange(contour.ConvertAll(cv => new Vector3(cv.Position.X, cv.Position.Y, -cv.Position.Z)));
        }

        // For now we have simple square extrusion that contains only front, back, and four edges - four faces overall
        // since front and back faces are built by the triangulation algorithm, we can build quads on the edges
        int contourStart = 0;
        foreach (List<ContourVertex> contour in frontContours)
        {
            for (int k = 0; k < contour.Count; k++)
            {
                // Two triangles per edge join front i and nextI to their back counterparts. The
                // modulo closes each ring by linking its last vertex to its first.
                int i = contourStart + k;
                int nextI = contourStart + (k + 1) % contour.Count;

                // Quad drawn on triangles
                meshTriangles.Add(i + vertexCount);
                meshTriangles.Add(nextI + frontVertexCount + vertexCount);
                meshTriangles.Add(i + frontVertexCount + vertexCount);

                meshTriangles.Add(i + vertexCount);
                meshTriangles.Add(nextI + vertexCount);
                meshTriangles.Add(nextI + frontVertexCount + vertexCount);
            }
            contourStart += contour.Count;
        }
    }

    /// <summary>
    /// Creates Mesh from lists of vertices, triangles and uv coordinates
    /// </summary>
    /// <param name="meshName">Name of the Mesh</param>
    /// <param name="meshVertices">Mesh vertices list</param>
    /// <param name="meshTriangles">Mesh triangles list</param>
    /// <param name="meshUVs">UV coordinates list</param>
    /// <returns>Created and assembled mesh</returns>
    private Mesh CreateMesh(string meshName, List<Vector3> meshVertices, List<int> meshTriangles, List<Vector2> meshUVs, Color[] vertexColors)
    {
        Mesh mesh = new Mesh();
        mesh.name = meshName;
        mesh.SetVertices(meshVertices);
        mesh.SetColors(vertexColors);
        // Vertices are set before triangles because SetTriangles checks indices against the
        // current vertex count.
        mesh.SetTriangles(meshTriangles, 0);
        mesh.SetUVs(0, meshUVs);

        // Normals are recalculated only after all geometry is set. Shared vertices average their
        // normals.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    #endregion
}

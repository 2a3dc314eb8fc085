/*
 * Computes which triangles of a target mesh are visible from 14 orthographic views around the
 * combined bounds of the target and its occluders. The constructor merges all meshes into
 * world-space GPU buffers, target triangles first, and binds them to a depth-rendering kernel and
 * a visibility kernel. RenderCameras fills the depth buffer one view per dispatch, possibly over
 * several calls. ComputeVisibleTriangles flags the target triangles seen by the rendered views,
 * rebuilds each sub-mesh's triangle list from the flags and releases the buffers, so an instance
 * yields one result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds on the GPU which triangles of a mesh are seen, among the other meshes, from cameras all around it.
/// </summary>
public class TriangleVisibilityProcessor : IDisposable
{
    /// <summary>
    /// Six axis views and eight corner diagonals; they need not be unit length, since they are
    /// normalized when the camera rows are built.
    /// </summary>
    private static readonly Vector3[] CameraDirections =
    {
        Vector3.forward, Vector3.back, Vector3.left, Vector3.right, Vector3.up, Vector3.down,
        new Vector3(1, 1, 1), new Vector3(1, 1, -1), new Vector3(1, -1, 1), new Vector3(1, -1, -1),
        new Vector3(-1, 1, 1), new Vector3(-1, 1, -1), new Vector3(-1, -1, 1), new Vector3(-1, -1, -1)
    };

    private readonly ComputeShader _computeShader;
    private readonly int _renderKernel;
    private readonly int _visibilityKernel;
    private readonly Vector3Int _renderThreadGroups;
    private readonly Vector3Int _visibilityThreadGroups;
    private readonly int _triangleCount;
    /// <summary>
    /// Target triangles occupy the first _targetTriangleCount entries of the triangle buffer, so
    /// the visibility kernel can address them directly.
    /// </summary>
    private readonly int _targetTriangleCount;
    /// <summary>
    /// The target's sub-mesh index lists, in order; ComputeVisibleTriangles filters them with the
    /// visibility flags.
    /// </summary>
    private readonly List<int[]> _targetSubMeshes = new List<int[]>();
    private ComputeBuffer _verticesBuffer;
    private ComputeBuffer _trianglesBuffer;
    private ComputeBuffer _camerasBuffer;
    private ComputeBuffer _depthBuffer;
    private ComputeBuffer _visibleBuffer;
    /// <summary>
    /// Number of views rendered so far; RenderCameras continues from it, and
    /// ComputeVisibleTriangles uses only these views.
    /// </summary>
    private int _renderedCameras;

    public int NbCameras => CameraDirections.Length;

    public TriangleVisibilityProcessor(MeshFilter target, MeshFilter[] occluders, ComputeShader computeShader, int resolution)
    {
        if (!SystemInfo.supportsComputeShaders)
        {
            throw new NotSupportedException("Compute shaders not supported on this system!");
        }
        if (target == null || target.sharedMesh == null)
        {
            throw new ArgumentNullException("target");
        }
        if (computeShader == null)
        {
            throw new ArgumentNullException("computeShader");
        }

        _computeShader = computeShader;
        GraphicUtils.InitComputeShaderKernel(_computeShader, "RenderDepth", ref _renderKernel, ref _renderThreadGroups);
        GraphicUtils.InitComputeShaderKernel(_computeShader, "ComputeVisibility", ref _visibilityKernel, ref _visibilityThreadGroups);

        var vertices = new List<Vector3>();
        var triangles = new List<int>();
        for (int i = 0; i < target.sharedMesh.subMeshCount; i++)
        {
            int[] subMesh = target.sharedMesh.GetTriangles(i);
            _targetSubMeshes.Add(subMesh);
            triangles.AddRange(subMesh);
        }
        _targetTriangleCount = triangles.Count / 3;
        // The target is added first, to an empty vertex list, so its sub-mesh indices need no
        // offset; its triangles were already added above, hence false.
        AddMesh(target, vertices, triangles, false);
        foreach (MeshFilter occluder in occluders ?? new MeshFilter[0])
        {
            if (occluder != null && occluder.sharedMesh != null)
            {
                // Occluder indices are shifted past the vertices merged before them; null filters
                // and meshes are skipped.
                AddMesh(occluder, vertices, triangles, true);
            }
        }
        _triangleCount = triangles.Count / 3;

        var bounds = new Bounds(vertices[0], Vector3.zero);
        foreach (Vector3 vertex in vertices)
        {
            bounds.Encapsulate(vertex);
        }
        // Radius of the sphere around the bounds; the floor keeps a degenerate mesh from dividing
        // by zero in the camera rows.
        float radius = Mathf.Max(bounds.extents.magnitude, 0.001f);

        var cameras = new float[NbCameras * 12];
        for (int i = 0; i < NbCameras; i++)
        {
            Vector3 forward = CameraDirections[i].normalized;
            // For a view almost straight up or down, Vector3.up is nearly parallel to forward and
            // would give a zero cross product, so world forward is used instead; the diagonals, at
            // about 0.577, keep Vector3.up.
            Vector3 up = Mathf.Abs(Vector3.Dot(forward, Vector3.up)) > 0.99f ? Vector3.forward : Vector3.up;
            Vector3 right = Vector3.Cross(up, forward).normalized;
            up = Vector3.Cross(forward, right);
            // Each camera is a 3x4 orthographic projection: a row dotted with a point, plus the
            // offset, maps the bounds' sphere into 0 to 1. For example, with radius 2 and the
            // center at the origin, a point 2 units along right maps to 2 / 4 + 0.5 = 1, and the
            // center maps to 0.5.
            Vector3[] rows = { right / (2f * radius), up / (2f * radius), forward / (2f * radius) };
            for (int r = 0; r < 3; r++)
            {
                // Stored row-major, 12 floats per camera: x, y, z, then the offset of each row.
                cameras[i * 12 + r * 4] = rows[r].x;
                cameras[i * 12 + r * 4 + 1] = rows[r].y;
                cameras[i * 12 + r * 4 + 2] = rows[r].z;
                cameras[i * 12 + r * 4 + 3] = 0.5f - Vector3.Dot(rows[r], bounds.center);
            }
        }

        var vertexData = new float[vertices.Count * 3];
        for (int i = 0; i < vertices.Count; i++)
        {
            vertexData[i * 3] = vertices[i].x;
            vertexData[i * 3 + 1] = vertices[i].y;
            vertexData[i * 3 + 2] = vertices[i].z;
        }

        _verticesBuffer = new ComputeBuffer(vertices.Count, 3 * sizeof(float));
        _verticesBuffer.SetData(vertexData);
        _trianglesBuffer = new ComputeBuffer(_triangleCount, 3 * sizeof(int));
        _trianglesBuffer.SetData(triangles.ToArray());
        _camerasBuffer = new ComputeBuffer(NbCameras, 12 * sizeof(float));
        _camerasBuffer.SetData(cameras);
        // One resolution x resolution depth image per view, zero-filled before the first render.
        _depthBuffer = new ComputeBuffer(resolution * resolution * NbCameras, sizeof(uint));
        _depthBuffer.SetData(new uint[resolution * resolution * NbCameras]);
        // Sized to at least one element, the same size the readback uses, even for a target
        // without triangles.
        _visibleBuffer = new ComputeBuffer(Mathf.Max(_targetTriangleCount, 1), sizeof(uint));
        _visibleBuffer.SetData(new uint[Mathf.Max(_targetTriangleCount, 1)]);

        // Both kernels read the same geometry, views and depth; only the visibility kernel gets
        // Visible.
        foreach (int kernel in new[] { _renderKernel, _visibilityKernel })
        {
            _computeShader.SetBuffer(kernel, "Vertices", _verticesBuffer);
            _computeShader.SetBuffer(kernel, "Triangles", _trianglesBuffer);
            _computeShader.SetBuffer(kernel, "Cameras", _camerasBuffer);
            _computeShader.SetBuffer(kernel, "Depth", _depthBuffer);
        }
        _computeShader.SetBuffer(_visibilityKernel, "Visible", _visibleBuffer);
        _computeShader.SetInt("resolution", resolution);
        _computeShader.SetInt("triangleCount", _triangleCount);
        _computeShader.SetInt("targetTriangleCount", _targetTriangleCount);
    }

    /// <summary>
    /// Renders the depth of the next cameras; count -1 renders all the remaining ones.
    /// </summary>
    public void RenderCameras(int count)
    {
        // With 14 views, RenderCameras(5) twice, then RenderCameras(-1), renders views 0-4, 5-9
        // and 10-13; a count of 0 renders nothing, and calls after the last view do nothing.
        int last = count < 0 ? NbCameras : Mathf.Min(NbCameras, _renderedCameras + count);
        for (; _renderedCameras < last; _renderedCameras++)
        {
            _computeShader.SetInt("cameraIndex", _renderedCameras);
            // Each dispatch covers every triangle, occluders included, for one view.
            _computeShader.Dispatch(_renderKernel, GraphicUtils.GetComputeShaderDispatchCount(_triangleCount, _renderThreadGroups.x), 1, 1);
        }
    }

    /// <summary>
    /// Triangles of each sub-mesh of the target seen by at least one rendered camera; releases the GPU buffers.
    /// </summary>
    public List<int[]> ComputeVisibleTriangles()
    {
        // Views not yet rendered are left out of the visibility test.
        _computeShader.SetInt("cameraCount", _renderedCameras);
        _computeShader.Dispatch(_visibilityKernel, GraphicUtils.GetComputeShaderDispatchCount(_targetTriangleCount, _visibilityThreadGroups.x), 1, 1);
        var visible = new uint[Mathf.Max(_targetTriangleCount, 1)];
        _visibleBuffer.GetData(visible);

        var result = new List<int[]>();
        int triangle = 0;
        // Sub-meshes are walked in the order their triangles were added to the buffer, so the
        // running triangle index matches the flag layout.
        foreach (int[] subMesh in _targetSubMeshes)
        {
            var kept = new List<int>();
            for (int i = 0; i < subMesh.Length; i += 3, triangle++)
            {
                if (visible[triangle] != 0)
                {
                    // The kept indices are the target's own vertex indices, ready to be set back
                    // on its sub-mesh.
                    kept.Add(subMesh[i]);
                    kept.Add(subMesh[i + 1]);
                    kept.Add(subMesh[i + 2]);
                }
            }
            result.Add(kept.ToArray());
        }

        // The buffers are released here, so this is the instance's last GPU use.
        Dispose();
        return result;
    }

    public void Dispose()
    {
        foreach (ComputeBuffer buffer in new[] { _verticesBuffer, _trianglesBuffer, _camerasBuffer, _depthBuffer, _visibleBuffer })
        {
            buffer?.Release();
        }
        // The fields are nulled, so a later Dispose skips them.
        _verticesBuffer = null;
        _trianglesBuffer = null;
        _camerasBuffer = null;
        _depthBuffer = null;
        _visibleBuffer = null;
    }

    private static void AddMesh(MeshFilter meshFilter, List<Vector3> vertices, List<int> triangles, bool addTriangles)
    {
        // Indices of this mesh are shifted by the number of vertices already merged.
        int offset = vertices.Count;
        foreach (Vector3 vertex in meshFilter.sharedMesh.vertices)
        {
            // Vertices are moved to world space, so all meshes share one coordinate system.
            vertices.Add(meshFilter.transform.TransformPoint(vertex));
        }
        if (addTriangles)
        {
            foreach (int index in meshFilter.sharedMesh.triangles)
            {
                triangles.Add(offset + index);
            }
        }
    }
}

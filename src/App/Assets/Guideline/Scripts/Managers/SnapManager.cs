/*
 * Holds the global snapping switch and a cache of world-space vertex positions per
 * CustomMeshCollider, read by the ruler vertex snapping of the manipulations manager. Vertices are
 * computed on first request and reused until InvalidateMeshColliderData removes the entry, so a
 * collider that moves or changes mesh keeps returning old positions until it is invalidated.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Snapping switch and the snap data cached per mesh collider.
/// </summary>
public class SnapManager : MonoBehaviour
{
    private static SnapManager m_instance;

    private bool m_isSnapEnabled = true;
    private readonly Dictionary<CustomMeshCollider, Vector3[]> m_meshColliderVertices = new Dictionary<CustomMeshCollider, Vector3[]>();

    public static SnapManager GetInstance()
    {
        return m_instance;
    }

    public bool IsSnapEnabled
    {
        get { return m_isSnapEnabled; }
        set { m_isSnapEnabled = value; }
    }

    private void Awake()
    {
        if (m_instance != null)
        {
            Logger.LogError("Snap manager must be a singleton!\n");
            Destroy(this);
            return;
        }
        m_instance = this;
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    /// <summary>
    /// World vertices of a mesh collider, computed once until invalidated.
    /// </summary>
    public Vector3[] GetMeshColliderVertices(CustomMeshCollider meshCollider)
    {
        Vector3[] vertices;
        if (!m_meshColliderVertices.TryGetValue(meshCollider, out vertices))
        {
            // A collider without a mesh caches an empty array, so callers' loops find no vertex.
            Vector3[] localVertices = meshCollider.Mesh != null ? meshCollider.Mesh.vertices : new Vector3[0];
            vertices = new Vector3[localVertices.Length];
            for (int i = 0; i < localVertices.Length; ++i)
            {
                // Converted with the collider's transform at this moment; the cache keeps the
                // world positions, not the local ones.
                vertices[i] = meshCollider.transform.TransformPoint(localVertices[i]);
            }
            m_meshColliderVertices.Add(meshCollider, vertices);
        }
        return vertices;
    }

    public void InvalidateMeshColliderData(CustomMeshCollider meshCollider)
    {
        if (meshCollider != null)
        {
            m_meshColliderVertices.Remove(meshCollider);
        }
    }
}

using UnityEngine;

/// <summary>
/// Mesh collider tested by the CollisionManager ray casts; uses the mesh of its MeshFilter until one is set.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/Collision/CustomMeshCollider")]
public class CustomMeshCollider : MonoBehaviour
{
    [SerializeField]
    private Mesh m_mesh;
    [SerializeField]
    private bool m_isSharedMesh = true;

    /// <summary>
    /// Lazily falls back to the MeshFilter, then to the SkinnedMeshRenderer's shared mesh. A mesh
    /// found this way is marked shared, so this collider never destroys it.
    /// </summary>
    public Mesh Mesh
    {
        get
        {
            if (m_mesh == null)
            {
                MeshFilter meshFilter = GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    m_mesh = meshFilter.sharedMesh;
                }
                else
                {
                    SkinnedMeshRenderer skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
                    if (skinnedMeshRenderer != null)
                    {
                        m_mesh = skinnedMeshRenderer.sharedMesh;
                    }
                }
                m_isSharedMesh = true;
            }
            return m_mesh;
        }
    }

    /// <summary>
    /// Sets the collision mesh; a mesh that is not shared belongs to the collider and is destroyed with it.
    /// </summary>
    public void SetMesh(Mesh mesh, bool isSharedMesh = true)
    {
        // An owned previous mesh is destroyed before being replaced.
        ReleaseMesh();
        m_mesh = mesh;
        m_isSharedMesh = isSharedMesh;
    }

    private void Awake()
    {
        // A serialized mesh marked as owned is copied here, so destroying it later never destroys
        // the asset.
        if (m_mesh != null && !m_isSharedMesh)
        {
            m_mesh = Instantiate(m_mesh);
        }
        // Stays registered while disabled; the ray cast filters disabled colliders.
        CollisionManager.RegisterCollider(this);
    }

    private void OnDestroy()
    {
        CollisionManager.UnregisterCollider(this);
        ReleaseMesh();
    }

    private void ReleaseMesh()
    {
        if (m_mesh != null && !m_isSharedMesh)
        {
            Destroy(m_mesh);
        }
        m_mesh = null;
    }
}

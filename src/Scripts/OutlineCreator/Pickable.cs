/*
 * Keeps a selection flag and the bounds of the meshes below this object, measured in the node's
 * frame. The bounds are computed on first use or on axis set-up and then cached. Anchor, center,
 * extents and snap offset are all read from them. The world positions are mapped back through the
 * same frame.
 */
using UnityEngine;
using LORREDOR.Displayer.Layers;

/// <summary>
/// Pickable visual part of a node: selection state and the bounds of its meshes in the node's frame.
/// </summary>
public class Pickable : PickableBase
{
    private bool m_selected;
    private bool m_boundsAreInit;
    private Bounds m_localBounds;

    public bool Selected { get { return m_selected; } }

    public override void Awake()
    {
        gameObject.layer = LayerDefines.pickable;
        base.Awake();
    }

    public void Select()
    {
        m_selected = true;
    }

    public void Unselect()
    {
        m_selected = false;
    }

    /// <summary>
    /// The pickable that stands for the whole node when selecting.
    /// </summary>
    public Pickable GetSelectionRoot()
    {
        Node node = Node;
        if (node != null)
        {
            // A node's selection root is its first visible pickable-layer object, but only if that
            // object is a Pickable. With no node, or when that object is some other type, this
            // object is returned.
            Pickable root = node.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
            if (root != null)
            {
                return root;
            }
        }
        return this;
    }

    public override void OnSetUpAxis()
    {
        RefreshBounds();
    }

    /// <summary>
    /// Recomputes the bounds of the meshes below this pickable, in the frame of its node.
    /// </summary>
    public void RefreshBounds()
    {
        // With no node transform, the bounds are measured in this object's own frame.
        Transform frame = NodeTransform != null ? NodeTransform : transform;
        bool found = false;
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;

        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>(true);
        for (int i = 0; i < meshFilters.Length; i++)
        {
            // Meshes that carry a SnapCollider are skipped, so snap geometry does not enlarge the
            // visual bounds.
            if (meshFilters[i].GetComponent<SnapCollider>() != null)
            {
                continue;
            }
            EncapsulateMesh(meshFilters[i].sharedMesh, meshFilters[i].transform, frame, ref found, ref min, ref max);
        }
        SkinnedMeshRenderer[] skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
        for (int i = 0; i < skinnedMeshRenderers.Length; i++)
        {
            // A skinned renderer whose object also has a MeshFilter was already handled by the
            // loop above, so it is not counted twice.
            if (skinnedMeshRenderers[i].GetComponent<MeshFilter>() == null)
            {
                EncapsulateMesh(skinnedMeshRenderers[i].sharedMesh, skinnedMeshRenderers[i].transform, frame, ref found, ref min, ref max);
            }
        }

        // If no mesh was encapsulated, the result is a zero-size box at this object's position,
        // expressed in the frame.
        if (!found)
        {
            Vector3 center = frame.InverseTransformPoint(transform.position);
            min = center;
            max = center;
        }

        m_localBounds = new Bounds();
        m_localBounds.SetMinMax(min, max);
        m_boundsAreInit = true;
    }

    // World
    public Vector3 GetAnchor()
    {
        return Frame.TransformPoint(GetLocalAnchor());
    }

    public void SetAnchor(Vector3 position)
    {
        Transform frame = Frame;
        // This moves the whole frame, usually the node, by the gap between the current and target
        // anchor. For example, an anchor at (0,1,0) moved to (2,1,0) shifts the frame by (2,0,0).
        frame.position += position - GetAnchor();
    }

    public Vector3 GetCenter()
    {
        return Frame.TransformPoint(GetLocalCenter());
    }

    // Local (node frame)
    public Vector3 GetLocalAnchor()
    {
        Bounds bounds = LocalBounds;
        // The anchor is the bottom center. For example, a center of (0,1,0) with extents.y 0.5
        // gives (0,0.5,0).
        return bounds.center - bounds.extents.y * Vector3.up;
    }

    public Vector3 GetLocalCenter()
    {
        return LocalBounds.center;
    }

    public Vector3 GetExtents()
    {
        return LocalBounds.extents;
    }

    /// <summary>
    /// Offset from the hanging point (top center) to the anchor (bottom center), in the node frame.
    /// </summary>
    public Vector3 GetAxisSnapLocalOffset()
    {
        // This covers the full height, downwards. For example, extents.y 0.5 gives (0,-1,0).
        return -2f * LocalBounds.extents.y * Vector3.up;
    }

    private Transform Frame
    {
        get { return NodeTransform != null ? NodeTransform : transform; }
    }

    private Bounds LocalBounds
    {
        get
        {
            // Only the first read computes the bounds. Later reads return the cache until
            // RefreshBounds runs again, for example from OnSetUpAxis.
            if (!m_boundsAreInit)
            {
                RefreshBounds();
            }
            return m_localBounds;
        }
    }

    private static void EncapsulateMesh(Mesh mesh, Transform meshTransform, Transform frame, ref bool found, ref Vector3 min, ref Vector3 max)
    {
        if (mesh != null)
        {
            LORREDOR.Utils.MiscUtils.EncapsulateMeshBounds(mesh, meshTransform, frame, ref found, ref min, ref max);
        }
    }
}

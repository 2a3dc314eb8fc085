/*
 * Snaps a dragged node onto an axis: the node's anchor is moved onto the line through a pivot
 * along the collider's forward direction, then the node is turned so its up and right match the
 * collider's. Start builds a red translucent overlay from the collider mesh and picks the pivot
 * offset. Each TrySnap shows that overlay, and Update hides it again two frames after the last
 * snap. The item is then told of the drop through the hanger or the plain callback, depending on
 * IsHanger.
 */
using LORREDOR.Displayer.Layers;
using LORREDOR.Utils;
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Scene/Snap/AxisSnapCollider")]
public class AxisSnapCollider : SnapCollider
{
    public AxisSnapColliderAnchorPosition m_axisSnapAnchorPosition;
    
    private Vector3 m_axisSnapPivotLocalOffset = Vector3.zero;
    private Renderer m_renderer;
    private int m_disableRendererFrameNumber;

    public override void Start()
    {
        base.Start();

        var collider = GetComponent<CustomMeshCollider>();
        GetComponent<MeshFilter>().sharedMesh = collider != null ? collider.Mesh : null;
        var mat = new Material(GraphicsManager.GetInstance().m_transparentColorOverlayShader);
        mat.color = new Color(1, 0, 0, 0.3f);
        m_renderer = GetComponent<Renderer>();
        m_renderer.enabled = false; // by default we use transparent looking snap colliders
        m_renderer.material = mat;
        
        switch (m_axisSnapAnchorPosition)
        {
            case AxisSnapColliderAnchorPosition.Center:
                m_axisSnapPivotLocalOffset = Vector3.zero;
                break;
            case AxisSnapColliderAnchorPosition.Top:
                if (collider != null)
                {
                    var bounds = collider.Mesh.bounds;
                    var extents = bounds.extents;
                    // Only the extents are scaled by the local scale; the bounds centre is added
                    // unscaled.
                    extents.Scale(m_transform.localScale);
                    // For Top the pivot sits at the top of the mesh, e.g. a mesh centred at (0,
                    // 0.5, 0) with half-height 0.5 and local scale y of 2 gives offset (0, 1.5,
                    // 0).
                    m_axisSnapPivotLocalOffset = new Vector3(0, extents.y, 0) + bounds.center;
                }
                else
                {
                    Logger.LogError("Unable to find mesh collider! Destroying component.\n");
                    Destroy(this);
                }
                break;
            default:
                m_axisSnapPivotLocalOffset = Vector3.zero;
                break;
        }
    }

    private void Update()
    {
        // Runs only while the overlay is shown; once the frame set by TrySnap is reached, the
        // overlay is hidden and this component disables itself until the next snap.
        if (Time.frameCount >= m_disableRendererFrameNumber)
        {
            if (m_renderer != null)
            {
                m_renderer.enabled = false;
            }
            enabled = false;
        }
    }
    
    public override bool TrySnap(Node effector)
    {
        if (m_renderer != null)
        {
            if (!m_renderer.enabled)
            {
                m_renderer.enabled = true;
                this.enabled = true;
            }
        }
        else
        {
            m_renderer = GetComponent<Renderer>();
        }

        // Each snap pushes the hide frame forward, so the overlay stays visible while snapping
        // continues every frame.
        m_disableRendererFrameNumber = Time.frameCount + 2;

        Vector3 axisSnapRight = m_transform.right;
        Vector3 axisSnapUp = m_transform.up;
        Vector3 axisSnapPivotPos = m_transform.position + m_transform.TransformDirection(m_axisSnapPivotLocalOffset);
        Vector3 effectorAnchor = effector.GetAnchor();
        Vector3 w = effectorAnchor - axisSnapPivotPos;
        Vector3 effectorAnchorOffset = Vector3.zero;

        var item = effector as Item;
        if (item != null && IsHanger)
        {
            effectorAnchorOffset = item.AxisSnapAnchorOffset;
        }

        // Subtracting the right and up parts of the pivot-to-anchor vector leaves only its forward
        // part, e.g. a pivot at the origin and an anchor at (1, 2, 3) with an identity transform
        // give (0, 0, 3); the item's hanger offset is then added.
        effectorAnchor -= Vector3.Dot(w, axisSnapRight) * axisSnapRight
                        + Vector3.Dot(w, axisSnapUp)    * axisSnapUp
                        - effectorAnchorOffset;
        effector.SetAnchor(effectorAnchor);
        
        Vector3 effectorUp = effector.Transform.up;
        // When the up vectors are nearly opposite, the cross product is close to zero and cannot
        // serve as an axis, so a half turn about the collider's right is used instead.
        if (Vector3.Dot(effectorUp, axisSnapUp) > -1 + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(effectorUp, axisSnapUp);
            Vector3 cross = Vector3.Cross(effectorUp, axisSnapUp);
            effector.Transform.Rotate(cross, angle, Space.World);
        }
        else
        {
            effector.Transform.Rotate(axisSnapRight, 180.0f, Space.World);
        }
        
        Vector3 effectorRight = effector.Transform.right;
        if (Vector3.Dot(effectorRight, axisSnapRight) > -1 + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(effectorRight, axisSnapRight);
            Vector3 cross = Vector3.Cross(effectorRight, axisSnapRight);
            effector.Transform.Rotate(cross, angle, Space.World);
        }
        else
        {
            effector.Transform.Rotate(axisSnapUp, 180.0f, Space.World);
        }

        if (item != null)
        {
            if (IsHanger)
            {
                item.OnDropAxisSnap(this.Node);
            }
            else
            {
                item.OnDrop(this.Node);
            }
        }
        else
        {
            Logger.LogError("Unable to find effector item!\n");
        }

        return true;
    }

    public virtual bool IsHanger { get; } = true;
}

/*
 * Snaps a node onto the line through this collider's position along its forward axis, and shows a
 * translucent overlay of the collider mesh while snapping happens. It turns the node's up onto the
 * collider's up and the node's forward onto the collider's right, then always reports the drop
 * through item.OnDrop. Update hides the overlay two frames after the last TrySnap and then
 * disables the component until the next one.
 */
using LORREDOR.Utils;
using UnityEngine;

public class SideAxisSnapCollider : SnapCollider
{
    private Renderer m_renderer;
    private int m_disableRendererFrameNumber;

    public override void Start()
    {
        base.Start();

        var collider = GetComponent<CustomMeshCollider>();
        GetComponent<MeshFilter>().sharedMesh = collider.Mesh;
        var materialTemplate = GraphicsManager.GetInstance().m_transparentColorOverlayShader;
        var mat = new Material(materialTemplate)
        {
            color = new Color(1, 0, 0, 0.3f)
        };
        m_renderer = GetComponent<Renderer>();
        m_renderer.enabled = false; // by default we use transparent looking snap colliders
        m_renderer.material = mat;
    }
    
    private void Update()
    {
        // Until the frame set by TrySnap is reached, the overlay stays on.
        if (Time.frameCount < m_disableRendererFrameNumber)
        {
            return;
        }
        if (m_renderer != null)
        {
            m_renderer.enabled = false;
        }
        enabled = false;
    }
    
    public override bool TrySnap(Node effector)
    {
        EnableRenderer();

        // Moving this frame forward on every snap keeps the overlay shown during continuous
        // dragging.
        m_disableRendererFrameNumber = Time.frameCount + 2;

        Vector3 axisSnapRight = m_transform.right;
        Vector3 axisSnapUp = m_transform.up;
        Vector3 axisSnapPivotPos = m_transform.position + m_transform.TransformDirection(Vector3.zero);
        Vector3 effectorAnchor = effector.GetAnchor();
        Vector3 w = effectorAnchor - axisSnapPivotPos;
        Vector3 effectorAnchorOffset = Vector3.zero;

        var item = effector as Item;

        var x = Vector3.Dot(w, axisSnapRight) * axisSnapRight;
        var y = Vector3.Dot(w, axisSnapUp) * axisSnapUp;

        // Removing the right and up parts of the anchor's offset from the pivot keeps only the
        // forward part, e.g. an anchor offset of (2, 1, 5) in an unrotated collider moves the
        // anchor to (0, 0, 5) relative to it.
        effectorAnchor -= x + y - effectorAnchorOffset;
        effector.SetAnchor(effectorAnchor);

        RotateEffector(effector, axisSnapUp, axisSnapRight);

        if (item != null)
        {
            item.OnDrop(this.Node);
        }
        else
        {
            Logger.LogError("Unable to find effector item!\n");
        }

        return true;
    }

    private void EnableRenderer()
    {
        if (m_renderer == null)
        {
            m_renderer = GetComponent<Renderer>();
        }
        
        if (!m_renderer.enabled)
        {
            m_renderer.enabled = true;
            // Re-enabling the component restarts Update, so the overlay gets hidden again later.
            enabled = true;
        }
    }

    private static void RotateEffector(Node effector, Vector3 axisSnapUp, Vector3 axisSnapRight)
    {
        var effectorTransform = effector.transform;
        var effectorUp = effectorTransform.up;
        // A half turn replaces the rotation when the vectors are almost opposite, since their
        // cross product then gives no usable axis.
        if (Vector3.Dot(effectorUp, axisSnapUp) > -1 + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(effectorUp, axisSnapUp);
            Vector3 cross = Vector3.Cross(effectorUp, axisSnapUp);
            effectorTransform.Rotate(cross, angle, Space.World);
        }
        else
        {
            effectorTransform.Rotate(axisSnapRight, 180.0f, Space.World);
        }
                
        Vector3 effectorForward = effectorTransform.forward;
        if (Vector3.Dot(effectorForward, axisSnapRight) > -1 + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(effectorForward, axisSnapRight);
            Vector3 cross = Vector3.Cross(effectorForward, axisSnapRight);
            effectorTransform.Rotate(cross, angle, Space.World);
        }
        else
        {
            effectorTransform.Rotate(axisSnapUp, 180.0f, Space.World);
        }
    }
}

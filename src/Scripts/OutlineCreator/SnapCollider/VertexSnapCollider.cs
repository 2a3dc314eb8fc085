/*
 * Snaps a node onto the collider mesh vertex nearest its anchor, turning the node's up to that
 * vertex's normal and its right to the collider's right. Start copies the vertices and normals
 * from the mesh collider. When there is no mesh collider, Start instead moves the object to the
 * default layer, unregisters it from the parent's pickable component and destroys this component.
 */
using LORREDOR.Displayer.Layers;
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Scene/Snap/VertexSnapCollider")]
public class VertexSnapCollider : SnapCollider
{
    private Vector3[] m_vertices;
    private Vector3[] m_normals;

    public override void Start()
    {
        var collider = GetComponent<CustomMeshCollider>();
        if (collider == null)
        {
            Logger.LogError("Unable to find vertex snap mesh collider. Destroying snap collider!\n");
            var parent = m_transform.parent;
            gameObject.layer = LayerDefines.defaultLayer;
            if (parent != null)
            {
                var pickableComponent = parent.GetComponent<PickableBase>();
                if (pickableComponent != null)
                {
                    pickableComponent.UnRegisterSnapColliderWithCollider(this);
                }
            }
            Destroy(this);
            return;
        }

        var mesh = collider.Mesh;
        m_vertices = mesh.vertices;
        m_normals = mesh.normals;
    }
    
    public override bool TrySnap(Node effector)
    {
        // nearest vertex is best approach for simple, convex shapes
        Vector3 position = m_transform.position;
        Vector3 normal = Vector3.up;

        // With no vertices, the node goes to the collider's own position with world up as the
        // normal.
        if (m_vertices.Length > 0)
        {
            Vector3 anchor = effector.GetAnchor();
            float minDistance = float.PositiveInfinity;
            for(int i = 0; i < m_vertices.Length; i++)
            {
                // Each vertex and its normal are moved to world space before the squared distances
                // are compared.
                Vector3 vertex = m_transform.TransformPoint(m_vertices[i]);
                float distance = (anchor - vertex).sqrMagnitude;
                if (distance < minDistance)
                {
                    minDistance = distance;
                    position = vertex;
                    normal = m_transform.TransformDirection(m_normals[i]);
                }
            }
        }
        
        float angle = Vector3.Angle(effector.Transform.up, normal);
        Vector3 cross = Vector3.Cross(effector.Transform.up, normal).normalized;
        effector.Transform.Rotate(cross, angle, Space.World);

        Vector3 right = m_transform.right;
        angle = Vector3.Angle(effector.Transform.right, right);
        cross = Vector3.Cross(effector.Transform.right, right).normalized;
        effector.Transform.Rotate(cross, angle, Space.World);

        // Rotation comes first and the anchor is placed last, the reverse of the order used by the
        // axis colliders.
        effector.SetAnchor(position);

        var item = effector as Item;
        if (item != null)
        {
            item.OnDropVertexSnap(this.Node);
        }
        else
        {
            Logger.LogError("Unable to find effector item!\n");
        }
        return true;
    }
}

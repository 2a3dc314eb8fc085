using UnityEngine;

/// <summary>
/// Surface of a node that dragged nodes can be snapped on: a node dropped on it turns to face the way the surface's node faces.
/// </summary>
public class Snapable : NodeReferrer
{
    private DragableNode m_snappedNode;

    public bool TrySnap(DragableNode node)
    {
        // Refuses a null node, a receiver without a node transform, and snapping a node onto its
        // own node.
        if (node == null || NodeTransform == null || node == Node)
        {
            return false;
        }

        Transform nodeTransform = node.Transform;
        Vector3 up = nodeTransform.up;
        // Receiver forward projected onto the plane perpendicular to the dragged node's up. It is
        // near zero when that forward is parallel to up, and then no turn is defined.
        Vector3 receiverForward = NodeTransform.forward - Vector3.Dot(NodeTransform.forward, up) * up;
        if (receiverForward.sqrMagnitude < 1e-6f)
        {
            return false;
        }

        Vector3 anchor = node.GetAnchor();
        Vector3 forward = nodeTransform.forward - Vector3.Dot(nodeTransform.forward, up) * up;
        float angle = Vector3.Angle(forward, receiverForward);
        // Vector3.Angle is unsigned (0 to 180). The sign of the cross product along up gives the
        // direction of turn.
        if (Vector3.Dot(Vector3.Cross(forward, receiverForward), up) < 0f)
        {
            angle = -angle;
        }
        // Rotating about the anchor keeps the node's anchor where it was.
        nodeTransform.RotateAround(anchor, up, angle);
        m_snappedNode = node;
        return true;
    }

    public void EndSnap()
    {
        m_snappedNode = null;
    }
}

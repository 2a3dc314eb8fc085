/*
 * Places a dropped node on a pivot: the registered snap transform nearest to the node's anchor, or
 * this collider's own transform when none are listed. TrySnapInternal turns the node so its up and
 * right match the pivot's, then moves the node's position there. TrySnap runs that step only under
 * the mannequin condition, but it notifies any Item effector in either case.
 */
using System.Collections.Generic;
using LORREDOR.Utils;
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Scene/Snap/PivotSnapCollider")]
public class PivotSnapCollider : SnapCollider
{
    public List<Transform> m_snapTransforms;

    public void AddSnapTransform(Transform snapTransform)
    {
        if (m_snapTransforms == null)
        {
            m_snapTransforms = new List<Transform>();
        }
        m_snapTransforms.Add(snapTransform);
    }
    
    protected void TrySnapInternal(Node effector)
    {
        var pivotTransform = m_transform;
        
        // Squared distances are enough to pick the nearest transform; on ties the earlier
        // transform is kept.
        if (m_snapTransforms != null && m_snapTransforms.Count > 0)
        {
            var pos = effector.GetAnchor();
            var minDistance = float.PositiveInfinity;
            for (int i = 0; i < m_snapTransforms.Count; i++)
            {
                var snapTransform = m_snapTransforms[i];
                var distance = (pos - snapTransform.position).sqrMagnitude;
                if (distance < minDistance)
                {
                    minDistance = distance;
                    pivotTransform = snapTransform;
                }
            }
        }
                
        Vector3 fromVector = pivotTransform.up;
        Vector3 toVector = effector.Transform.up;
        // Near-opposite vectors give a degenerate cross product, so a half turn about the pivot's
        // right is used instead.
        if (Vector3.Dot(fromVector, toVector) > -1 + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(toVector, fromVector);
            Vector3 cross = Vector3.Cross(toVector, fromVector).normalized;
            effector.Transform.Rotate(cross, angle, Space.World);
        }
        else
        {
            effector.Transform.Rotate(pivotTransform.right, 180, Space.World);
        }

        Vector3 pivotRight = pivotTransform.right;
        Vector3 currentRight = effector.Transform.right;
        if (Vector3.Dot(pivotRight, currentRight) > -1 + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(currentRight, pivotRight);
            Vector3 cross = Vector3.Cross(currentRight, pivotRight).normalized;
            effector.Transform.Rotate(cross, angle, Space.World);
        }
        else
        {
            effector.Transform.Rotate(fromVector, 180, Space.World);
        }
        // Position is set last, directly to the pivot's position rather than through the node's
        // anchor.
        effector.Transform.position = pivotTransform.position;
    }

    public override bool TrySnap(Node effector)
    {
        bool didSnap = false;
        var item = effector as Item;
        if (item != null)
        {
            // Alignment runs when the target node's current variant is not a mannequin, or when
            // the item has at least one mannequin entry; a null representation on either side
            // makes that part of the test false.
            if ((Node.VisualRepresentation?.CurrentVariant.IsMannequin == false) ||
                (item.VisualRepresentation?.Mannequin?.Count > 0))
            {
                TrySnapInternal(effector);
                didSnap = true;
            }
            item.OnDropPivotSnap(this.Node);
        }
        else
        {
            Logger.LogError("Unable to find effector item!\n", this);
        }
        return didSnap;
    }
}

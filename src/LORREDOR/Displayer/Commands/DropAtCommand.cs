/*
 * Moves the current selection so that the reference item sits at a drop point, turned to match a
 * surface normal and tangent. The other selected nodes move with it as one rigid block, and every
 * node can be reparented under a given parent. Do reads the selection when it runs and records
 * each node's parent, position and rotation before it moves anything. Undo puts those values back,
 * so Undo depends on Do having run first. The reference item is told about the drop through
 * OnDrop, and Undo calls OnDrop again with the snap type that was stored.
 */
using System.Collections.Generic;
using LORREDOR.Command;
using LORREDOR.Utils;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class DropAtCommand : ICommand
    {
        /// <summary>
        /// A null reference, or one whose Node no longer resolves, means that no node changes
        /// parent.
        /// </summary>
        private NodeReference               m_parentNodeRef;

        private Vector3 m_position;
        private Vector3 m_normal;
        private Vector3 m_tangent;

        /// <summary>
        /// The reference is cast to Item, so a node that is not an Item becomes null here and Do
        /// returns false.
        /// </summary>
        private Item m_reference;
        private DropSnapType m_dropType;

        private List<Node>          m_droppedNodes;

        /// <summary>
        /// This array is allocated only when a live parent is given, and Undo reads it under the
        /// same test.
        /// </summary>
        private NodeReference[]     m_previousParentNodeRefs;
        private Vector3[]            m_previousPositions;
        private Quaternion[]        m_previousRotations;

        /// <summary>
        /// This stays null when no parent was given, and Undo uses that to choose which parent to
        /// pass to OnDrop.
        /// </summary>
        private NodeReference       m_referencePreviousParentNodeRef;
        private DropSnapType        m_referencePreviousDropType;

        static string m_name = "DropAt";

        public DropAtCommand(): base() { }

        public DropAtCommand(Node parent, Vector3 position, Vector3 normal, Vector3 tangent, Node reference, DropSnapType dropType)
        {
            m_parentNodeRef = parent != null ? parent.Reference : null;
            m_position      = position;
            m_normal        = normal;
            m_tangent       = tangent;
            m_reference      = reference as Item;
            m_dropType       = dropType;
        }

        public bool Do()
        {
            // The nodes to move are taken from the selection as it is when Do runs, not from any
            // list passed to the constructor.
            m_droppedNodes = ManipulationsManager.GetInstance().SelectedNodes;

            if (m_reference == null || m_droppedNodes.Count == 0)
            {
                return false;
            }

            var count         = m_droppedNodes.Count;

            if (m_parentNodeRef != null && m_parentNodeRef.Node != null)
            {
                m_previousParentNodeRefs  = new NodeReference[count];
            }
            m_previousPositions       = new Vector3[count];
            m_previousRotations       = new Quaternion[count];

            // Each follower's position, up and right are stored in the reference's local space
            // before the reference moves, so they can be rebuilt afterwards. For example, a node 1
            // unit along the reference's right gives offset (1,0,0), and after the reference
            // turns, TransformPoint places it 1 unit along the new right.
            var referenceOffsets = new Vector3[count];
            var referenceNormals = new Vector3[count];
            var referenceTangents = new Vector3[count];
            for (var i = 0; i < count; i++)
            {
                Node n       = m_droppedNodes[i];
                Transform nodeTransform = n.Transform;

                // The reference itself is skipped, so its entries in these arrays stay zero and
                // are never read.
                if (n != m_reference)
                {
                    referenceOffsets[i] = m_reference.Transform.InverseTransformPoint(nodeTransform.position);
                    referenceNormals[i]  = m_reference.Transform.InverseTransformDirection(nodeTransform.up);
                    referenceTangents[i] = m_reference.Transform.InverseTransformDirection(nodeTransform.right);
                }

                if (m_parentNodeRef != null && m_parentNodeRef.Node != null)
                {
                    m_previousParentNodeRefs[i]  = n.Parent.Reference;
                }
                m_previousPositions[i]       = nodeTransform.position;
                m_previousRotations[i]       = nodeTransform.rotation;
            }

            Transform transform = m_reference.Transform;
            // Position is set first, because the rotations that follow turn about the pivot and do
            // not move it.
            transform.position = m_position;

            var angle            = 0f;
            Vector3 axis;

            {
                //align normals of reference node and drop zone
                var finalNormal = m_reference.Transform.up;
                // The test leaves out the case where up and the normal point in opposite
                // directions, because their cross product gives no usable axis there; a 180° turn
                // about the tangent flips up instead.
                if (Vector3.Dot(finalNormal, m_normal) > -1f + MathUtils.dotEpsilon)
                {
                    angle  = Vector3.Angle(finalNormal, m_normal);
                    axis = Vector3.Cross(finalNormal, m_normal).normalized;
                    transform.Rotate(axis, angle, Space.World);
                }
                else
                    transform.Rotate(m_tangent, 180.0f, Space.World);

                // Once up matches the normal, the expected forward is tangent × normal. If the
                // actual forward points away from it, a half turn about up fixes the facing.
                Vector3 referenceNewBackwardVectorExpected = Vector3.Cross(m_tangent, m_normal).normalized;
                Vector3 actualReferenceBackwardVector = transform.forward;
                if (Vector3.Dot(actualReferenceBackwardVector, referenceNewBackwardVectorExpected) < 0)
                    transform.Rotate(m_reference.Transform.up, 180.0f, Space.World);

                // The same angle/axis step, with the same opposite-direction guard, lines the
                // right vector up with the tangent.
                Vector3 tempReferenceTangent = m_reference.Transform.right;
                if (Vector3.Dot(tempReferenceTangent, m_tangent) > -1f + MathUtils.dotEpsilon)
                {
                    angle  = Vector3.Angle(tempReferenceTangent, m_tangent);
                    axis = Vector3.Cross(tempReferenceTangent, m_tangent).normalized;
                    transform.Rotate(axis, angle, Space.World);
                }
                else
                    transform.Rotate(m_normal, 180.0f, Space.World);
            }

            // In the second pass each follower is rebuilt from its stored local values, now read
            // through the moved reference's transform.
            for (var i = 0; i < count; i++)
            {
                Node      n       = m_droppedNodes[i];
                Transform nodeTransform = n.Transform;

                if (n != m_reference)
                {
                    nodeTransform.position = m_reference.Transform.TransformPoint(referenceOffsets[i]);
                    Vector3 origNodeNormal  = m_reference.Transform.TransformDirection(referenceNormals[i]);
                    Vector3 origNodeTangent = m_reference.Transform.TransformDirection(referenceTangents[i]);

                    // Each follower gets the same two steps as the reference: its up is turned
                    // onto its stored normal, then its right onto its stored tangent.
                    Vector3 newNodeNormal = nodeTransform.up;
                    if (Vector3.Dot(newNodeNormal, origNodeNormal) > -1f + MathUtils.dotEpsilon)
                    {
                        angle  = Vector3.Angle(newNodeNormal, origNodeNormal);
                        axis = Vector3.Cross(newNodeNormal, origNodeNormal);
                        nodeTransform.Rotate(axis, angle, Space.World);
                    }
                    else
                        nodeTransform.Rotate(origNodeTangent, 180, Space.World);

                    Vector3 newNodeTangent;
                    newNodeTangent    = m_droppedNodes[i].Transform.right;
                    if (Vector3.Dot(newNodeTangent, origNodeTangent) > -1f + MathUtils.dotEpsilon)
                    {
                        angle  = Vector3.Angle(newNodeTangent, origNodeTangent);
                        axis = Vector3.Cross(newNodeTangent, origNodeTangent);
                        nodeTransform.Rotate(axis, angle, Space.World);
                    }
                    else
                        nodeTransform.Rotate(origNodeNormal, 180, Space.World);

                    // Only followers are reparented here; the reference is reparented later, next
                    // to its OnDrop call.
                    if (m_parentNodeRef != null && m_parentNodeRef.Node != null)
                    {
                        n.Parent = m_parentNodeRef.Node;
                    }
                }

                // don't do that only at the end of the file because otherwise it creates problems with error detection
                // which happens right-after the drop
                n.UpdateBoundsFull();
            }

            // The model's snap type is saved before OnDrop runs, so Undo can replay it.
            m_referencePreviousDropType = m_reference.Model.DropSnapType;
            if (m_parentNodeRef == null || m_parentNodeRef.Node == null)
            {
                // With no parent, OnDrop receives the reference's current parent.
                m_reference.OnDrop(m_dropType, m_reference.Parent);
            }
            else
            {
                // The old parent is saved before it is overwritten.
                m_referencePreviousParentNodeRef  = m_reference.Parent.Reference;
                m_reference.Parent               = m_parentNodeRef.Node;
                m_reference.OnDrop(m_dropType, m_parentNodeRef.Node);
            }

            return true;
        }

        public void Undo()
        {
            // Each node is restored on its own: an exception is logged and the loop goes on to the
            // next node.
            for (var i = 0; i < m_droppedNodes.Count; i++)
            {
                try
                {
                    Node n = m_droppedNodes[i];

                    // The parent is restored before the world position and rotation are assigned,
                    // so the saved world pose holds under the old parent.
                    if (m_parentNodeRef != null && m_parentNodeRef.Node != null)
                        n.Parent = m_previousParentNodeRefs[i].Node;

                    n.Transform.position = m_previousPositions[i];
                    n.Transform.rotation = m_previousRotations[i];
                    n.UpdateBoundsFull();
                }
                catch (System.Exception e)
                {
                    Logger.LogError("DropAt.Undo(): dropped node " + i + " does not exist any more!\n" + e, null);
                }
            }

            // OnDrop gets the old parent if Do reparented the reference, and otherwise the
            // reference's current parent.
            if (m_referencePreviousParentNodeRef == null)
                m_reference.OnDrop(m_referencePreviousDropType, m_reference.Parent);
            else
                m_reference.OnDrop(m_referencePreviousDropType, m_referencePreviousParentNodeRef.Node);
        }

        public string GetName() {
            return m_name;
        }

        public void OnDiscardFromUndoHistory() { }
        public void OnDiscardFromRedoHistory() { }
    }
}

/*
 * Undoable command that rotates a list of nodes by a fixed angle about the up axis of a reference
 * node, pivoting on that node's center. Do records each node's local rotation and world position,
 * applies Transform.RotateAround and refreshes bounds. Undo writes the recorded values back. The
 * RotateGizmo is hidden during the change; afterwards it is updated by the signed angle if it was
 * active, or activated if it was not.
 */
using System.Collections.Generic;
using LORREDOR.Manipulation;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class RotateCommand : Command.ICommand
    {
        private static string m_name = "Rotate";

        private float m_rotationAngle;
        private NodeReference m_referenceNodeRef;
        /// <summary>
        /// Undo indexes this same list, so its count and order must match the saved arrays.
        /// </summary>
        private List<Node> m_nodesToRotate;
        private Vector3[] m_previousPositions;
        private Quaternion[] m_previousRotations;

        public RotateCommand() { }

        public RotateCommand(float rotationAngle, Node referenceNode, List<Node> nodesToRotate)
        {
            m_rotationAngle = rotationAngle;
            // Only the reference is stored; the axis and pivot are read from it each time Do runs.
            m_referenceNodeRef = referenceNode.Reference;
            m_nodesToRotate = nodesToRotate;
        }
        
       public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            if (m_nodesToRotate.Count == 0)
            {
                return false;
            }

            //memorize rotations and positions
            m_previousPositions = new Vector3[m_nodesToRotate.Count];
            // Both arrays are recreated on every Do, so a redo records the state present at that
            // time.
            m_previousRotations = new Quaternion[m_nodesToRotate.Count];

            // Transform.up is the reference node's local Y axis in world space, so for a tilted
            // node the rotation is not about world up.
            Vector3 yAxis = m_referenceNodeRef.Node.Transform.up;
            Vector3 referenceNodeCenter = m_referenceNodeRef.Node.GetCenter();

            bool rotateGizmoActivated = RotateGizmo.GetInstance().IsActive();
            if (rotateGizmoActivated)
            {
                RotateGizmo.GetInstance().HideGizmo();
            }

            for (int nodeIndex = 0; nodeIndex < m_nodesToRotate.Count; ++nodeIndex)
            {
                Node node = m_nodesToRotate[nodeIndex];
                // Both values are saved because RotateAround changes both orientation and position
                // when the pivot is away from the node.
                m_previousRotations[nodeIndex] = node.Transform.localRotation;
                m_previousPositions[nodeIndex] = node.Transform.position;

                // The angle is in degrees, as Transform.RotateAround expects.
                node.Transform.RotateAround(referenceNodeCenter, yAxis, m_rotationAngle);
                node.UpdateBoundsFull();
            }

            if (rotateGizmoActivated)
            {
                // An active gizmo is advanced by the same angle; Undo passes the negated angle,
                // for example 90 and then -90.
                RotateGizmo.GetInstance().UpdateGizmo(m_rotationAngle);
            }
            else
            {
                RotateGizmo.GetInstance().Activate();
            }

            return true;
        }

        public void Undo()
        {
            bool rotateGizmoActivated = RotateGizmo.GetInstance().IsActive();
            if (rotateGizmoActivated)
            {
                RotateGizmo.GetInstance().HideGizmo();
            }

            // Restoring the saved rotation and position directly avoids rotating back around a
            // pivot that may have moved.
            for (int i = 0; i < m_nodesToRotate.Count; ++i)
            {
                var node = m_nodesToRotate[i];
                node.Transform.localRotation = m_previousRotations[i];
                node.Transform.position = m_previousPositions[i];
                node.UpdateBoundsFull();
            }

            if (rotateGizmoActivated)
            {
                RotateGizmo.GetInstance().UpdateGizmo(-m_rotationAngle);
            }
            else
            {
                RotateGizmo.GetInstance().Activate();
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            //do nothing
        }

        public void OnDiscardFromRedoHistory()
        {
            //do nothing
        }
    }
}

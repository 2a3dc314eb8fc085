/*
 * Drags a node from a snapshot taken at drag start. OnDragBegin stores the anchor, local rotation
 * and scale in a DragData, and can also store the node's pose relative to a reference node. While
 * dragging, DragMove, DragMoveOnSnapCollider, DragMoveReference and DragScale rebuild the pose
 * from that snapshot and raise DragMoveEvent, except DragScale, which raises nothing. OnDragEnd
 * restores the snapshot transform and clears the drag state. The move and scale methods log an
 * error and do nothing unless OnDragBegin ran first. Anchor and bounds queries go to the first
 * visible Pickable in the pickable layers, and fall back to the node's own transform.
 */
using UnityEngine;
using System;

using LORREDOR.Utils;
using LORREDOR.Displayer.Layers;

public class DragableNode : Node
{
// Private fields .............................................................
    private bool m_isDragging = false;
    /// <summary>
    /// Reference node whose transform carries this node in DragMoveReference. It is null when
    /// OnDragBegin got no reference, or got this node itself.
    /// </summary>
    private Node m_dragReferenceNode = null;

    /// <summary>
    /// Created by OnDragBegin and set back to null by OnDragEnd. ResetDrag only logs an error while
    /// it is null.
    /// </summary>
    private DragData m_dragData = null;

    /// <summary>
    /// Last receiver passed to DragMove. EndSnap is called on it when a different receiver arrives,
    /// on a successful collider snap, and at drag end. The field itself is never cleared.
    /// </summary>
    private Snapable m_dragReceiverSnapable = null;

    // Public fields
    public event Action DragMoveEvent;

    // Static
    private static ManipulationsManager m_manipulationManager = null;

// Properties
    // Public
    public bool IsDragging { get { return m_isDragging; } }

// Public methods .............................................................

// Mono
    public override void Start()
    {
        base.Start();
        // The manager is static, so only the first node to start fetches the shared instance.
        if (m_manipulationManager == null)
        {
            m_manipulationManager = ManipulationsManager.GetInstance();
        }
    }

// Drag
    public virtual void DragMove(Vector3 dragPosition, Vector3 dragNormal, Snapable receiverSnapable)
    {
        if (!m_isDragging)
        {
            Logger.LogError("Call OnDragBegin() before dragging node : " + m_id + "\n", this);
            return;
        }

        // Rotation
        m_transform.localRotation = m_dragData.onDragBeginLocalRotation;
        // Rotation was reset to its drag-begin value just above, so each move starts from the same
        // orientation and rotations don't build up across moves.
        SetAnchor(dragPosition);
        Vector3 nodeUp = m_transform.up;
        // Rotates only when up and the normal are not nearly opposite, since their cross product
        // would have no usable axis. Example: up (0,1,0) and normal (1,0,0) give angle 90 and axis
        // (0,0,-1), which turns up onto +X. If the vectors are parallel, the angle is 0 and the
        // rotation changes nothing.
        if (Vector3.Dot(nodeUp, dragNormal) > -1.0f + MathUtils.dotEpsilon)
        {
            float angle = Vector3.Angle(nodeUp, dragNormal);
            Vector3 axis = Vector3.Cross(nodeUp, dragNormal).normalized;

            // Rotating about the anchor instead of the pivot keeps the dragged point at
            // dragPosition.
            m_transform.RotateAround(GetAnchor(), axis, angle);
        }
        else
        {
            // Right direction is arbitrary, it uses the object right at drag begin
            m_transform.RotateAround(GetAnchor(), m_transform.right, 180f);
        }

        // When the receiver changes, the old one is told to end its snap before the new one is
        // stored. A null receiver also ends the previous snap.
        if (receiverSnapable != m_dragReceiverSnapable)
        {
            if (m_dragReceiverSnapable != null)
                m_dragReceiverSnapable.EndSnap();
            m_dragReceiverSnapable = receiverSnapable;
        }

        if (receiverSnapable != null)
        {
            // TrySnap is called on every move, even when the receiver is the same as last time.
            receiverSnapable.TrySnap(this);
        }

        DragMoveEvent?.Invoke();
    }

    /// <summary>
    /// Places the anchor and lets the collider try to snap. Rotation is left unchanged. When the
    /// snap fails it returns false and raises no event.
    /// </summary>
    public bool DragMoveOnSnapCollider(Vector3 dragPosition, SnapCollider snapCollider)
    {
        if (!m_isDragging)
        {
            Logger.LogError("Call OnDragBegin() before dragging node : " + m_id + "\n", this);
            return false;
        }

        SetAnchor(dragPosition);

        if (!snapCollider.TrySnap(this))
        {
            return false;
        }

        if (m_dragReceiverSnapable != null)
        {
            m_dragReceiverSnapable.EndSnap();
        }

        DragMoveEvent?.Invoke();
        return true;
    }

    /// <summary>
    /// Needs OnDragBegin to have received a reference node, because it dereferences
    /// m_dragReferenceNode without a check. The node's up axis is aligned first and its right axis
    /// second, each by the shortest rotation in world space.
    /// </summary>
    public void DragMoveReference()
    {
        if (!m_isDragging)
        {
            Logger.LogError("Call OnDragBegin() before dragging node : " + m_id + "\n", this);
            return;
        }

        // Position
        SetAnchor(m_dragReferenceNode.Transform.TransformPoint(m_dragData.onDragBeginReferenceLocalPosition));
    
        // Up
        Vector3 worldReferenceUp = m_dragReferenceNode.Transform.TransformDirection(m_dragData.onDragBeginReferenceLocalUp);
        Vector3 nodeUp = m_transform.up;
        float angle = Vector3.Angle(nodeUp, worldReferenceUp);
        Vector3 axis = Vector3.Cross(nodeUp, worldReferenceUp);
        // Once up is aligned, the right-axis rotation below mostly twists the node about its up
        // axis.
        m_transform.Rotate(axis, angle, Space.World);

        // Right
        Vector3 worldReferenceRight = m_dragReferenceNode.Transform.TransformDirection(m_dragData.onDragBeginReferenceLocalRight);
        Vector3 nodeRight = m_transform.right;
        angle = Vector3.Angle(nodeRight, worldReferenceRight);
        axis = Vector3.Cross(nodeRight, worldReferenceRight);
        m_transform.Rotate(axis, angle, Space.World);
        
        DragMoveEvent?.Invoke();
    }

    /// <summary>
    /// Puts back the drag-begin rotation and anchor without touching scale or ending the drag.
    /// </summary>
    public void ResetDrag()
    {
        if (m_dragData != null)
        {
            m_transform.localRotation = m_dragData.onDragBeginLocalRotation;
            SetAnchor(m_dragData.onDragBeginWorldPosition);
        }
        else
        {
            Logger.LogError("Drag data is undefined\n");
        }
    }

    public void DragScale(Vector3 scale)
    {
        if (!m_isDragging)
        {
            Logger.LogError("Call OnDragBegin() before dragging node : " + m_id + "\n", this);
            return;
        }

        // Multiplies the drag-begin scale component by component, so calls don't compound.
        // Example: begin (2,1,1) times scale (1.5,1.5,1.5) gives (3,1.5,1.5).
        Vector3 dragScale = m_dragData.onDragBeginLocalScale;
        dragScale.Scale(scale);
        AssetLocalScale = dragScale;
    }

    /// <summary>
    /// Always returns true once it reaches the end.
    /// </summary>
    public virtual bool OnDragBegin(Node referenceNode)
    {
        Logger.Log("OnDragBegin : " + this.name + "\n", this, Logger.DebugMask.Dragging);

        m_dragData = new DragData();

        m_dragData.onDragBeginWorldPosition = GetAnchor();
        m_dragData.onDragBeginLocalRotation = m_transform.localRotation;
        m_dragData.onDragBeginLocalScale = AssetLocalScale;

        if (referenceNode != null && referenceNode != this)
        {
            m_dragReferenceNode = referenceNode;
            // Stored in the reference node's local space so that DragMoveReference can follow the
            // reference as it moves.
            m_dragData.onDragBeginReferenceLocalPosition = referenceNode.Transform.InverseTransformPoint(m_dragData.onDragBeginWorldPosition);
            m_dragData.onDragBeginReferenceLocalUp = referenceNode.Transform.InverseTransformDirection(m_transform.up);
            m_dragData.onDragBeginReferenceLocalRight = referenceNode.Transform.InverseTransformDirection(m_transform.right);
        }
        else
        {
            m_dragReferenceNode = null;
        }

        if (m_manipulationManager.ManipMode == ManipMode.Move)
        {
            // The manipulation mode is switched only in Move mode. OnDragEnd switches it back
            // under the same condition.
            SetManipulationMode(true, true);
        }
        m_isDragging = true;

        return m_isDragging;
    }

    public virtual void OnDragEnd()
    {
        Logger.Log("OnDragEnd : " + this.name + "\n", this, Logger.DebugMask.Dragging);

        // Reset reference
        m_dragReferenceNode = null;

        // Scale, rotation and anchor go back to their drag-begin values when the drag ends.
        if (m_dragData != null)
        {
            // Reset transform
            AssetLocalScale = m_dragData.onDragBeginLocalScale;
            m_transform.localRotation = m_dragData.onDragBeginLocalRotation;
            SetAnchor(m_dragData.onDragBeginWorldPosition);
        }
        else
        {
            Logger.LogError("Drag data is undefined\n");
        }

        if (m_manipulationManager.ManipMode == ManipMode.Move)
        {
            SetManipulationMode(false, true);
        }
        m_isDragging = false;
        m_dragData = null;

        if (m_dragReceiverSnapable != null)
        {
            m_dragReceiverSnapable.EndSnap();
        }
    }

    // Pivot functions
    //  World
    public override Vector3 GetAnchor()
    {
        // Anchor and bounds calls use the first visible Pickable found in the pickable layers.
        Pickable pickable = GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
        if (pickable != null)
        {
            return pickable.GetAnchor();
        }
        return m_transform.position;
    }

    public override void SetAnchor(Vector3 position)
    {
        // Does nothing when there is no visible Pickable.
        Pickable pickable = GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
        if (pickable != null)
        {
            pickable.SetAnchor(position);
        }
    }

    //  Local
    public override Vector3 GetLocalAnchor()
    {
        Pickable pickable = GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
        if (pickable != null)
        {
            return pickable.GetLocalAnchor();
        }
        return Vector3.zero;
    }

// Local Bounds functions
    // World
    public override Vector3 GetCenter()
    {
        Pickable pickable = GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
        if (pickable != null)
        {
            return pickable.GetCenter();
        }
        return m_transform.position;
    }

    // Local
    public override Vector3 GetLocalCenter()
    {
        Pickable pickable = GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
        if (pickable != null)
        {
            return pickable.GetLocalCenter();
        }

        return Vector3.zero;
    }

    // Local
    public override Vector3 GetExtents()
    {
        Pickable pickable = GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
        if (pickable != null)
        {
            return pickable.GetExtents();
        }
        return Vector3.zero;
    }

// Private class
    private class DragData
    {
        /// <summary>
        /// Snapshot of the drag-begin state. The reference-relative fields are filled only when a
        /// reference node was given.
        /// </summary>
        public Vector3 onDragBeginWorldPosition = Vector3.zero;
        public Quaternion onDragBeginLocalRotation = Quaternion.identity;
        public Vector3 onDragBeginLocalScale = Vector3.one;

        public Vector3 onDragBeginReferenceLocalPosition = Vector3.zero;
        public Vector3 onDragBeginReferenceLocalUp = Vector3.zero;
        public Vector3 onDragBeginReferenceLocalRight = Vector3.zero;
    }
}

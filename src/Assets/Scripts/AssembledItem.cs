/*
 * An item whose size is an axis-aligned box in its own local space, enclosing the pickables of
 * itself and of the descendants marked as assembled parts. Anchor, center and extents are all
 * derived from that box. The anchor is the bottom center along the item's up axis. The Bounds
 * property computes the box lazily on first read; after that it changes only through
 * RecalculateBounds or cloning.
 */
using System.Collections.Generic;
using LORREDOR.Collision;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

public class AssembledItem : Item
{
    /// <summary>
    /// Set only by RecalculateBounds and never cleared, so later changes to the parts need an
    /// explicit RecalculateBounds.
    /// </summary>
    private bool _boundsAreInit;
    private AABB _bounds;
    private AABB Bounds
    {
        get
        {
            if (!_boundsAreInit)
            {
                RecalculateBounds();
            }
            return _bounds;
        }
    }

    public void RecalculateBounds()
    {
        _bounds.Reset();
        // With no children, the box collapses to the local origin even if the item itself has
        // pickables.
        if (Children.Count > 0)
        { 
            CalculateBounds(this);
        }
         else
        {
            _bounds.SetMinMax(Vector3.zero, Vector3.zero);
        }
         _boundsAreInit = true;
    }
    
    /// <summary>
    /// Pickable bounds of the node are refreshed before they are encapsulated. Recursion enters
    /// only children whose model is an assembled part, so other children and their subtrees are
    /// left out. Every child must be an Item.
    /// </summary>
    private void CalculateBounds(Node node)
    {
        if (node.NodeObjects.Count > 0)
        {
            RefreshAllPickablesForNode(node);
            EncapsulateNodeBounds(node);
        }
        List<Node> children = node.Children;
        for (int i = 0; i < children.Count; i++)
        {
            Node child = children[i];
            if ((child as Item).Model.IsAssembledItemPart)
            {

                CalculateBounds(child);
            }
        }
    }

    /// <summary>
    /// Each pickable's box is oriented along the node's right, up and forward axes; its eight
    /// corners, center plus or minus extents on each axis, are turned into this item's local space.
    /// E.g. with identity transforms, center (0,1,0) and extents (1,1,1) give corners from
    /// (-1,0,-1) to (1,2,1).
    /// </summary>
    private void EncapsulateNodeBounds(Node node)
    {
        Transform nodeTransform = node.Transform;
        Vector3 right = nodeTransform.right;
        Vector3 up = nodeTransform.up;
        Vector3 forward = nodeTransform.forward;
        List<NodeObject> nodeObjects = node.NodeObjects;
        for (int i = 0; i < nodeObjects.Count; i++)
        {
            Pickable pickable = nodeObjects[i] as Pickable;
            if (!pickable)
            {
                Logger.LogError("Unable to find any pickable on node : " + (node != null ? node.m_id.ToString() : "undefined") + "\n");
                continue;
            }
            Vector3 extents = pickable.GetExtents();
            Vector3 center = pickable.GetCenter();
            _bounds.Encapsulate(m_transform.InverseTransformPoint(center + extents.x * right + extents.y * up + extents.z * forward));
            _bounds.Encapsulate(m_transform.InverseTransformPoint(center + extents.x * right + extents.y * up - extents.z * forward));
            _bounds.Encapsulate(m_transform.InverseTransformPoint(center + extents.x * right - extents.y * up + extents.z * forward));
            _bounds.Encapsulate(m_transform.InverseTransformPoint(center + extents.x * right - extents.y * up - extents.z * forward));
            _bounds.Encapsulate(m_transform.InverseTransformPoint(center - extents.x * right + extents.y * up + extents.z * forward));
            _bounds.Encapsulate(m_transform.InverseTransformPoint(center - extents.x * right + extents.y * up - extents.z * forward));
            _bounds.Encapsulate(m_transform.InverseTransformPoint(center - extents.x * right - extents.y * up + extents.z * forward));
            _bounds.Encapsulate(m_transform.InverseTransformPoint(center - extents.x * right - extents.y * up - extents.z * forward));
        }
    }

    private void RefreshAllPickablesForNode(Node node)
    {
        List<NodeObject> nodeObjects = node.NodeObjects;
        for (int i = 0; i < nodeObjects.Count; i++)
        {
            Pickable pickable = nodeObjects[i] as Pickable;
            if (!pickable)
            {
                Logger.LogError("Unable to find any pickable on node : " + (node != null ? node.m_id.ToString() : "undefined") + "\n");
                continue;
            }
            pickable.RefreshBounds();
        }
    }

    public override void SetAnchor(Vector3 position)
    {
        // Moves the item by the gap between position and the current anchor, so the bottom center
        // ends up at position.
        m_transform.position = position + m_transform.position - m_transform.TransformPoint(Bounds.Center) + Bounds.Extents.y * m_transform.up;
    }

    public override Vector3 GetAnchor()
    {
        return m_transform.TransformPoint(Bounds.Center) - Bounds.Extents.y * m_transform.up;
    }

    public override Vector3 GetLocalAnchor()
    {
        // E.g. center (0,1,0) with extents.y 1 gives a local anchor of (0,0,0).
        return Bounds.Center - Bounds.Extents.y * Vector3.up;
    }

    public override Vector3 GetCenter()
    {
        return m_transform.TransformPoint(Bounds.Center);
    }

    public override Vector3 GetLocalCenter()
    {
        return Bounds.Center;
    }

    public override Vector3 GetExtents()
    {
        return Bounds.Extents;
    }

    public override void Awake()
    {
        base.Awake();
        _bounds = new AABB(Vector3.zero, Vector3.zero);
        IsScalable = false;
    }

    public override void Start()
    {
        base.Start();
        // An item that is still not loaded by Start marks itself as loaded successfully.
        if (!m_isLoaded)
        {
            OnLoaded(true);
        }
    }

    public override void OnPostClone(Node sourceNode)
    {
        base.OnPostClone(sourceNode);
        AssembledItem assembledItem = sourceNode as AssembledItem;
        if (!(assembledItem != null))
        {
            Logger.LogError("OnPostClone: source node is undefined or not an AssembledItem!\n");
        }
        else
        {
            // The source's box is copied into an empty AABB. The clone's _boundsAreInit is not
            // changed, so while it is false the first Bounds read replaces this copy with a fresh
            // calculation.
            _bounds = new AABB();
            _bounds.Encapsulate(assembledItem._bounds);
        }
    }

    public override void CloneModel(ItemModel referenceModel)
    {
        if (!(referenceModel is AssembledItemModel))
        {
            Logger.LogWarning("Cloning model whose type is not AssembledItemModel\n");
        }

        // Built through the base-model constructor even when referenceModel is an
        // AssembledItemModel.
        Model = new AssembledItemModel(referenceModel);
    }

    public override bool CanHaveBlisterBehaviour => false;
}

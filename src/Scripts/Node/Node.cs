/*
 * Mirrors the Unity transform hierarchy with its own parent and child lists, and the Parent setter
 * keeps both in step. Visibility, deletion and ray cast flags are pushed to the NodeObject
 * components found under the node's transform, stopping at transforms that carry another live
 * node. Hierarchy bounds are built from the corners of active Pickables plus the children's cached
 * bounds. UpdateBounds then walks up to the root, while UpdateBoundsFull first walks down.
 * Destruction marks the whole subtree and unregisters it from the SceneManager before Unity
 * removes the objects. OnPostClone rebuilds a copied node's links, id and visual representation
 * from the node it was copied from.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using LORREDOR.Collision;
using LORREDOR.Displayer.Items;

/// <summary>
/// Scene graph node: id, hierarchy, visibility, deletion, group, visual representation and bounds.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/Node")]
public class Node : MonoBehaviour, IBoundedObject
{
    /// <summary>
    /// A typed null constant for call sites that pass or compare against no node.
    /// </summary>
    public static readonly Node Nothing = null;

    /// <summary>
    /// Scene unique id, -1 for the scene root.
    /// </summary>
    public int m_id = -1;

    /// <summary>
    /// Cached by Awake; the Transform getter fills it on demand if it is read earlier.
    /// </summary>
    protected Transform m_transform;
    /// <summary>
    /// Root of the visual asset, or null; DestroyAssetTransformGameobject destroys it and clears
    /// the field.
    /// </summary>
    protected Transform m_assetTransform;

    private Node m_parent;
    /// <summary>
    /// May hold destroyed entries (Unity null) and deleted nodes; AllChildren purges the destroyed
    /// ones, Children also filters the deleted ones.
    /// </summary>
    private List<Node> m_children = new List<Node>();
    private List<NodeObject> m_nodeObjects = new List<NodeObject>();
    /// <summary>
    /// Held by reference: Group stores the caller's list itself, so all members see one list.
    /// </summary>
    private List<NodeReference> m_groupNodeRefs = new List<NodeReference>();
    /// <summary>
    /// Created lazily by Reference; CopyTo hands it over and OnPostClone clears it so a copy gets
    /// its own.
    /// </summary>
    private NodeReference m_reference;
    private IVisualRepresentation m_visualRepresentation;
    private AABB m_hierarchyAABB = new AABB();
    /// <summary>
    /// Multicast delegate fired by every UpdateBounds call on this node.
    /// </summary>
    private Action<Node> m_onUpdateBoundsCallback;

    private bool m_isVisible = true;
    private bool m_isDeleted = false;
    /// <summary>
    /// Once set, GetLiveNode skips this node and DestroySelf returns early; only OnPostClone resets
    /// it.
    /// </summary>
    private bool m_isAboutToBeDestroyed = false;
    /// <summary>
    /// When true, RefreshVisibility passes false as the ray cast argument of SetVisibility.
    /// </summary>
    private bool m_ignoreRayCast = false;
    private bool m_isScalable = true;

    #region properties

    public Transform Transform
    {
        get
        {
            if (m_transform == null)
            {
                m_transform = transform;
            }
            return m_transform;
        }
    }

    public NodeReference Reference
    {
        get
        {
            if (m_reference == null)
            {
                m_reference = new NodeReference(this);
            }
            return m_reference;
        }
    }

    public Node Parent
    {
        get { return m_parent; }
        set
        {
            // Returns early only when the parent is unchanged and this node is really in its list.
            // DestroySelf and CopyTo can leave m_parent set without the list entry, and a repeated
            // assignment then relinks it.
            if (m_parent == value && (value == null || value.m_children.Contains(this)))
            {
                return;
            }

            if (m_parent != null)
            {
                // Leave the old parent's list before the field changes, otherwise the old parent
                // would keep a stale child.
                m_parent.m_children.Remove(this);
            }

            m_parent = value;

            if (m_parent != null)
            {
                // Guard against adding the same child twice.
                if (!m_parent.m_children.Contains(this))
                {
                    m_parent.m_children.Add(this);
                }
                // worldPositionStays true keeps the world pose when reparenting; the check skips a
                // redundant SetParent.
                if (Transform.parent != m_parent.Transform)
                {
                    Transform.SetParent(m_parent.Transform, true);
                }
            }
            else
            {
                // A null parent moves the transform to the scene root, again keeping its world
                // pose.
                Transform.SetParent(null, true);
            }
        }
    }

    /// <summary>
    /// Direct children that are not deleted.
    /// </summary>
    public List<Node> Children
    {
        get
        {
            // A new list each call, so callers may change it without touching m_children.
            List<Node> children = new List<Node>(m_children.Count);
            for (int i = 0; i < m_children.Count; i++)
            {
                Node child = m_children[i];
                if (child != null && !child.IsDeleted)
                {
                    children.Add(child);
                }
            }
            return children;
        }
    }

    /// <summary>
    /// Children already returns a fresh list, so this is the same value.
    /// </summary>
    public List<Node> ChildrenCopy { get { return Children; } }

    /// <summary>
    /// All direct children, deleted ones included.
    /// </summary>
    public List<Node> AllChildren
    {
        get
        {
            // Returns the internal list itself, so reparenting or destroying children while
            // iterating it changes it underneath; TransferChildrenTo and DestroyRecursively
            // iterate AllChildrenCopy for that reason.
            m_children.RemoveAll(child => child == null);
            return m_children;
        }
    }

    public List<Node> AllChildrenCopy { get { return new List<Node>(AllChildren); } }

    /// <summary>
    /// Builds a filtered list on each call; deleted children are not counted.
    /// </summary>
    public int ChildCount { get { return Children.Count; } }

    public bool IsInGroup { get { return m_groupNodeRefs.Count > 0; } }

    public List<NodeReference> GroupNodeRefs { get { return m_groupNodeRefs; } }

    public virtual bool IsVisible
    {
        get { return m_isVisible; }
        set
        {
            m_isVisible = value;
            RefreshVisibility();
        }
    }

    /// <summary>
    /// Number of visible nodes of the hierarchy, this one included.
    /// </summary>
    public int VisibilityCounter
    {
        get
        {
            // Counts this node only if visible and not deleted, but always recurses, so a hidden
            // parent with two visible children yields 2.
            int count = (m_isVisible && !m_isDeleted) ? 1 : 0;
            for (int i = 0; i < m_children.Count; i++)
            {
                if (m_children[i] != null)
                {
                    count += m_children[i].VisibilityCounter;
                }
            }
            return count;
        }
    }

    public virtual bool IsDeleted
    {
        get { return m_isDeleted; }
        set
        {
            // Deletion is a soft flag: the node stays in the hierarchy, but it is hidden and left
            // out of Children and bounds.
            m_isDeleted = value;
            RefreshVisibility();
        }
    }

    public bool IsAboutToBeDestroyed { get { return m_isAboutToBeDestroyed; } }

    public Transform AssetTransform
    {
        get { return m_assetTransform; }
        set
        {
            // Refreshes only this node's bounds; ancestors are not updated here.
            m_assetTransform = value;
            RefreshVisibility();
            UpdateBounds(true, false);
        }
    }

    public virtual Vector3 AssetLocalScale
    {
        // Vector3.one when there is no asset to read a scale from.
        get { return m_assetTransform != null ? m_assetTransform.localScale : Vector3.one; }
        set
        {
            if (m_assetTransform == null)
            {
                Logger.LogWarning("Unable to scale node : " + m_id + " as asset transform is undefined\n", this);
                return;
            }
            m_assetTransform.localScale = value;
            // Unlike the other setters, scaling also propagates bounds to the ancestors.
            UpdateBounds(true, true);
        }
    }

    public bool IsScalable
    {
        get { return m_isScalable; }
        // Only stored here and carried over by OnPostClone.
        set { m_isScalable = value; }
    }

    public IVisualRepresentation VisualRepresentation
    {
        get { return m_visualRepresentation; }
        set
        {
            m_visualRepresentation = value;
            // The asset follows the representation's Root; a null representation clears it without
            // destroying the old asset.
            m_assetTransform = value?.Root;
            RefreshVisibility();
            UpdateBounds(true, false);
        }
    }

    /// <summary>
    /// RefreshNodeObjects clears and refills this same list, so a held reference changes contents.
    /// </summary>
    public List<NodeObject> NodeObjects { get { return m_nodeObjects; } }

    /// <summary>
    /// World bounds of the node and its non deleted descendants, as of the last bounds update.
    /// </summary>
    public AABB HierarchyAABB
    {
        get
        {
            // Recomputed only when invalid; otherwise it is the cached result of the last
            // ComputeHierarchyAABB, even if the transforms have moved since.
            if (!m_hierarchyAABB.IsValid())
            {
                ComputeHierarchyAABB();
            }
            return m_hierarchyAABB;
        }
    }

    #endregion

    #region lifecycle

    public virtual void Awake()
    {
        m_transform = transform;
    }

    public virtual void Start()
    {
        // Links to the nearest ancestor node if nothing set a parent before Start, then collects
        // node objects.
        if (m_parent == null)
        {
            FindParent();
        }
        RefreshNodeObjects();
    }

    /// <summary>
    /// Gives the node its id (a new one when negative) and registers it in the scene.
    /// </summary>
    public void Init(int id)
    {
        SceneManager sceneManager = SceneManager.GetInstance();
        if (sceneManager != null)
        {
            // Unregister under the old id before it changes, so the scene manager keeps no stale
            // entry.
            sceneManager.UnregisterNode(this);
            if (id < 0)
            {
                // Only a negative id is replaced; without a scene manager Init(-1) leaves m_id at
                // -1.
                id = sceneManager.AllocateNodeId();
            }
        }

        m_id = id;

        if (sceneManager != null)
        {
            sceneManager.RegisterNode(this);
        }
    }

    /// <summary>
    /// Checks the given transform itself first, so passing a node's own transform returns that
    /// node; FindParent passes Transform.parent to skip itself.
    /// </summary>
    public static Node FindParentNode(Transform transform)
    {
        while (transform != null)
        {
            Node node = GetLiveNode(transform);
            if (node != null)
            {
                return node;
            }
            transform = transform.parent;
        }
        return null;
    }

    /// <summary>
    /// The node component of the transform that is not about to be destroyed.
    /// </summary>
    private static Node GetLiveNode(Transform transform)
    {
        // A transform may carry several Node components while CopyTo hands over state; the first
        // one not about to be destroyed wins.
        Node[] nodes = transform.GetComponents<Node>();
        for (int i = 0; i < nodes.Length; i++)
        {
            if (nodes[i] != null && !nodes[i].IsAboutToBeDestroyed)
            {
                return nodes[i];
            }
        }
        return null;
    }

    public void FindParent()
    {
        // If no ancestor node is found, the current parent is kept, not cleared.
        Node parent = FindParentNode(Transform.parent);
        if (parent != null)
        {
            Parent = parent;
        }
    }

    #endregion

    #region hierarchy

    /// <summary>
    /// Appends to the caller's list without clearing it. The filters apply to each child alone,
    /// while recursion still descends below filtered-out children.
    /// </summary>
    public void GetChildren(ref List<Node> children, bool recursive = false, bool includeDeleted = false, bool includeHidden = true)
    {
        List<Node> allChildren = AllChildren;
        for (int i = 0; i < allChildren.Count; i++)
        {
            Node child = allChildren[i];
            if ((includeDeleted || !child.IsDeleted) && (includeHidden || child.IsVisible))
            {
                children.Add(child);
            }
            if (recursive)
            {
                child.GetChildren(ref children, true, includeDeleted, includeHidden);
            }
        }
    }

    public void TransferChildrenTo(Node node)
    {
        // Iterates a copy because each Parent assignment removes the child from m_children;
        // deleted children move too, and a null target sends them to the scene root.
        List<Node> children = AllChildrenCopy;
        for (int i = 0; i < children.Count; i++)
        {
            children[i].Parent = node;
        }
    }

    /// <summary>
    /// Puts the node's pivot at the bottom center of its children: either the node moves and the children stay,
    /// or the node stays and the children move.
    /// </summary>
    public void RecenterChildren(bool keepChildrenAbsPositions)
    {
        // Only non deleted children shape the pivot.
        List<Node> children = Children;
        if (children.Count == 0)
        {
            return;
        }

        AABB localBounds = new AABB();
        for (int i = 0; i < children.Count; i++)
        {
            // Each child's bounds are taken relative to this node's transform, matching the
            // TransformPoint of the pivot below.
            Bounds childBounds = LORREDOR.Utils.MiscUtils.GetHierarchicalBounds(children[i].Transform, Transform, false);
            localBounds.Encapsulate(new AABB(childBounds));
        }

        Vector3 center = localBounds.Center;
        // Bottom center of the box: with center (2,3,0) and y extent 1, the pivot is (2,2,0).
        Vector3 localPivot = new Vector3(center.x, center.y - localBounds.Extents.y, center.z);

        if (keepChildrenAbsPositions)
        {
            // World poses are saved because moving this node drags its children along; they are
            // restored afterwards.
            List<Vector3> positions = new List<Vector3>(children.Count);
            List<Quaternion> rotations = new List<Quaternion>(children.Count);
            for (int i = 0; i < children.Count; i++)
            {
                positions.Add(children[i].Transform.position);
                rotations.Add(children[i].Transform.rotation);
            }

            // Only the node's position moves; its rotation and scale stay.
            Transform.position = Transform.TransformPoint(localPivot);

            for (int i = 0; i < children.Count; i++)
            {
                children[i].Transform.SetPositionAndRotation(positions[i], rotations[i]);
            }
        }
        else
        {
            for (int i = 0; i < children.Count; i++)
            {
                // Local positions live in this node's space, so subtracting the pivot puts it at
                // the origin: with pivot (2,2,0), a child at (3,2,0) moves to (1,0,0).
                children[i].Transform.localPosition -= localPivot;
            }
        }

        UpdateBoundsFull();
    }

    public void GetItemsCountRecursive(ref int count, bool countDeleted, bool onlyVisible, bool countSelf)
    {
        // Only nodes of type Item count. Children are always visited with countSelf true,
        // including those below deleted or hidden nodes.
        if (countSelf && this is Item && (countDeleted || !IsDeleted) && (!onlyVisible || IsVisible))
        {
            count++;
        }

        List<Node> allChildren = AllChildren;
        for (int i = 0; i < allChildren.Count; i++)
        {
            allChildren[i].GetItemsCountRecursive(ref count, countDeleted, onlyVisible, true);
        }
    }

    #endregion

    #region grouping

    /// <summary>
    /// Joins the group: the list is shared by all the nodes of the group.
    /// </summary>
    public void Group(List<NodeReference> groupNodeRefs)
    {
        // Null yields a fresh empty list.
        m_groupNodeRefs = groupNodeRefs ?? new List<NodeReference>();
    }

    public void Ungroup()
    {
        // A new list replaces the shared one, so the other members' list is left as it was.
        m_groupNodeRefs = new List<NodeReference>();
    }

    #endregion

    #region visibility and destruction

    /// <summary>
    /// Applies visibility, deletion and ray cast state to the node objects.
    /// </summary>
    public void RefreshVisibility()
    {
        // Recollects the node objects on each call, so objects added since Start are covered too.
        RefreshNodeObjects();
        bool visible = m_isVisible && !m_isDeleted;
        for (int i = 0; i < m_nodeObjects.Count; i++)
        {
            // The first argument enables ray casts, the second shows the object; deleted nodes are
            // always hidden.
            m_nodeObjects[i].SetVisibility(!m_ignoreRayCast, visible);
        }
    }

    public void IgnoreRayCastInternal(bool ignore)
    {
        m_ignoreRayCast = ignore;
        RefreshVisibility();
    }

    /// <summary>
    /// While manipulated, the node (and its children) is ignored by ray casts.
    /// </summary>
    public void SetManipulationMode(bool isManipulated, bool recursive)
    {
        IgnoreRayCastInternal(isManipulated);
        if (recursive)
        {
            // Recurses into deleted children as well.
            List<Node> allChildren = AllChildren;
            for (int i = 0; i < allChildren.Count; i++)
            {
                allChildren[i].SetManipulationMode(isManipulated, true);
            }
        }
    }

    public void DestroySelf(bool immediate = false)
    {
        // Makes repeated calls harmless.
        if (m_isAboutToBeDestroyed)
        {
            return;
        }

        // Unity's Destroy only takes effect later in the frame, so the flag and the unregistration
        // make the subtree invisible to GetLiveNode and the scene manager straight away.
        MarkAboutToBeDestroyed(this);

        if (m_parent != null)
        {
            // The parent's list drops this node, but m_parent itself is kept.
            m_parent.m_children.Remove(this);
        }

        DestroyAssetTransformGameobject(immediate);

        if (immediate)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void DestroyRecursively(bool immediate = false)
    {
        // Depth first over a copy: each child's DestroySelf removes it from m_children, and
        // children go before this node.
        List<Node> children = AllChildrenCopy;
        for (int i = 0; i < children.Count; i++)
        {
            children[i].DestroyRecursively(immediate);
        }
        DestroySelf(immediate);
    }

    /// <summary>
    /// Destroys this component only, the game object stays (another node component may have taken it over).
    /// </summary>
    public void DestroyComponent(bool unregisterNode, bool immediate)
    {
        // Marks only this component; its children are not marked, unregistered or reparented here,
        // since CopyTo is what moves them to another component.
        m_isAboutToBeDestroyed = true;

        // Subclass hook, called before unregistration and removal from the parent.
        OnDestroyComponent();

        if (unregisterNode)
        {
            SceneManager sceneManager = SceneManager.GetInstance();
            if (sceneManager != null)
            {
                sceneManager.UnregisterNode(this);
            }
        }

        if (m_parent != null)
        {
            m_parent.m_children.Remove(this);
        }

        if (immediate)
        {
            DestroyImmediate(this);
        }
        else
        {
            Destroy(this);
        }
    }

    protected virtual void OnDestroyComponent()
    {
    }

    /// <summary>
    /// The field is cleared afterwards, so a second call does nothing; m_visualRepresentation is
    /// not cleared.
    /// </summary>
    public virtual void DestroyAssetTransformGameobject(bool immediate = false)
    {
        if (m_assetTransform == null)
        {
            return;
        }

        if (immediate)
        {
            DestroyImmediate(m_assetTransform.gameObject);
        }
        else
        {
            Destroy(m_assetTransform.gameObject);
        }
        m_assetTransform = null;
    }

    /// <summary>
    /// Walks AllChildren, so deleted descendants are marked and unregistered too.
    /// </summary>
    private static void MarkAboutToBeDestroyed(Node node)
    {
        node.m_isAboutToBeDestroyed = true;

        SceneManager sceneManager = SceneManager.GetInstance();
        if (sceneManager != null)
        {
            sceneManager.UnregisterNode(node);
        }

        List<Node> children = node.AllChildren;
        for (int i = 0; i < children.Count; i++)
        {
            MarkAboutToBeDestroyed(children[i]);
        }
    }

    #endregion

    #region variants

    public virtual void SetNextVariant(Action onDone)
    {
        // Without a representation it returns and onDone is never invoked.
        if (m_visualRepresentation == null)
        {
            return;
        }
        m_visualRepresentation.SetNext();
        RefreshVisibility();
        // Full update, because the new variant can change geometry anywhere below this node.
        UpdateBoundsFull();
        onDone?.Invoke();
    }

    public virtual void SetPreviousVariant(Action onDone)
    {
        if (m_visualRepresentation == null)
        {
            return;
        }
        // Mirror of SetNextVariant, stepping backwards.
        m_visualRepresentation.SetPrevious();
        RefreshVisibility();
        UpdateBoundsFull();
        onDone?.Invoke();
    }

    #endregion

    #region node objects

    public NodeObject GetFirstVisibleNodeObjectInLayer(int layerMask)
    {
        for (int i = 0; i < m_nodeObjects.Count; i++)
        {
            NodeObject nodeObject = m_nodeObjects[i];
            // Tests the bit of the object's layer: layer 8 matches a mask containing 256 (1 << 8).
            // It checks IsActive, not the node's flags, and reads the list without refreshing it.
            if (nodeObject != null && nodeObject.IsActive && ((1 << nodeObject.gameObject.layer) & layerMask) != 0)
            {
                return nodeObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Collects the node objects below the node that belong to no child node.
    /// </summary>
    private void RefreshNodeObjects()
    {
        // Cleared first, so objects no longer under the node are dropped.
        m_nodeObjects.Clear();
        CollectNodeObjects(Transform);
    }

    private void CollectNodeObjects(Transform current)
    {
        NodeObject[] nodeObjects = current.GetComponents<NodeObject>();
        for (int i = 0; i < nodeObjects.Length; i++)
        {
            // Claims each found object for this node.
            nodeObjects[i].Node = this;
            m_nodeObjects.Add(nodeObjects[i]);
        }

        for (int i = 0; i < current.childCount; i++)
        {
            Transform child = current.GetChild(i);
            // Descent stops at transforms with a live node, whose objects belong to that child;
            // transforms whose nodes are about to be destroyed are still walked and their objects
            // reclaimed.
            if (GetLiveNode(child) == null)
            {
                CollectNodeObjects(child);
            }
        }
    }

    #endregion

    #region bounds

    public virtual Vector3 GetAnchor()
    {
        // Default anchor and center are the transform position, with zero local offsets and zero
        // extents.
        return Transform.position;
    }

    public virtual void SetAnchor(Vector3 position)
    {
        Transform.position = position;
    }

    public virtual Vector3 GetLocalAnchor()
    {
        return Vector3.zero;
    }

    public virtual Vector3 GetCenter()
    {
        return Transform.position;
    }

    public virtual Vector3 GetLocalCenter()
    {
        return Vector3.zero;
    }

    public virtual Vector3 GetExtents()
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Recomputes the hierarchy bounds of the node, optionally after its pickables' bounds, then of its ancestors.
    /// </summary>
    public void UpdateBounds(bool refreshPickables = true, bool updateParents = true)
    {
        if (refreshPickables)
        {
            // Pickable bounds are refreshed before they are read by ComputeHierarchyAABB.
            RefreshNodeObjects();
            for (int i = 0; i < m_nodeObjects.Count; i++)
            {
                Pickable pickable = m_nodeObjects[i] as Pickable;
                if (pickable != null)
                {
                    pickable.RefreshBounds();
                }
            }
        }

        ComputeHierarchyAABB();

        // Fires for every node recomputed, ancestors included when walking up.
        m_onUpdateBoundsCallback?.Invoke(this);

        if (updateParents && m_parent != null)
        {
            // Ancestors skip refreshing pickables, since only a child's bounds changed; the
            // recursion goes up to the root.
            m_parent.UpdateBounds(false, true);
        }
    }

    /// <summary>
    /// Recomputes the bounds of the whole hierarchy below the node, then of its ancestors.
    /// </summary>
    public void UpdateBoundsFull()
    {
        // Descendants first, so each node combines children that are already recomputed, then the
        // ancestors.
        UpdateBoundsDownward();
        if (m_parent != null)
        {
            m_parent.UpdateBounds(false, true);
        }
    }

    private void UpdateBoundsDownward()
    {
        List<Node> allChildren = AllChildren;
        for (int i = 0; i < allChildren.Count; i++)
        {
            allChildren[i].UpdateBoundsDownward();
        }
        UpdateBounds(true, false);
    }

    private void ComputeHierarchyAABB()
    {
        m_hierarchyAABB.Reset();

        // A deleted node adds no pickable corners, yet its non deleted children below are still
        // encapsulated.
        if (!m_isDeleted)
        {
            Transform nodeTransform = Transform;
            for (int i = 0; i < m_nodeObjects.Count; i++)
            {
                Pickable pickable = m_nodeObjects[i] as Pickable;
                if (pickable == null || !pickable.IsActive)
                {
                    continue;
                }

                Vector3 center = pickable.GetLocalCenter();
                Vector3 extents = pickable.GetExtents();
                // Bits 0, 1 and 2 of the corner index choose the sign on x, y and z: corner 5
                // (binary 101) is (+x, -y, +z). Transforming all 8 corners keeps the world box
                // enclosing a rotated or scaled shape.
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 p = new Vector3(
                        center.x + ((corner & 1) == 0 ? -extents.x : extents.x),
                        center.y + ((corner & 2) == 0 ? -extents.y : extents.y),
                        center.z + ((corner & 4) == 0 ? -extents.z : extents.z));
                    m_hierarchyAABB.Encapsulate(nodeTransform.TransformPoint(p));
                }
            }
        }

        List<Node> allChildren = AllChildren;
        for (int i = 0; i < allChildren.Count; i++)
        {
            if (!allChildren[i].IsDeleted)
            {
                // A child's cached box is used unless it is invalid, in which case it is
                // recomputed.
                m_hierarchyAABB.Encapsulate(allChildren[i].HierarchyAABB);
            }
        }
    }

    public void AddOnUpdateBoundsCallback(Action<Node> callback)
    {
        // A delegate added twice is invoked twice and must be removed twice.
        m_onUpdateBoundsCallback += callback;
    }

    public void RemoveOnUpdateBoundsCallback(Action<Node> callback)
    {
        m_onUpdateBoundsCallback -= callback;
    }

    #endregion

    #region clone and copy

    public virtual void OnPreClone()
    {
    }

    /// <summary>
    /// Called on each node copied by instantiating the reference node's hierarchy, parents first:
    /// the copy gets a new id, its parent and its own visual representation.
    /// </summary>
    public virtual void OnPostClone(Node referenceNode)
    {
        // Clears the runtime links so the copy shares no parent, children, group list, reference
        // or callbacks with the reference node.
        m_transform = transform;
        m_parent = null;
        m_children = new List<Node>();
        m_groupNodeRefs = new List<NodeReference>();
        m_reference = null;
        m_onUpdateBoundsCallback = null;
        m_isAboutToBeDestroyed = false;
        m_ignoreRayCast = false;

        // With a null reference the flags keep whatever values the copy already has.
        if (referenceNode != null)
        {
            m_isVisible = referenceNode.m_isVisible;
            m_isDeleted = referenceNode.m_isDeleted;
            m_isScalable = referenceNode.m_isScalable;
            // Maps the reference's asset to the transform at the same child-index path under this
            // node.
            m_assetTransform = FindCopy(referenceNode.Transform, referenceNode.m_assetTransform);
            m_visualRepresentation = null;
            if (referenceNode.m_visualRepresentation != null)
            {
                CloneVisualRepresentation(referenceNode);
            }
        }

        // Registers the copy under a newly allocated id.
        Init(-1);

        // A copy with no parent transform takes the reference's parent; a nested copy finds its
        // parent through the transform hierarchy, which its already-processed parent makes
        // available.
        if (Transform.parent == null && referenceNode != null)
        {
            Parent = referenceNode.Parent;
        }
        else
        {
            FindParent();
        }


        RefreshVisibility();
        // Only this node's bounds; ancestors are not updated.
        UpdateBounds(true, false);
    }

    /// <summary>
    /// Hands this node's state over to another node component of the same game object.
    /// </summary>
    public virtual void CopyTo(Node node)
    {
        // Null or self would clear or corrupt the handed-over state, so both return.
        if (node == null || node == this)
        {
            return;
        }

        // Transform, asset, representation and group list are shared by reference, not duplicated.
        node.m_transform = Transform;
        node.m_assetTransform = m_assetTransform;
        node.m_visualRepresentation = m_visualRepresentation;
        node.m_isVisible = m_isVisible;
        node.m_isDeleted = m_isDeleted;
        node.m_ignoreRayCast = m_ignoreRayCast;
        node.m_groupNodeRefs = m_groupNodeRefs;
        // The reference moves only if one was created, so the target keeps its own otherwise.
        if (m_reference != null)
        {
            node.m_reference = m_reference;
        }

        if (m_parent != null)
        {
            // The index is taken first so the new component takes this node's slot: [a, this, b]
            // becomes [a, node, b]. If node is already listed, this node's entry is removed
            // instead.
            int index = m_parent.m_children.IndexOf(this);
            // Drop the target's link to a different previous parent.
            if (node.m_parent != null && node.m_parent != m_parent)
            {
                node.m_parent.m_children.Remove(node);
            }
            node.m_parent = m_parent;
            if (!m_parent.m_children.Contains(node))
            {
                if (index >= 0)
                {
                    m_parent.m_children[index] = node;
                }
                else
                {
                    m_parent.m_children.Add(node);
                }
            }
            else if (index >= 0)
            {
                m_parent.m_children.RemoveAt(index);
            }
        }

        // Each child is relinked to the target, and the cleared list leaves this component owning
        // none.
        for (int i = 0; i < m_children.Count; i++)
        {
            Node child = m_children[i];
            if (child != null && child != node)
            {
                child.m_parent = node;
                if (!node.m_children.Contains(child))
                {
                    node.m_children.Add(child);
                }
            }
        }
        m_children.Clear();

        node.RefreshVisibility();
        node.UpdateBounds(true, false);
    }

    private void CloneVisualRepresentation(Node referenceNode)
    {
        IVisualRepresentation source = referenceNode.m_visualRepresentation;
        Transform sourceRoot = source.Root;

        // The source root was copied with the hierarchy; that duplicate is destroyed at once and a
        // fresh representation replaces it.
        Transform copiedRoot = FindCopy(referenceNode.Transform, sourceRoot);
        if (copiedRoot != null)
        {
            DestroyImmediate(copiedRoot.gameObject);
        }

        VisualRepresentation copy = new VisualRepresentation(source);
        // Local poses of the variants are copied index by index into the new representation.
        CopyLocalPoses(source.Laid, copy.Laid);
        CopyLocalPoses(source.Hanging, copy.Hanging);
        CopyLocalPoses(source.Mannequin, copy.Mannequin);
        // Parented without keeping world pose, then given the source root's local pose.
        copy.Root.SetParent(Transform, false);
        if (sourceRoot != null)
        {
            copy.Root.localPosition = sourceRoot.localPosition;
            copy.Root.localRotation = sourceRoot.localRotation;
            copy.Root.localScale = sourceRoot.localScale;
        }
        if (source.CurrentVariant != null)
        {
            // Reselects the source's current shape and variant by id.
            copy.Set(source.CurrentShape, source.CurrentVariant.Id);
        }

        m_visualRepresentation = copy;
        m_assetTransform = copy.Root;
    }

    private static void CopyLocalPoses(IReadOnlyList<IVariant> sources, IReadOnlyList<IVariant> copies)
    {
        // Pairs entries up to the shorter list and skips pairs that are the same transform.
        for (int i = 0; i < sources.Count && i < copies.Count; i++)
        {
            Transform source = sources[i].Transform;
            Transform copy = copies[i].Transform;
            if (source != null && copy != null && copy != source)
            {
                copy.localPosition = source.localPosition;
                copy.localRotation = source.localRotation;
                copy.localScale = source.localScale;
            }
        }
    }

    /// <summary>
    /// The transform of this node's hierarchy at the same place as the given one in the reference's hierarchy.
    /// </summary>
    private Transform FindCopy(Transform referenceRoot, Transform referenceTransform)
    {
        if (referenceTransform == null)
        {
            return null;
        }

        // Sibling indices from referenceRoot down: an asset at child 2, then its child 0, gives
        // path [2, 0].
        List<int> path = new List<int>();
        Transform current = referenceTransform;
        while (current != referenceRoot)
        {
            // Reaching the scene root without meeting referenceRoot means the transform is not
            // under it.
            if (current == null || current.parent == null)
            {
                return null;
            }
            Transform parent = current.parent;
            int index = -1;
            for (int i = 0; i < parent.childCount; i++)
            {
                if (parent.GetChild(i) == current)
                {
                    index = i;
                    break;
                }
            }
            // Insert at 0 keeps the path in root-first order.
            path.Insert(0, index);
            current = parent;
        }

        Transform copy = Transform;
        for (int i = 0; i < path.Count; i++)
        {
            // A missing index (-1) or one past the child count means the copy's hierarchy differs,
            // so null is returned.
            if (path[i] < 0 || path[i] >= copy.childCount)
            {
                return null;
            }
            copy = copy.GetChild(path[i]);
        }
        return copy;
    }

    #endregion
}

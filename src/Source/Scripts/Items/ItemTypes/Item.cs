using LORREDOR.Displayer.Items;

using System;
using System.Collections.Generic;

using UnityEngine;

using MathUtils = LORREDOR.Utils.MathUtils;
using MiscUtils = LORREDOR.Utils.MiscUtils;
using ModelItemModel = LORREDOR.Displayer.Items.Model.ItemModel;
using ModelMultiShapeItemModel = LORREDOR.Displayer.Items.Model.MultiShapeItemModel;

/// <summary>
/// Item base class
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/Items/Item")]
public class Item : DragableNode
{
    #region members

    /// <summary>
    /// Is item loaded.
    /// </summary>
    protected bool m_isLoaded;

    /// <summary>
    /// The item data model.
    /// </summary>
    private ModelItemModel m_model;

    /// <summary>
    /// Cache drop snap type during drag operation
    /// </summary>
    private DropSnapType m_onDragBeginDropType;

    // Unique references to manager objects.
    /// <summary>
    /// Unique ManipulationManager reference for all items.
    /// </summary>
    protected static ManipulationsManager m_manipulationManager = null;
    /// <summary>
    /// Unique SceneManager reference for all items.
    /// </summary>
    protected static SceneManager m_sceneManager = null;

    #endregion

    #region properties
    /// <summary>
    /// Gets or sets the item data model.
    /// </summary>
    /// <value>The item data model.</value>
    public ModelItemModel Model
    {
        get
        {
            return m_model;
        }
        set
        {
            // Assign first: the IsVisible and IsDeleted setters below write through m_model. A
            // null value leaves the item's flags untouched.
            m_model = value;
            if (m_model != null)
            {
                // Back-reference, so the model always points at the item that last took it.
                m_model.Item = this;
                // Cache IsVisible
                // This is to workaround the fact that IsVisible cannot be
                // updated without an active handler which is only available in MonoBehaviour
                IsVisible = m_model.IsVisible;

                // to guard against case where the "set" function has been overridden without call to base
                if (m_model.IsDeleted != IsDeleted)
                {
                    // The IsDeleted setter also adds or removes this transform in the library
                    // entry's NonDeletedReferences.
                    IsDeleted = m_model.IsDeleted;
                }
            }
        }
    }

    /// <summary>
    /// Can the item host Blister behavior?
    /// Default prohibits it.
    /// </summary>
    public virtual bool CanHaveBlisterBehaviour 
    {
        get 
        {
            // Items without a library entry or catalog type allow blister behaviour; otherwise the
            // types listed in NoHookOption forbid it.
            if (Model.LibEntry?.CatalogItem.Type == null)
                return true;
            
            return !ItemTypes.GetInstance().NoHookOption.Contains(Model.LibEntry.CatalogItem.Type);
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is loaded.
    /// </summary>
    /// <value><c>true</c> if this instance is loaded; otherwise, <c>false</c>.</value>
    public bool IsLoaded
    {
        get
        {
            return m_isLoaded;
        }
    }

    /// <summary>
    /// Handles Deletion
    /// 
    /// The item model needs to take note of deletion state as well.
    /// See also <see cref="LORREDOR.Displayer.Items.Model.GuidelineItemModel"/>
    /// </summary>
    public override bool IsDeleted
    {
        get
        {
            return base.IsDeleted;
        }
        set
        {
            if (m_model.LibEntry != null)
            {
                if (value)
                {
                    m_model.LibEntry.NonDeletedReferences.Remove(this.transform);
                }
                else
                {
                    m_model.LibEntry.NonDeletedReferences.Add(this.transform);
                }
            }

            // Requires m_model to be set; the Model setter only calls this when it is non-null.
            base.IsDeleted = value;
            m_model.IsDeleted = value;
        }
    }

    /// <summary>
    /// Compute the node axis snap local offset
    /// </summary>
    public Vector3 AxisSnapAnchorOffset
    {
        get
        {
            // Zero when there are no node objects or blister behaviour is not allowed.
            if (NodeObjects.Count == 0 || !this.CanHaveBlisterBehaviour)
            {
                return Vector3.zero;
            }

            // Note: VisualRepresentation==null indicates that we are a dummy item and so shouldn't give an offset.
            //       The normal Anchor offset mustn't have been set yet.
            //       The Axis offset will normally be computed from the normal anchor offset.
            Vector3 nodeSnapAxisLocalOffset = Vector3.zero;
            if (this.VisualRepresentation?.CurrentVariant != null)
            {
                // We can correctly apply the axis snap offset as we have the current pickable.
                nodeSnapAxisLocalOffset =
                    this.VisualRepresentation.CurrentVariant.Pickables[0].GetAxisSnapLocalOffset();
            }
            else if (NodeObjects[0] is Pickable pickable)
            {
                // We are a dummy item so assume that Pickable[0] is representative...
                nodeSnapAxisLocalOffset = pickable.GetAxisSnapLocalOffset();
            }

            // Returned with the transform's rotation and scale applied but without its position.
            return this.Transform.TransformDirection(nodeSnapAxisLocalOffset);
        }
    }

    /// <summary>
    /// Gets/Sets for Visible
    /// </summary>
    public override bool IsVisible
    {
        get
        {
            return base.IsVisible;
        }
        set
        {
            base.IsVisible = value;
            m_model.IsVisible = value;
        }
    }

    #endregion

    /// <summary>
    /// Gets a value indicating whether this <see cref="G2dItem"/> is g2d.
    /// </summary>
    /// <returns><c>true</c> if this instance is g2d; otherwise, <c>false</c>.</returns>
    public bool IsG2d()
    {
        return this is G2dItem;
    }

    /// <summary>
    /// Unity Awake function
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        // The manager is fetched only when a GuidelineManager exists; otherwise it stays null and
        // selection registration does nothing. Both references are static, so the first Awake
        // fills them for all items.
        if ((GuidelineManager.GetInstance() != null) && (m_manipulationManager == null))
        {
            m_manipulationManager = ManipulationsManager.GetInstance();
        }

        if (m_sceneManager == null)
        {
            m_sceneManager = SceneManager.GetInstance();
        }
    }

    /// <summary>
    /// Initialise an Item.
    /// </summary>
    /// <param name="id">The id of the item as provided in the JSON.
    ///
    /// Negative values are used for special JSON-less item types.</param>
    /// <param name="itemModel">Item model containing data to init itself.</param>
    public virtual void Init(int id, ModelItemModel itemModel)
    {
        // Returns before Init(id), leaving the item uninitialised; subclasses calling base then
        // see a null model.
        if (itemModel == null)
        {
            Logger.LogError("Unable to init Item as data model is undefined!\n");
            return;
        }
        Init(id);
        Model = itemModel;
    }

    /// <summary>
    /// Called after a clone operation is done.
    /// </summary>
    /// <param name="referenceNode">Reference pickable.</param>
    public override void OnPostClone(Node referenceNode)
    {
        base.OnPostClone(referenceNode);

        // bind to existing model
        Item refItem = referenceNode as Item;
        if (refItem != null)
        {
            // CloneModel is virtual, so each subclass builds a copy of its own model type instead
            // of sharing the reference's.
            this.CloneModel(refItem.m_model);
            // The clone inherits the loaded flag, so a later OnLoaded call on it logs the warning
            // below.
            m_isLoaded = refItem.m_isLoaded;
        }

        // Add references.
        m_model.LibEntry?.AddReference(this.transform);
    }

    /// <summary>
    /// Clones the model.
    /// </summary>
    /// <param name="referenceModel">Reference model.</param>
    public virtual void CloneModel(ModelItemModel referenceModel)
    {
        this.Model = new ModelItemModel(referenceModel);
    }

    /// <summary>
    /// Event when item is Loaded.
    /// </summary>
    public event Action<Item, bool> Loaded;

    /// <summary>
    /// Called when an is loaded.
    /// </summary>
    /// <param name="success">If set to <c>true</c> success.</param>
    public virtual void OnLoaded(bool success)
    {
        // Only warns; the offset, notification and event still run again.
        if (m_isLoaded)
        {
            Logger.LogWarning("Calling OnLoaded again! " + name, this, Logger.DebugMask.Misc);
        }

        // Skipped while any scene is loading, so positions restored during loading are not
        // shifted.
        if (success && !SceneManager.GetInstance().IsLoadingAnyScene && (m_model.DropSnapType == DropSnapType.Axis))
        {
            ApplyAxisSnapLocalOffset();
        }

        // Set before notifying, so the scene manager and Loaded handlers see IsLoaded as true.
        m_isLoaded = true;

        m_sceneManager.OnItemLoaded(this, success);

        Loaded?.Invoke(this, success);
    }

    /// <summary>
    /// Copy the object to another.
    /// </summary>
    /// <param name="node">Node to copy/configure from the current Item instance.</param>
    public override void CopyTo(Node node)
    {
        base.CopyTo(node);

        Item item = node as Item;

        if (item != null)
        {
            // Shares the same model instance rather than copying it, and the setter moves the
            // model's Item back-reference to the target.
            item.Model = m_model;
        }
    }

    /// <summary>
    /// Refreshes the up axis.
    /// </summary>
    /// <param name="rotateChildrenAxis">If set to <c>true</c> rotate children axis.</param>
    public void RefreshUpAxis(bool rotateChildrenAxis = false)
    {
        // Reapplying the stored mapping first resets Root, because the stored mapping is the one
        // checked in SetUpAxis.
        SetUpAxis(m_model.UpAxisMapping, rotateChildrenAxis, true);
    }

    /// <summary>
    /// Sets the axis to the given abstract UpAxisMapping.
    /// </summary>
    /// <param name="upAxisMapping">Up axis to set.</param>
    /// <param name="rotateChildrenAxis">If set to <c>true</c> rotate children axis.</param>
    /// <param name="updateModel">If set to <c>true</c> update model.</param>
    public void SetUpAxis(UpAxisMapping upAxisMapping, bool rotateChildrenAxis = false, bool updateModel = true)
    {
        if (this.VisualRepresentation?.Root == null)
        {
            // Do nothing for items without visual representation....
            return;
        }

        // necessary children transforms initial position for duplicate management
        List<Node> allChildren = this.AllChildren;
        // Children positions are taken in Root's local space before Root is re-oriented, so they
        // can be replayed relative to the new orientation.
        List<Vector3> localPositions = new List<Vector3>();
        for (int i = 0; i < allChildren.Count; i++)
        {
            Node childNode = allChildren[i];
            localPositions.Add(this.VisualRepresentation.Root.InverseTransformPoint(childNode.Transform.position));
        }

        // (re)orientate to up axis
        Vector3 currentFwd = this.VisualRepresentation.Root.right;
        Vector3 currentUp = this.VisualRepresentation.Root.up;

        // Undoes a previous non-Up mapping so rotations and shifts don't accumulate; an Up item
        // keeps its current local pose.
        if (m_model.UpAxisMapping != UpAxisMapping.Up)
        {
            VisualRepresentation.Root.localPosition = Vector3.zero;
            VisualRepresentation.Root.localRotation = Quaternion.identity;
        }

        if (upAxisMapping != UpAxisMapping.Up)
        {
            Vector3 currentAxis = m_transform.up;
            // Compute unrotated hierarchical local bounds
            Bounds bounds =
               LORREDOR.Utils.MiscUtils.GetHierarchicalBounds(VisualRepresentation.Root, VisualRepresentation.Root, true);

            // initial bottom face bottom center position
            Vector3 center = bounds.center;
            Vector3 halfSize = bounds.extents;
            // Example: center (0,0.5,0), extents y 0.5, axis up (0,1,0) gives bottom center
            // (0,0,0).
            Vector3 initialBottomCenter = center - halfSize.y * currentAxis;

            // rotate children according to up axis change
            float faceOffset = 0;
            // faceOffset is the half extent that becomes the new height. Example: extents
            // (1,0.5,0.5) and Right gives faceOffset 1, final bottom (0,-0.5,0) and a shift of
            // (0,0.5,0). Unlisted values leave faceOffset at 0.
            switch (upAxisMapping)
            {
                case UpAxisMapping.Bottom:
                    VisualRepresentation.Root.RotateAround(center, VisualRepresentation.Root.right, 180);
                    faceOffset = halfSize.y;
                    break;

                case UpAxisMapping.BottomFacingForward:
                    VisualRepresentation.Root.RotateAround(center, VisualRepresentation.Root.right, 180);
                    VisualRepresentation.Root.RotateAround(center, VisualRepresentation.Root.up, 180);
                    faceOffset = halfSize.y;
                    break;

                case UpAxisMapping.Right:
                    VisualRepresentation.Root.RotateAround(center, VisualRepresentation.Root.forward, 90);
                    faceOffset = halfSize.x;
                    break;

                case UpAxisMapping.Left:
                    VisualRepresentation.Root.RotateAround(center, VisualRepresentation.Root.forward, -90);
                    faceOffset = halfSize.x;
                    break;

                case UpAxisMapping.Backward:
                    VisualRepresentation.Root.RotateAround(center, VisualRepresentation.Root.right, 90);
                    faceOffset = halfSize.z;
                    break;

                case UpAxisMapping.Forward:
                    VisualRepresentation.Root.RotateAround(center, VisualRepresentation.Root.right, -90);
                    faceOffset = halfSize.z;
                    break;
            }

            // final bottom face bottom center position
            Vector3 finalBottomCenter = center - faceOffset * currentAxis;

            // apply center position correction
            Vector3 localShift = initialBottomCenter - finalBottomCenter;

            MultiShapeItem multiShapeItem = this as MultiShapeItem;
            if (multiShapeItem != null && multiShapeItem.VisualRepresentation.CurrentShape == ShapeType.HANGING)
            {
                // Hanging multi-shape items take the shift in the opposite direction.
                localShift = -localShift;
            }

            VisualRepresentation.Root.Translate(localShift);
        }

        // rotate children if necessary
        if (rotateChildrenAxis)
        {
            Quaternion upRotation = Quaternion.FromToRotation(currentUp, VisualRepresentation.Root.up);
            // FromToRotation has no unique axis for nearly opposite vectors, so a 180° turn about
            // the old forward is used instead.
            if (Vector3.Dot(currentUp, VisualRepresentation.Root.up) < -1 + MathUtils.dotEpsilon)
            {
                upRotation = Quaternion.AngleAxis(180, currentFwd);
            }

            // Rotates the forward vector by upRotation as q * v * q⁻¹ on a pure quaternion.
            Quaternion rotatedFwd = new Quaternion(currentFwd.x, currentFwd.y, currentFwd.z, 0);
            rotatedFwd = upRotation * rotatedFwd * Quaternion.Inverse(upRotation);
            currentFwd = new Vector3(rotatedFwd.x, rotatedFwd.y, rotatedFwd.z);

            // Aligns the rotated forward with Root's new right; near-opposite vectors again get an
            // explicit 180° turn, this time about the new up.
            Quaternion fwdRotation = Quaternion.FromToRotation(currentFwd, VisualRepresentation.Root.right);
            if (Vector3.Dot(currentFwd, VisualRepresentation.Root.right) < -1 + MathUtils.dotEpsilon)
            {
                fwdRotation = Quaternion.AngleAxis(180, VisualRepresentation.Root.up);
            }

            for (int i = 0; i < allChildren.Count; i++)
            {
                Node childNode = allChildren[i];

                // The up rotation is applied before the forward rotation, matching the order in
                // which they were computed.
                childNode.Transform.rotation = upRotation * childNode.Transform.rotation;
                childNode.Transform.rotation = fwdRotation * childNode.Transform.rotation;

                // Children are placed back at their recorded Root-local positions, so they follow
                // Root's new pose.
                childNode.Transform.position =
                    VisualRepresentation.Root.TransformPoint(localPositions[i]);
            }
        }
        // Don't update position offset for G2d if not rotating children axis.
        // This enables dynamically created items to be left-aligned without starting right-aligned,
        // and it also lets the JSON be used to specify the offset if desired.
        else if (this is G2dItem)
        {
            VisualRepresentation.Root.localPosition = m_model.PositionOffset;
        }

        List<NodeObject> nodeObjects = NodeObjects;
        for (int i = 0; i < nodeObjects.Count; i++)
        {
            // Node objects are notified once Root's pose is final, before the bounds are
            // refreshed.
            nodeObjects[i].OnSetUpAxis();
        }

        if (updateModel)
        {
            // With updateModel false the model keeps the old mapping, and the next call resets
            // Root from that old mapping.
            m_model.UpAxisMapping = upAxisMapping;
        }

        UpdateBoundsFull();

        if (this is G2dItem && updateModel)
        {
            // Stores the resulting offset so the G2d branch above restores it on later calls.
            m_model.PositionOffset = VisualRepresentation.Root.localPosition;
        }
    }

    /// <summary>
    /// Apply an offset according to node pivot and axis snap pivot.
    /// </summary>
    public void ApplyAxisSnapLocalOffset()
    {
        // Apply and Remove cancel out only if AxisSnapAnchorOffset is unchanged between the two
        // calls.
        m_transform.Translate(AxisSnapAnchorOffset);
        UpdateBoundsFull();
    }

    /// <summary>
    /// Remove the offset according to node pivot and axis snap pivot.
    /// </summary>
    public void RemoveAxisSnapLocalOffset()
    {
        m_transform.Translate(-AxisSnapAnchorOffset);
        UpdateBoundsFull();
    }

    /// <summary>
    /// Call to force this item to be drop through a pivot snap too.
    /// </summary>
    /// <param name="receiver">Node reference.</param>
    public virtual void OnDropPivotSnap(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.Pivot;
    }

    /// <summary>
    /// Call to force this Ite, to be drop through a hanger pivot snap.
    /// </summary>
    /// <param name="receiver">Node reference.</param>
    public virtual void OnDropHangerPivotSnap(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.HangerPivot;
    }

    /// <summary>
    /// Call to force this item to be drop through a regular snap too.
    /// </summary>
    /// <param name="receiver">Node reference.</param>
    public virtual void OnDrop(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.Default;
    }

    /// <summary>
    /// Call to force this item to be drop with an axis snap.
    /// </summary>
    /// <param name="receiver">Node reference.</param>
    public virtual void OnDropAxisSnap(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.Axis;
    }

    /// <summary>
    /// Call to force this item to be drop through a top edge snap.
    /// </summary>
    /// <param name="receiver">Node reference.</param>
    public virtual void OnDropTopEdgeSnap(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.TopEdge;
    }

    /// <summary>
    /// Call to force this item to be drop through a vertex snap.
    /// </summary>
    /// <param name="receiver">Node reference.</param>
    public virtual void OnDropVertexSnap(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.Vertex;
    }

    /// <summary>
    /// Call to force this item to be drop through a given dropType snap.
    /// </summary>
    /// <param name="dropType">Drop type.</param>
    /// <param name="receiver">Node reference.</param>
    public void OnDrop(DropSnapType dropType, Node receiver)
    {
        // Values not listed change nothing.
        switch (dropType)
        {
            case DropSnapType.Default:
                this.OnDrop(receiver);
                break;

            case DropSnapType.Pivot:
                this.OnDropPivotSnap(receiver);
                break;

            case DropSnapType.HangerPivot:
                this.OnDropHangerPivotSnap(receiver);
                break;

            case DropSnapType.Axis:
                this.OnDropAxisSnap(receiver);
                break;

            case DropSnapType.TopEdge:
                this.OnDropTopEdgeSnap(receiver);
                break;

            case DropSnapType.Vertex:
                this.OnDropVertexSnap(receiver);
                break;

        }
    }

    public override void DestroyAssetTransformGameobject(bool immediate = false)
    {
        base.DestroyAssetTransformGameobject(immediate);

        // Nothing to release when there is no model or library entry.
        if (m_model?.LibEntry == null)
        {
            return;
        }

        m_model.LibEntry.RemoveReference(this.transform, IsDeleted);
        // Clearing the entry makes repeat calls return early, and later IsDeleted changes skip
        // NonDeletedReferences.
        m_model.LibEntry = null;
    }

    /// <summary>
    /// Call when a dragging operation is requested.
    /// </summary>
    /// <returns><c>true</c>, if dragging was allowed, <c>false</c> otherwise.</returns>
    /// <param name="referenceNode">Reference node.</param>
    public override bool OnDragBegin(Node referenceNode)
    {
        m_onDragBeginDropType = m_model.DropSnapType;
        return base.OnDragBegin(referenceNode);
    }
    public override void OnDragEnd()
    {
        base.OnDragEnd();

        // DragMove sets Default on every snapped move, so the drop type in place when the drag
        // began is restored through its handler.
        if (m_model.DropSnapType != m_onDragBeginDropType)
        {
            OnDrop(m_onDragBeginDropType, this.Parent);
        }
    }

    /// <summary>
    /// Handles any call to drag the Node.
    /// </summary>
    /// <param name="dragPosition">Drag position.</param>
    /// <param name="dragNormal">Drag normal.</param>
    /// <param name="receiverSnapable">Receiver snapable.</param>
    public override void DragMove(Vector3 dragPosition, Vector3 dragNormal, Snapable receiverSnapable)
    {
        base.DragMove(dragPosition, dragNormal, receiverSnapable);

        if (receiverSnapable != null)
        {
            // Each move over a snapable resets the drop type through the virtual OnDrop.
            this.OnDrop(receiverSnapable.Node);
        }
    }

    /// <summary>
    /// Called whenever this node is selected.
    /// </summary>
    /// <param name="node">Newly selected node.</param>
    protected virtual void OnSelect(Node node)
    {
        if (node == this)
        {
            this.OnSelect();
        }
        else
        {
            this.OnDeselect();
        }
    }

    /// <summary>
    /// Called whenever the selection changes.
    /// </summary>
    /// <param name="nodes">Selected node.</param>
    protected virtual void OnSelectionChanged(List<Node> nodes)
    {
        // An empty or multi-node selection deselects this item even when it is part of that
        // selection.
        if (nodes.Count != 1)
        {
            this.OnDeselect();
        }
        else if (nodes[0] == this)
        {
            this.OnSelect();
        }
        else
        {
            this.OnDeselect();
        }
    }

    /// <summary>
    /// Called when item is selected.
    /// </summary>
    protected virtual void OnSelect() { }


    /// <summary>
    /// Called when item is deselected.
    /// </summary>
    protected virtual void OnDeselect() { }

    /// <summary>
    /// Binds the on select.
    /// </summary>
    public void RegisterToSelectionChangeEvents()
    {
        // Does nothing when no manager was found in Awake. Method-group delegates compare equal by
        // target and method, so Unregister removes the ones added here.
        if (m_manipulationManager != null)
        {
            m_manipulationManager.AddOnSelectCallback(OnSelect);
            m_manipulationManager.AddOnSelectionChangedCallback(OnSelectionChanged);
        }
    }

    /// <summary>
    /// Unbinds the on select.
    /// </summary>
    public void UnregisterToSelectionChangeEvents()
    {
        if (m_manipulationManager != null)
        {
            m_manipulationManager.RemoveOnSelectCallback(OnSelect);
            m_manipulationManager.RemoveOnSelectionChangedCallback(OnSelectionChanged);
        }
    }

    /// <summary>
    /// Fills with Stock copy.
    /// </summary>
    /// <returns>The stock.</returns>
    /// <param name="stockSize">Stock size.</param>
    /// <param name="group">If set to <c>true</c> group.</param>
    /// <param name="onItemLoaded">Callback when an item has finished loading.</param>
    public List<NodeReference> GenerateStock(Vector3 stockSize, bool group, Action<LORREDOR.Displayer.Items.ItemLoadInfo> onItemLoaded = null)
    {
        List<NodeReference> stockNodeReferenceList = new List<NodeReference>();

        // Retrieve and sanitise the expected size!
        Vector3 expectedSize = Vector3.zero;

        // If known, we always use the suggested size. This will preserve the user's prior decision.
        if ((this.VisualRepresentation?.CurrentVariant != null) && !this.VisualRepresentation.HasMultipleVariants)
        {
            expectedSize = this.VisualRepresentation.CurrentVariant.Size;
        }

        // Sanitise the expected size.
        if ((expectedSize.x < Mathf.Epsilon && stockSize.x > 1.0f) ||
            (expectedSize.y < Mathf.Epsilon && stockSize.y > 1.0f) ||
            (expectedSize.z < Mathf.Epsilon && stockSize.z > 1.0f))
        {
            // Retrieve Hiearchical bounds of the asset transform as a rough size
            Bounds hierarchicalBounds = MiscUtils.GetHierarchicalBounds(this.AssetTransform);

            // Avoid having a zero scale size, replace with bounds computed from hierachical bounds or avoid using 0 bounds
            expectedSize.x = expectedSize.x < Mathf.Epsilon ? Mathf.Max(hierarchicalBounds.size.x, 0.01f) : expectedSize.x;
            expectedSize.y = expectedSize.y < Mathf.Epsilon ? Mathf.Max(hierarchicalBounds.size.y, 0.01f) : expectedSize.y;
            expectedSize.z = expectedSize.z < Mathf.Epsilon ? Mathf.Max(hierarchicalBounds.size.z, 0.01f) : expectedSize.z;
        }

        for (int axis = 0; axis < 3; axis++)
        {
            // The count is truncated; 2.7 gives 2, and 1 or less makes no copies on that axis.
            int stockSizeAxis = (int)stockSize[axis];
            Vector3 offset = Vector3.zero;
            switch (axis)
            {
                case 0:
                    offset = expectedSize.x * this.Transform.right;
                    break;
                case 1:
                    offset = expectedSize.y * this.Transform.up;
                    break;
                case 2:
                    offset = expectedSize.z * this.Transform.forward;
                    break;
            }

            List<NodeReference> stockNodeReferences = new List<NodeReference>();

            // Each axis starts a new group list that holds this item, so grouping is done per
            // axis.
            if (group)
            {
                stockNodeReferences.Add(this.Reference);
                this.Group(stockNodeReferences);
            }

            // Index 0 is this item. Example: count 3 and size 0.5 put copies at +0.5 and +1.0
            // along the axis.
            for (int offsetIndex = 1; offsetIndex < stockSizeAxis; offsetIndex++)
            {
                // Create a new dummy item
                GameObject item = new GameObject("dummy");
                DummyLibItem dummyItem = item.AddComponent<DummyLibItem>();
                dummyItem.Parent = this;
                dummyItem.Transform.position = this.Transform.position + (offsetIndex * offset);
                dummyItem.Transform.localRotation = this.Transform.localRotation;

                // Create the item model and fill out the basic same information as current item
                LORREDOR.Displayer.Items.Model.DummyLibItemModel dummyItemModel = new LORREDOR.Displayer.Items.Model.DummyLibItemModel();
                // Requires this item to have a library entry.
                dummyItemModel.ExternalId = Model.LibEntry.CatalogItem.Id;
                dummyItemModel.UpAxisMapping = this.Model.UpAxisMapping;

                // Copy over multi-shape information if it exists
                LORREDOR.Displayer.Items.Model.MultiShapeItemModel multiShapeModel = Model as LORREDOR.Displayer.Items.Model.MultiShapeItemModel;

                if (multiShapeModel != null)
                {
                    dummyItemModel.Shape = multiShapeModel.Shape;
                }

                // Init with dummy item model
                dummyItem.Init(-1, dummyItemModel);


                if (onItemLoaded != null)
                {
                    dummyItem.AddOnLoadedCallback(onItemLoaded);
                }
                // Each copy counts as a node the scene manager waits on to load.
                m_sceneManager.NodesToLoadCount++;
                stockNodeReferenceList.Add(dummyItem.Reference);

                // Optionally group items
                if (group)
                {
                    stockNodeReferences.Add(dummyItem.Reference);
                    dummyItem.Group(stockNodeReferences);
                }
            }
        }

        // Switch to unit mode and return the stock node references
        Model.StockSize = Vector3.one;
        return stockNodeReferenceList;
    }
}

/*
 * Keeps the list of selected scene nodes and turns left-mouse input into editing actions according
 * to the current ManipMode. Update routes press, hold and release to OnMouseDown, OnMouseDrag and
 * OnMouseUp, which pick under the cursor through CollisionManager, turn clicks into selection,
 * note or ruler commands, and in Move mode drive a drag of the selected DragableNodes that ends in
 * a drop command. Most changes go through CommandManager.SetCommand, while Select, AddToSelection
 * and RemoveFromSelection change the list directly, update the pickables' highlight and notify
 * listeners. Changing the mode ends a drag, cancels an open ruler and refreshes which gizmo is
 * active.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Layers;
using UnityEngine;

/// <summary>
/// Holds the selection and turns the mouse into selection, drag, clone, rotation, ruler and note commands.
/// </summary>
public class ManipulationsManager : MonoBehaviour
{
    private static ManipulationsManager m_instance;

    /// <summary>
    /// Minimum cursor travel in pixels from the press position before a held button counts as a
    /// drag.
    /// </summary>
    public float m_dragThresholdPixels = 3f;
    /// <summary>
    /// Used by Rotate mode to turn horizontal cursor travel into degrees; see OnMouseUp.
    /// </summary>
    public float m_rotationDegreesPerPixel = .5f;
    public float m_rotationSnapAngle = 15f;
    /// <summary>
    /// World distance within which a ruler click jumps to the nearest collider vertex.
    /// </summary>
    public float m_rulerVertexSnapDistance = .02f;

    private readonly List<Node> m_selectedNodes = new List<Node>();
    private ManipMode m_manipMode = ManipMode.Select;

    /// <summary>
    /// m_pickInfo is the hit of the latest selection click and m_lastPickInfo the one before it;
    /// m_mouseHoverPickInfo is reused by every hover pick and refilled at most once per frame, as
    /// stamped in m_mouseHoverPickInfoFrame.
    /// </summary>
    private readonly PickInfo m_pickInfo = new PickInfo();
    private readonly PickInfo m_lastPickInfo = new PickInfo();
    private readonly PickInfo m_mouseHoverPickInfo = new PickInfo();
    private int m_mouseHoverPickInfoFrame = -1;

    private Action<Node> m_onSelect;
    private Action<List<Node>> m_onSelectionChanged;

    /// <summary>
    /// Filled by CloneSelection: references to the nodes that were selected and to their clones, in
    /// the same order.
    /// </summary>
    private List<NodeReference> m_clonedSelection;
    private List<NodeReference> m_onCloneSelection;

    private bool m_isDragEnabled;
    private bool m_isMouseDown;
    private Vector3 m_mouseDownPosition;
    /// <summary>
    /// The clicked node that leads a drag or rotation; set on press only when it is in the
    /// selection after the click.
    /// </summary>
    private DragableNode m_dragReferenceNode;
    private List<DragableNode> m_draggedNodes;
    /// <summary>
    /// Last hit under the cursor during a drag, used as drop target when the drag ends; null until
    /// the first DragMove.
    /// </summary>
    private PickInfo m_dropPickInfo;

    public static ManipulationsManager GetInstance()
    {
        return m_instance;
    }

    public bool EnableSnapColliderPicking { get; set; }

    public bool IsDragEnabled
    {
        get { return m_isDragEnabled; }
    }

    public ModeledPointOfSaleItem CurrentModifiedItem { get; set; }

    public HUDRuler CurrentRuler { get; private set; }

    public ManipMode ManipMode
    {
        get { return m_manipMode; }
        set
        {
            // The drag is closed without dropping and the ruler preview removed while m_manipMode
            // still holds the old mode, and the input mode goes back to default only when leaving
            // ModifyItem.
            if (m_isDragEnabled)
            {
                EndDrag(false);
            }
            if (m_manipMode == ManipMode.Ruler && value != ManipMode.Ruler)
            {
                CancelRuler();
            }
            var cameraController = CameraController.Main as GuidelineCameraController;
            if (cameraController != null)
            {
                cameraController.DisableAllCameraModes();
            }
            if (value == ManipMode.ModifyItem)
            {
                InputController.Main.SetActiveInputMode("modifyItem");
            }
            else if (m_manipMode == ManipMode.ModifyItem)
            {
                InputController.Main.SetActiveInputMode("default");
            }
            m_manipMode = value;
            RefreshGizmos();
        }
    }

    public List<Node> SelectedNodes
    {
        // Each call returns a new list, so callers can change it without touching the selection.
        get { return new List<Node>(m_selectedNodes); }
    }

    public List<Node> SelectedNodesCopy
    {
        get { return new List<Node>(m_selectedNodes); }
    }

    public List<NodeReference> SelectedNodeRefs
    {
        get
        {
            // References in selection order; CloneSelection stores this list as the original
            // selection.
            var nodeRefs = new List<NodeReference>(m_selectedNodes.Count);
            for (int i = 0; i < m_selectedNodes.Count; ++i)
            {
                nodeRefs.Add(m_selectedNodes[i].Reference);
            }
            return nodeRefs;
        }
    }

    private void Awake()
    {
        if (m_instance != null)
        {
            Logger.LogError("Manipulations manager must be a singleton!\n");
            Destroy(this);
            return;
        }
        m_instance = this;

        // Each gizmo is created as a child object of this manager only when no instance of it
        // exists yet.
        if (AlignGizmo.GetInstance() == null)
            AddGizmo<AlignGizmo>("AlignGizmo");
        if (SpacingGizmo.GetInstance() == null)
            AddGizmo<SpacingGizmo>("SpacingGizmo");
        if (RotateGizmo.GetInstance() == null)
            AddGizmo<RotateGizmo>("RotateGizmo");
        if (PushPullGizmo.GetInstance() == null)
            AddGizmo<PushPullGizmo>("PushPullGizmo");
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    private void AddGizmo<T>(string gizmoName) where T : MonoBehaviour
    {
        var gizmo = new GameObject(gizmoName);
        gizmo.transform.SetParent(transform, false);
        gizmo.AddComponent<T>();
    }

    // Selection

    public void Select(Node node)
    {
        // Highlights are removed from the old selection before it is cleared and added to the new
        // one afterwards; clearing first would leave the old pickables marked as selected.
        SetPickablesSelected(false);
        m_selectedNodes.Clear();
        if (node != null)
        {
            AddWithGroup(node);
        }
        SetPickablesSelected(true);

        // The select callback gets the requested node, null when the selection is emptied, then
        // the change callback gets a copy of the whole selection.
        m_onSelect?.Invoke(node);
        NotifySelectionChanged();
    }

    public void AddToSelection(Node node)
    {
        if (node == null)
        {
            return;
        }
        SetPickablesSelected(false);
        AddWithGroup(node);
        SetPickablesSelected(true);
        NotifySelectionChanged();
    }

    public void RemoveFromSelection(Node node)
    {
        if (node == null)
        {
            return;
        }
        SetPickablesSelected(false);
        m_selectedNodes.Remove(node);
        // Removing a grouped node removes its whole group, matching how AddWithGroup adds it.
        if (node.IsInGroup)
        {
            foreach (NodeReference nodeRef in node.GroupNodeRefs)
            {
                m_selectedNodes.Remove(nodeRef.Node);
            }
        }
        SetPickablesSelected(true);
        NotifySelectionChanged();
    }

    private void AddWithGroup(Node node)
    {
        if (!node.IsInGroup)
        {
            if (!m_selectedNodes.Contains(node))
                m_selectedNodes.Add(node);
            return;
        }

        // A grouped node brings in its group, except missing or deleted members, members already
        // selected and members whose parent is also in the group, so only the top-most members are
        // selected. Example: a group of A, A's child B and C adds A and C.
        List<NodeReference> group = node.GroupNodeRefs;
        foreach (NodeReference nodeRef in group)
        {
            Node member = nodeRef.Node;
            if (member == null || member.IsDeleted || m_selectedNodes.Contains(member))
                continue;
            if (group.Exists(r => r.Node != null && r.Node == member.Parent))
                continue;
            m_selectedNodes.Add(member);
        }
    }

    private void SetPickablesSelected(bool selected)
    {
        for (int i = 0; i < m_selectedNodes.Count; ++i)
        {
            Node node = m_selectedNodes[i];
            if (node == null)
                continue;
            // The highlight goes to the node's first visible node object on the pickable layers;
            // nodes without one are skipped.
            var pickable = node.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
            if (pickable == null)
                continue;
            if (selected && !pickable.Selected)
                pickable.Select();
            else if (!selected && pickable.Selected)
                pickable.Unselect();
        }
    }

    private void NotifySelectionChanged()
    {
        m_onSelectionChanged?.Invoke(new List<Node>(m_selectedNodes));
        RefreshGizmos();
    }

    public void AddOnSelectCallback(Action<Node> callback)
    {
        m_onSelect += callback;
    }

    public void RemoveOnSelectCallback(Action<Node> callback)
    {
        m_onSelect -= callback;
    }

    public void AddOnSelectionChangedCallback(Action<List<Node>> callback)
    {
        m_onSelectionChanged += callback;
    }

    public void RemoveOnSelectionChangedCallback(Action<List<Node>> callback)
    {
        m_onSelectionChanged -= callback;
    }

    // Pick info

    public PickInfo GetPickInfo()
    {
        return m_pickInfo;
    }

    public PickInfo GetLastPickInfo()
    {
        return m_lastPickInfo;
    }

    public void SetPickInfo(PickInfo pickInfo)
    {
        m_pickInfo.Set(pickInfo);
    }

    public PickInfo GetMouseHoverPickInfo()
    {
        // The pick runs at most once per frame and all callers share the same object, so its
        // contents change at the next pick and must be copied, as with Set, to be kept.
        if (m_mouseHoverPickInfoFrame != Time.frameCount)
        {
            Pick(Input.mousePosition, m_mouseHoverPickInfo);
            m_mouseHoverPickInfoFrame = Time.frameCount;
        }
        return m_mouseHoverPickInfo;
    }

    private void Pick(Vector3 screenPosition, PickInfo pickInfo)
    {
        // Reset first, so a miss or a missing camera or collision manager leaves an empty pick
        // with an up normal rather than the previous hit.
        pickInfo.Reset();

        Camera camera = CameraController.Main != null ? CameraController.Main.Camera : Camera.main;
        CollisionManager collisionManager = CollisionManager.GetInstance();
        if (camera == null || collisionManager == null)
        {
            return;
        }

        // Only the pickable layer is hit, plus snap colliders while EnableSnapColliderPicking is
        // set.
        int layerMask = 1 << LayerDefines.pickable;
        if (EnableSnapColliderPicking)
        {
            layerMask |= 1 << LayerDefines.snapCollider;
        }

        CustomRaycastHit hit;
        if (!collisionManager.RayCast(camera.ScreenPointToRay(screenPosition), out hit, Mathf.Infinity, layerMask, false) || hit.collider == null)
        {
            return;
        }

        pickInfo.collider = hit.collider;
        pickInfo.pickable = hit.collider.GetComponent<Pickable>();
        pickInfo.snapCollider = hit.collider.GetComponent<SnapCollider>();
        pickInfo.pickPoint = hit.point;
        pickInfo.pickNormal = hit.normal;
    }

    private static Node GetSelectableNode(Pickable pickable)
    {
        if (pickable == null || pickable.Node == null)
        {
            return null;
        }

        Node node = pickable.Node;
        Item item = node as Item;
        if (item != null && item.Model != null)
        {
            // A part of an assembled item selects its root assembled item instead; a locked model,
            // or a node with a negative m_id, cannot be selected and gives null.
            if (item.Model.IsAssembledItemPart && item.Model.RootAssembledItem != null)
            {
                node = item.Model.RootAssembledItem;
                item = node as Item;
            }
            if (item != null && item.Model != null && item.Model.IsLocked)
            {
                return null;
            }
        }
        return node.m_id < 0 ? null : node;
    }

    // Clone

    public List<NodeReference> GetClonedSelection()
    {
        return m_clonedSelection;
    }

    public List<NodeReference> GetOnCloneSelection()
    {
        return m_onCloneSelection;
    }

    /// <summary>
    /// Clones the selected nodes beside themselves, selects the clones and records the clone as a command.
    /// </summary>
    public bool CloneSelection()
    {
        if (m_selectedNodes.Count == 0)
        {
            return false;
        }

        // The original references are taken before anything changes; both lists keep the same
        // order, so clone i belongs to original i, which BeginDrag relies on.
        m_onCloneSelection = SelectedNodeRefs;
        m_clonedSelection = new List<NodeReference>();
        foreach (Node node in new List<Node>(m_selectedNodes))
        {
            m_clonedSelection.Add(CloneNode(node).Reference);
        }

        // The clones replace the originals in the selection through direct calls before the
        // CloneSelectionCommand is set, and SetCommand's result is returned.
        Select(null);
        foreach (NodeReference cloneRef in m_clonedSelection)
        {
            AddToSelection(cloneRef.Node);
        }

        return CommandManager.GetInstance().SetCommand<CloneSelectionCommand>();
    }

    private static Node CloneNode(Node node)
    {
        node.OnPreClone();
        // The clone is a sibling under the same parent; its name is reset because Instantiate
        // appends a suffix to the copied name.
        GameObject cloneObject = Instantiate(node.gameObject, node.Transform.parent);
        cloneObject.name = node.gameObject.name;

        // Originals and clones are paired by position in GetComponentsInChildren, which walks both
        // identical hierarchies in the same order; the first entry is the Node on the cloned root
        // object.
        Node[] originals = node.GetComponentsInChildren<Node>(true);
        Node[] clones = cloneObject.GetComponentsInChildren<Node>(true);
        for (int i = 0; i < clones.Length && i < originals.Length; ++i)
        {
            clones[i].OnPostClone(originals[i]);
        }
        return clones[0];
    }

    public void DeleteSelectedItems(bool withChildren)
    {
        // While an item is being modified, deletion applies to that item's own selection and no
        // delete command is set.
        if (CurrentModifiedItem != null)
        {
            CurrentModifiedItem.DeleteSelection();
            return;
        }
        CommandManager.GetInstance().SetCommand<DeleteCommand>(withChildren);
    }

    // Mouse

    private void Update()
    {
        var cameraController = CameraController.Main as GuidelineCameraController;
        // Mouse handling pauses while there is no command manager, while an item is being modified
        // and while any camera mode of the guideline camera controller is on.
        if (CommandManager.GetInstance() == null || m_manipMode == ManipMode.ModifyItem
            || (cameraController != null && cameraController.AnyCameraModeEnabled))
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            OnMouseDown();
        }
        else if (m_isMouseDown && Input.GetMouseButton(0))
        {
            OnMouseDrag();
        }

        // Release is tested apart from press, so a press and a release in the same frame are both
        // handled.
        if (m_isMouseDown && Input.GetMouseButtonUp(0))
        {
            OnMouseUp();
        }

        // An open ruler preview moves its end point to the hovered surface on every frame
        // something is hit.
        if (CurrentRuler != null)
        {
            PickInfo hover = GetMouseHoverPickInfo();
            if (hover.collider != null)
            {
                CurrentRuler.SetEndPoint(hover.pickPoint, hover.pickNormal);
            }
        }
    }

    private bool IsGizmoHovered()
    {
        return (m_manipMode == ManipMode.Align && AlignGizmo.GetInstance() != null && AlignGizmo.GetInstance().IsSideHovered)
            || (m_manipMode == ManipMode.Spacing && SpacingGizmo.GetInstance() != null && SpacingGizmo.GetInstance().IsSideHovered);
    }

    private void OnMouseDown()
    {
        // A press over a hovered align or spacing gizmo side is left to the gizmo and does not set
        // m_isMouseDown, so no drag or release handling follows.
        if (IsGizmoHovered())
        {
            return;
        }

        PickInfo hover = GetMouseHoverPickInfo();
        m_isMouseDown = true;
        m_mouseDownPosition = Input.mousePosition;

        switch (m_manipMode)
        {
            // Ruler and note modes use the click for themselves and return before any selection
            // change.
            case ManipMode.Ruler:
                OnRulerClick(hover);
                return;
            case ManipMode.Note:
                if (hover.pickable != null && hover.pickable.Node != null)
                {
                    CommandManager.GetInstance().SetCommand<AddNoteV2Command>(hover.pickable.Node, hover.pickPoint);
                }
                return;
        }

        // The previous click hit moves to m_lastPickInfo before the new one is stored.
        m_lastPickInfo.Set(m_pickInfo);
        m_pickInfo.Set(hover);

        Node node = GetSelectableNode(hover.pickable);
        bool additive = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

        // Without Ctrl or Shift, a click on empty space sets a select command with Node.Nothing
        // when something is selected, and a click on an unselected node selects only it; a click
        // on a node already selected keeps the whole selection so it can be dragged together. With
        // Ctrl or Shift the clicked node is toggled.
        if (node == null)
        {
            if (!additive && m_selectedNodes.Count > 0)
                CommandManager.GetInstance().SetCommand<SelectCommand>(Node.Nothing);
        }
        else if (additive)
        {
            if (m_selectedNodes.Contains(node))
                CommandManager.GetInstance().SetCommand<RemoveFromSelectionCommand>(node);
            else
                CommandManager.GetInstance().SetCommand<AddToSelectionCommand>(node);
        }
        else if (!m_selectedNodes.Contains(node))
        {
            CommandManager.GetInstance().SetCommand<SelectCommand>(node);
        }

        // Checked after the selection command, so the node leads a drag only if it is in the
        // selection at this point and is a DragableNode.
        m_dragReferenceNode = node != null && m_selectedNodes.Contains(node) ? node as DragableNode : null;
        if (m_manipMode == ManipMode.PushPull)
        {
            PushPullGizmo.GetInstance().BeginDrag(hover);
        }
    }

    private void OnMouseDrag()
    {
        // Nothing happens until the cursor is m_dragThresholdPixels from the press point; with the
        // default 3, a 2 pixel move is still a click.
        if (m_dragReferenceNode == null || (Input.mousePosition - m_mouseDownPosition).magnitude < m_dragThresholdPixels)
        {
            return;
        }

        if (m_manipMode == ManipMode.Move)
        {
            // BeginDrag runs once per drag and may refuse, so m_isDragEnabled is checked again
            // before moving.
            if (!m_isDragEnabled)
            {
                BeginDrag();
            }
            if (m_isDragEnabled)
            {
                DragMove();
            }
        }
        else if (m_manipMode == ManipMode.PushPull && PushPullGizmo.GetInstance().IsDragging())
        {
            PushPullGizmo.GetInstance().Drag(Input.mousePosition);
        }
    }

    private void OnMouseUp()
    {
        m_isMouseDown = false;

        if (m_isDragEnabled)
        {
            EndDrag(true);
        }
        else if (m_manipMode == ManipMode.Rotate && m_dragReferenceNode != null)
        {
            // Example: 50 pixels to the right at 0.5 degrees per pixel give 25 degrees, which
            // snaps to round(25 / 15) * 15 = 30; 10 pixels give 5 degrees, which snaps to 0, and
            // no rotate command is set.
            float angle = (Input.mousePosition.x - m_mouseDownPosition.x) * m_rotationDegreesPerPixel;
            if (SnapManager.GetInstance() != null && SnapManager.GetInstance().IsSnapEnabled)
            {
                angle = Mathf.Round(angle / m_rotationSnapAngle) * m_rotationSnapAngle;
            }
            if (Mathf.Abs(angle) > Mathf.Epsilon)
            {
                CommandManager.GetInstance().SetCommand<RotateCommand>(angle, (Node)m_dragReferenceNode, SelectedNodes);
            }
        }
        else if (m_manipMode == ManipMode.PushPull && PushPullGizmo.GetInstance().IsDragging())
        {
            PushPullGizmo.GetInstance().EndDrag();
        }
        m_dragReferenceNode = null;
    }

    // Drag

    private void BeginDrag()
    {
        // With Alt held the selection is cloned first and the drag moves the clones; the leader
        // becomes the clone at the leader's index in the selection, or the first clone when it was
        // not found there.
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
        {
            int referenceIndex = m_selectedNodes.IndexOf(m_dragReferenceNode);
            if (!CloneSelection())
            {
                m_dragReferenceNode = null;
                return;
            }
            m_dragReferenceNode = m_clonedSelection[Mathf.Max(0, referenceIndex)].Node as DragableNode;
        }

        m_draggedNodes = new List<DragableNode>();
        foreach (Node node in m_selectedNodes)
        {
            var dragableNode = node as DragableNode;
            // Each follower's OnDragBegin receives the leader and the leader receives null;
            // accepted nodes ignore raycasts while dragged so the hover pick finds the surface
            // under them.
            if (dragableNode != null && dragableNode.OnDragBegin(dragableNode == m_dragReferenceNode ? null : m_dragReferenceNode))
            {
                m_draggedNodes.Add(dragableNode);
                dragableNode.IgnoreRayCastInternal(true);
            }
        }

        m_dropPickInfo = null;
        // The drag runs only if the leader itself accepted; otherwise the nodes already started
        // are ended without a drop.
        m_isDragEnabled = m_draggedNodes.Contains(m_dragReferenceNode);
        if (!m_isDragEnabled)
        {
            EndDrag(false);
            m_dragReferenceNode = null;
        }
    }

    private void DragMove()
    {
        PickInfo hover = GetMouseHoverPickInfo();
        // Clearing the frame stamp makes the next hover request pick again, since the dragged
        // nodes have moved.
        m_mouseHoverPickInfoFrame = -1;
        if (hover.collider == null)
        {
            return;
        }

        bool snapped = false;
        // A hit snap collider gets the first try; the plain surface move is the fallback and gets
        // a Snapable only while snapping is on.
        if (hover.snapCollider != null)
        {
            snapped = m_dragReferenceNode.DragMoveOnSnapCollider(hover.pickPoint, hover.snapCollider);
        }
        if (!snapped)
        {
            Snapable snapable = SnapManager.GetInstance() != null && SnapManager.GetInstance().IsSnapEnabled ? hover.collider.GetComponent<Snapable>() : null;
            m_dragReferenceNode.DragMove(hover.pickPoint, hover.pickNormal, snapable);
        }

        // Followers move after the leader, relative to it.
        foreach (DragableNode node in m_draggedNodes)
        {
            if (node != m_dragReferenceNode)
            {
                node.DragMoveReference();
            }
        }

        m_dropPickInfo = new PickInfo();
        m_dropPickInfo.Set(hover);
    }

    private void EndDrag(bool drop)
    {
        // The leader's position and axes are read before OnDragEnd so the drop command gets the
        // pose the drag left; without a leader the origin and world axes are used.
        Transform referenceTransform = m_dragReferenceNode != null ? m_dragReferenceNode.Transform : null;
        Vector3 position = referenceTransform != null ? referenceTransform.position : Vector3.zero;
        Vector3 normal = referenceTransform != null ? referenceTransform.up : Vector3.up;
        Vector3 tangent = referenceTransform != null ? referenceTransform.right : Vector3.right;
        Item referenceItem = m_dragReferenceNode as Item;
        DropSnapType dropType = referenceItem != null && referenceItem.Model != null ? referenceItem.Model.DropSnapType : DropSnapType.Default;

        if (m_draggedNodes != null)
        {
            foreach (DragableNode node in m_draggedNodes)
            {
                node.OnDragEnd();
                node.IgnoreRayCastInternal(false);
            }
        }
        m_draggedNodes = null;
        m_isDragEnabled = false;

        // A drop command is set only when dropping was asked for, a DragMove recorded a hit and
        // the leader is an Item; the parent is the hovered pickable's node, else the snap
        // collider's node.
        if (drop && m_dropPickInfo != null && referenceItem != null)
        {
            Node parent = m_dropPickInfo.pickable != null ? m_dropPickInfo.pickable.Node : m_dropPickInfo.snapCollider != null ? m_dropPickInfo.snapCollider.Node : null;
            CommandManager.GetInstance().SetCommand<DropAtCommand>(parent, position, normal, tangent, (Node)referenceItem, dropType);
        }
        m_dropPickInfo = null;
    }

    // Ruler

    private void OnRulerClick(PickInfo hover)
    {
        if (hover.collider == null)
        {
            return;
        }

        Node parent = hover.pickable != null ? hover.pickable.Node : null;
        CustomMeshCollider meshCollider = hover.collider.GetComponent<CustomMeshCollider>();
        int vertexId = FindSnapVertex(meshCollider, hover.pickPoint);
        Vector3 point = vertexId >= 0 ? SnapManager.GetInstance().GetMeshColliderVertices(meshCollider)[vertexId] : hover.pickPoint;

        // The first click creates a preview ruler whose start and end are both the clicked point;
        // the second click sets an AddRulerCommand from the stored start to the new point and
        // removes the preview.
        if (CurrentRuler == null)
        {
            CurrentRuler = HUDRuler.Create(-1, point, hover.pickNormal, parent, vertexId >= 0 ? meshCollider : null, vertexId, -1,
                                           point, hover.pickNormal, parent, null, -1, -1);
            return;
        }

        HUDRuler preview = CurrentRuler;
        // The end's snapping collider and vertex are set on the preview, while the command gets
        // only positions, normals and parents.
        preview.EndPoint.parentMeshCollider = vertexId >= 0 ? meshCollider : null;
        preview.EndPoint.vertexId1 = vertexId;
        CommandManager.GetInstance().SetCommand<AddRulerCommand>(-1, preview.StartPoint.Position, preview.StartPoint.approxSurfaceNormal, preview.StartPoint.ParentNode,
                                                                 point, hover.pickNormal, parent);
        CurrentRuler = null;
        preview.Destroy();
    }

    private int FindSnapVertex(CustomMeshCollider meshCollider, Vector3 point)
    {
        if (meshCollider == null || SnapManager.GetInstance() == null || !SnapManager.GetInstance().IsSnapEnabled)
        {
            return -1;
        }

        Vector3[] vertices = SnapManager.GetInstance().GetMeshColliderVertices(meshCollider);
        int nearest = -1;
        // The search starts at the snap distance, so only vertices within it count and the nearest
        // wins, a tie going to the later index. Example: vertices at 0.015 and 0.01 from the point
        // with the default 0.02 give the second; with none within 0.02 the result is -1.
        float nearestDistance = m_rulerVertexSnapDistance;
        for (int i = 0; i < vertices.Length; ++i)
        {
            float distance = (vertices[i] - point).magnitude;
            if (distance <= nearestDistance)
            {
                nearest = i;
                nearestDistance = distance;
            }
        }
        return nearest;
    }

    private void CancelRuler()
    {
        if (CurrentRuler != null)
        {
            CurrentRuler.Destroy();
            CurrentRuler = null;
        }
    }

    // Gizmos

    private void RefreshGizmos()
    {
        if (AlignGizmo.GetInstance() != null)
        {
            if (m_manipMode == ManipMode.Align)
                AlignGizmo.GetInstance().Activate();
            else
                AlignGizmo.GetInstance().Deactivate();
        }
        if (SpacingGizmo.GetInstance() != null)
        {
            if (m_manipMode == ManipMode.Spacing)
                SpacingGizmo.GetInstance().Activate();
            else
                SpacingGizmo.GetInstance().Deactivate();
        }
        if (RotateGizmo.GetInstance() != null)
        {
            // The rotate gizmo shows only with a non-empty selection, and push-pull only with
            // exactly one selected Item, which becomes its affected node.
            if (m_manipMode == ManipMode.Rotate && m_selectedNodes.Count > 0)
                RotateGizmo.GetInstance().Activate();
            else
                RotateGizmo.GetInstance().HideGizmo();
        }
        if (PushPullGizmo.GetInstance() != null)
        {
            Item item = m_selectedNodes.Count == 1 ? m_selectedNodes[0] as Item : null;
            if (m_manipMode == ManipMode.PushPull && item != null)
            {
                PushPullGizmo.GetInstance().AffectedNode = item;
                PushPullGizmo.GetInstance().Activate();
            }
            else
            {
                PushPullGizmo.GetInstance().Deactivate();
            }
        }
    }
}

/*
 * Shows six hover quads on the faces of one box that encloses every processed node, measured along
 * the axes of the first processed node. Activate reads the selection (two nodes or more), computes
 * the per-node and overall boxes, places the quads and records the face most turned toward the
 * camera. Each Update casts the mouse ray against the face planes and calls OnSideEnter or
 * OnSideExit when the hovered face changes. A click undoes the preview, sends the command and
 * re-activates. Subclasses undo their previews through ResetNodesToAlignPositions, which relies on
 * the positions recorded by ComputeNodesBBoxes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gizmo drawn as one quad on each side of the selection box: hovering a side previews, clicking it sends the command.
/// </summary>
public abstract class AlignSpacingGizmoBase : MonoBehaviour
{
	/// <summary>
	/// These strings are the quad names and the keys of m_sideQuadRenderers. GetSideNormal and
	/// AbsLocal switch on the same strings, so a new side must be added in all three places.
	/// </summary>
	protected static readonly string[] m_sideNames = { "front", "back", "left", "right", "top", "bottom" };
	/// <summary>
	/// Unity's built-in Ignore Raycast layer.
	/// </summary>
	private const int IgnoreRaycastLayer = 2;

	protected AlignMode m_alignMode;
	protected string m_currentSideName;
	protected Transform m_referenceNodeTransform;
	/// <summary>
	/// Half sizes of the overall box along the reference node's local axes, not along world axes.
	/// Only m_globalBboxCenter is in world space.
	/// </summary>
	protected Vector3 m_globalBboxExtents;
	protected Vector3 m_globalBboxCenter;
	/// <summary>
	/// World normal of the face that most faced the camera when PlaceSideQuads last ran.
	/// </summary>
	protected Vector3 m_alignPlaneNormal;
	/// <summary>
	/// Parallel lists: entry i of m_nodesToProcessBBoxes is the box of m_nodesToProcess[i]. Each
	/// box has a world center and extents along the reference axes.
	/// </summary>
	protected List<Node> m_nodesToProcess = new List<Node>();
	protected List<Bounds> m_nodesToProcessBBoxes = new List<Bounds>();
	protected bool m_selectionHasUniqueRoot;
	protected Renderer m_currentSideQuadRenderer;
	protected ManipulationsManager m_manipulationManager;

	/// <summary>
	/// Parallel lists holding the processed nodes and their positions at the time the boxes were
	/// computed. ResetNodesToAlignPositions moves the nodes back to these positions.
	/// </summary>
	private List<NodeReference> m_processedNodeRefs = new List<NodeReference>();
	private List<Vector3> m_processedNodesPreviousPositions = new List<Vector3>();
	private readonly Dictionary<string, Renderer> m_sideQuadRenderers = new Dictionary<string, Renderer>();
	private bool m_isActive;
	/// <summary>
	/// Frame of the last click. It keeps IsSideHovered true for that frame even though the click
	/// cleared the hovered quad.
	/// </summary>
	private int m_clickFrame = -1;

	public bool IsSideHovered
	{
		get { return (m_isActive && m_currentSideQuadRenderer != null) || m_clickFrame == Time.frameCount; }
	}

	public virtual void Awake()
	{
		foreach (string sideName in m_sideNames)
		{
			// The quads start hidden and get only a MeshRenderer here. PlaceSideQuads positions
			// them and shows them.
			var quad = new GameObject(sideName);
			quad.transform.SetParent(transform, false);
			Renderer quadRenderer = quad.AddComponent<MeshRenderer>();
			quadRenderer.enabled = false;
			m_sideQuadRenderers.Add(sideName, quadRenderer);
		}
	}

	protected virtual void Start()
	{
		m_manipulationManager = ManipulationsManager.GetInstance();
		if (m_manipulationManager != null)
		{
			// Registered in Start and removed in OnDestroy, both through the same manager
			// reference.
			m_manipulationManager.AddOnSelectionChangedCallback(OnSelectionChanged);
		}
	}

	protected virtual void OnDestroy()
	{
		if (m_manipulationManager != null)
		{
			m_manipulationManager.RemoveOnSelectionChangedCallback(OnSelectionChanged);
		}
	}

	protected abstract void SendCommand();
	protected abstract void OnSideEnter();
	protected abstract void OnSideExit();
	protected abstract void OnSelectionChanged(List<Node> nodes);

	public void Activate()
	{
		// A side that is still hovered has its preview undone first, so the new boxes are measured
		// from the stored positions. OnSideExit is not called on this path.
		if (m_currentSideQuadRenderer != null)
		{
			ResetNodesToAlignPositions();
			m_currentSideQuadRenderer = null;
		}

		// Falls back to the singleton when Start has not run yet.
		ManipulationsManager manipulationManager = m_manipulationManager ?? ManipulationsManager.GetInstance();
		List<Node> selection = manipulationManager != null ? manipulationManager.SelectedNodes : new List<Node>();
		// A missing manager gives an empty list. With fewer than two nodes there is nothing to
		// align or space, so the gizmo hides and clears its data.
		if (selection.Count < 2)
		{
			Deactivate();
			return;
		}

		ComputeNodesBBoxes(selection);
		PlaceSideQuads();
		m_isActive = true;
	}

	public void Deactivate()
	{
		if (m_currentSideQuadRenderer != null)
		{
			m_currentSideQuadRenderer = null;
			// The field is cleared before OnSideExit, so subclasses see no hovered quad while they
			// undo their preview.
			OnSideExit();
		}
		foreach (Renderer quadRenderer in m_sideQuadRenderers.Values)
		{
			quadRenderer.enabled = false;
		}
		m_isActive = false;
		// Empties the recorded positions, so a later ResetNodesToAlignPositions does nothing.
		ClearData();
	}

	protected virtual void Update()
	{
		if (!m_isActive)
		{
			return;
		}

		// Prefers the application's camera controller and falls back to Camera.main.
		Camera camera = CameraController.Main != null ? CameraController.Main.Camera : Camera.main;
		if (camera == null)
		{
			return;
		}

		Renderer hovered = GetHoveredSideQuad(camera.ScreenPointToRay(Input.mousePosition));
		// Exit runs before enter, so the old side's preview is undone before the new side
		// previews.
		if (hovered != m_currentSideQuadRenderer)
		{
			if (m_currentSideQuadRenderer != null)
			{
				m_currentSideQuadRenderer = null;
				OnSideExit();
			}
			if (hovered != null)
			{
				m_currentSideQuadRenderer = hovered;
				m_currentSideName = hovered.name;
				OnSideEnter();
			}
		}

		if (m_currentSideQuadRenderer != null && Input.GetMouseButtonDown(0))
		{
			// The preview is undone so the command starts from the original positions. The hovered
			// quad is then cleared without OnSideExit. The side name is kept in a local and
			// written back so SendCommand reads the clicked side. Activate then measures the boxes
			// again from the moved nodes.
			string sideName = m_currentSideName;
			m_clickFrame = Time.frameCount;
			ResetNodesToAlignPositions();
			m_currentSideQuadRenderer = null;
			m_currentSideName = sideName;
			SendCommand();
			Activate();
		}
	}

	private Renderer GetHoveredSideQuad(Ray ray)
	{
		Renderer hovered = null;
		float nearest = Mathf.Infinity;
		foreach (string sideName in m_sideNames)
		{
			Vector3 normal = GetSideNormal(sideName);
			// A point on the face plane: the center pushed along the normal by the half size on
			// that face's axis. For example, with extents (2,1,3), a left or right face gives the
			// magnitude of (2,0,0), which is 2.
			Vector3 center = m_globalBboxCenter + Vector3.Scale(m_globalBboxExtents, AbsLocal(sideName)).magnitude * normal;
			float denominator = Vector3.Dot(ray.direction, normal);
			// A ray parallel to the face plane cannot hit it.
			if (Mathf.Abs(denominator) < Mathf.Epsilon)
				continue;

			// Distance t such that origin + t*direction lies on the plane. Faces behind the ray,
			// or farther than an earlier hit, are skipped, so the nearest face wins.
			float distance = Vector3.Dot(center - ray.origin, normal) / denominator;
			if (distance < 0 || distance >= nearest)
				continue;

			// The hit point is brought into the reference frame. It is tested only on the two axes
			// lying in the face, skipping the axis where AbsLocal is 1.
			Vector3 local = Quaternion.Inverse(m_referenceNodeTransform.rotation) * (ray.GetPoint(distance) - m_globalBboxCenter);
			Vector3 axis = AbsLocal(sideName);
			bool inside = true;
			for (int i = 0; i < 3; ++i)
			{
				if (axis[i] < .5f && Mathf.Abs(local[i]) > m_globalBboxExtents[i])
					inside = false;
			}
			if (inside)
			{
				nearest = distance;
				hovered = m_sideQuadRenderers[sideName];
			}
		}
		return hovered;
	}

	/// <summary>
	/// The local axis that a side's normal lies on, without sign. Front and back fall through to
	/// forward.
	/// </summary>
	private static Vector3 AbsLocal(string sideName)
	{
		if (sideName == "left" || sideName == "right")
			return Vector3.right;
		if (sideName == "top" || sideName == "bottom")
			return Vector3.up;
		return Vector3.forward;
	}

	private void PlaceSideQuads()
	{
		// Stays zero when there is no camera. Every dot product is then 0, and only the first
		// side, front, beats the starting -1.
		Vector3 toCamera = Vector3.zero;
		Camera camera = CameraController.Main != null ? CameraController.Main.Camera : Camera.main;
		if (camera != null)
		{
			toCamera = (camera.transform.position - m_globalBboxCenter).normalized;
		}

		float bestDot = -1f;
		foreach (string sideName in m_sideNames)
		{
			Vector3 normal = GetSideNormal(sideName);
			Transform quad = m_sideQuadRenderers[sideName].transform;
			quad.position = m_globalBboxCenter + Vector3.Scale(m_globalBboxExtents, AbsLocal(sideName)).magnitude * normal;
			// For top and bottom the normal is nearly parallel to up, so the up hint switches to
			// forward to keep LookRotation defined.
			quad.rotation = Quaternion.LookRotation(-normal, Mathf.Abs(Vector3.Dot(normal, m_referenceNodeTransform.up)) > .99f ? m_referenceNodeTransform.forward : m_referenceNodeTransform.up);
			m_sideQuadRenderers[sideName].enabled = true;

			float dot = Vector3.Dot(normal, toCamera);
			if (dot > bestDot)
			{
				bestDot = dot;
				m_alignPlaneNormal = normal;
			}
		}
	}

	public void ResetNodesToAlignPositions()
	{
		// Does nothing when no positions were recorded. Nodes whose reference no longer gives a
		// node are skipped, and bounds are refreshed after each move.
		for (int i = 0; i < m_processedNodeRefs.Count; ++i)
		{
			Node node = m_processedNodeRefs[i].Node;
			if (node != null)
			{
				node.Transform.position = m_processedNodesPreviousPositions[i];
				node.UpdateBoundsFull();
			}
		}
	}

	/// <summary>
	/// Puts the quads on the Ignore Raycast layer so physics raycasts pass through them.
	/// </summary>
	public void IgnoreRayCast()
	{
		foreach (Renderer quadRenderer in m_sideQuadRenderers.Values)
		{
			quadRenderer.gameObject.layer = IgnoreRaycastLayer;
		}
	}

	/// <summary>
	/// Orders the nodes parents first, and computes their boxes along the axes of the first node (centers in world space).
	/// </summary>
	public void ComputeNodesBBoxes(List<Node> nodes)
	{
		m_nodesToProcess.Clear();
		m_nodesToProcessBBoxes.Clear();
		m_processedNodeRefs = new List<NodeReference>();
		m_processedNodesPreviousPositions = new List<Vector3>();

		// Only nodes with no selected ancestor start a walk, and each walk adds a node before its
		// selected descendants, so parents come first. For example, a selection of C, A/B and A
		// gives A, B, C.
		foreach (Node node in nodes)
		{
			if (!HasSelectedAncestor(node, nodes))
				AddWithSelectedDescendants(node, nodes);
		}
		// Empty input leaves the previous reference transform and box values unchanged.
		if (m_nodesToProcess.Count == 0)
		{
			return;
		}

		m_referenceNodeTransform = m_nodesToProcess[0].Transform;
		Quaternion referenceRotation = m_referenceNodeTransform.rotation;
		Quaternion inverseRotation = Quaternion.Inverse(referenceRotation);

		// Stays true only when every processed node has the same parent as the first.
		m_selectionHasUniqueRoot = true;
		Bounds global = new Bounds();
		for (int i = 0; i < m_nodesToProcess.Count; ++i)
		{
			Node node = m_nodesToProcess[i];
			if (node.Parent != m_nodesToProcess[0].Parent)
				m_selectionHasUniqueRoot = false;

			Vector3 center = node.GetCenter();
			Vector3 extents = node.GetExtents();
			Transform nodeTransform = node.Transform;
			// Bits 0, 1 and 2 of corner pick the sign on x, y and z. For example, corner 5 (binary
			// 101) is +x, -y, +z. Each corner of the node's oriented box is rotated into the
			// reference frame and enclosed in a box that starts at the center.
			Bounds local = new Bounds(inverseRotation * center, Vector3.zero);
			for (int corner = 0; corner < 8; ++corner)
			{
				Vector3 world = center
					+ ((corner & 1) == 0 ? -1f : 1f) * extents.x * nodeTransform.right
					+ ((corner & 2) == 0 ? -1f : 1f) * extents.y * nodeTransform.up
					+ ((corner & 4) == 0 ? -1f : 1f) * extents.z * nodeTransform.forward;
				local.Encapsulate(inverseRotation * world);
			}

			// The first box seeds global, because a default Bounds sits at the origin and would
			// stretch global to include it.
			if (i == 0)
				global = local;
			else
				global.Encapsulate(local);

			// The center goes back to world space while the extents stay along the reference axes.
			// Bounds takes the full size, hence the factor 2.
			m_nodesToProcessBBoxes.Add(new Bounds(referenceRotation * local.center, 2f * local.extents));
			m_processedNodeRefs.Add(node.Reference);
			// Recorded before any preview moves the node.
			m_processedNodesPreviousPositions.Add(nodeTransform.position);
		}

		m_globalBboxCenter = referenceRotation * global.center;
		m_globalBboxExtents = global.extents;
	}

	private static bool HasSelectedAncestor(Node node, List<Node> nodes)
	{
		for (Node parent = node.Parent; parent != null; parent = parent.Parent)
		{
			// Contains is a linear search, so this walk costs tree depth times selection size.
			if (nodes.Contains(parent))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Selected children continue the walk with AddWithSelectedDescendants. Unselected children are
	/// passed over by AddSelectedDescendants, so selected grandchildren below them are still found.
	/// </summary>
	private void AddWithSelectedDescendants(Node node, List<Node> nodes)
	{
		m_nodesToProcess.Add(node);
		foreach (Node child in node.Children)
		{
			if (nodes.Contains(child))
				AddWithSelectedDescendants(child, nodes);
			else
				AddSelectedDescendants(child, nodes);
		}
	}

	private void AddSelectedDescendants(Node node, List<Node> nodes)
	{
		foreach (Node child in node.Children)
		{
			if (nodes.Contains(child))
				AddWithSelectedDescendants(child, nodes);
			else
				AddSelectedDescendants(child, nodes);
		}
	}

	public Vector3 GetSideNormal(string sideName)
	{
		switch (sideName)
		{
			case "front": return m_referenceNodeTransform.forward;
			case "back": return -m_referenceNodeTransform.forward;
			case "left": return -m_referenceNodeTransform.right;
			case "right": return m_referenceNodeTransform.right;
			case "top": return m_referenceNodeTransform.up;
			case "bottom": return -m_referenceNodeTransform.up;
		}
		// An unknown name gives a zero vector. GetHoveredSideQuad then skips that side because its
		// denominator is 0.
		Logger.LogError("Unknown side : " + sideName + "\n");
		return Vector3.zero;
	}

	public List<NodeReference> GetProcessedNodeRefs()
	{
		// Returns a copy, so callers cannot change the gizmo's list.
		return new List<NodeReference>(m_processedNodeRefs);
	}

	public List<Vector3> GetProcessedNodesPreviousPositions()
	{
		return new List<Vector3>(m_processedNodesPreviousPositions);
	}

	public void ClearData()
	{
		m_processedNodeRefs.Clear();
		m_processedNodesPreviousPositions.Clear();
		m_nodesToProcess.Clear();
		m_nodesToProcessBBoxes.Clear();
	}
}

/*
 * Keeps the floor outlines of a point-of-sale item as manipulators, one per outline, each holding
 * translate controllers that own child GameObjects under the item's asset transform (or its
 * transform), and rebuilds a single floor mesh from them after every change. The Outlines property
 * reads the controllers' local positions back while m_parent is set, and Init turns the stored
 * points into manipulators again, so Init has to run before anything is shown or edited. Update,
 * called every frame, drives mouse interaction in three modes: picking and dragging points,
 * drawing a new outline, and placing a wall opening on the nearest edge. Additions, removals and
 * finished drags go through CommandManager commands, while the live drag moves the point directly.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Layers;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using LORREDOR.Modifier;
using UnityEngine;

namespace LORREDOR.Displayer.Modifier
{
	/// <summary>
	/// Floor outlines of a modeled point of sale: one manipulator per outline, one translate controller per point,
	/// and the floor mesh built from them.
	/// </summary>
	[Serializable]
	public class ModeledPointOfSaleModifier : ItemModifier, IManipulatorControllerListener
	{
		/// <summary>
		/// Points are local to m_parent and in outline order; the floor triangulation treats them
		/// as a closed polygon in the local XZ plane.
		/// </summary>
		public class OutlineData
		{
			[XmlArray("points")]
			[XmlArrayItem("point")]
			public List<Vector3> Points = new List<Vector3>();
		}

		/// <summary>
		/// Default picks and drags points, Drawing collects clicks into m_drawnPoints, and
		/// AddWallOpening waits for one click on the floor plane.
		/// </summary>
		private enum Mode { Default, Drawing, AddWallOpening }

		/// <summary>
		/// Grid step in local units for x and z when snapping; for example 1.237 / 0.05 = 24.74
		/// rounds to 25, giving 1.25.
		/// </summary>
		private const float SnapStep = .05f;
		/// <summary>
		/// Screen radius in pixels, used both to pick a point and to close a drawn outline by
		/// clicking near its first point.
		/// </summary>
		private const float PickPixelDistance = 10f;

		/// <summary>
		/// Static, so one setting is shared by every instance.
		/// </summary>
		public static bool IsSnapEnabled { get; set; } = true;

		/// <summary>
		/// Stored outlines; once m_parent is set the Outlines getter replaces this list with a
		/// snapshot of the controllers.
		/// </summary>
		private List<OutlineData> m_outlines = new List<OutlineData>();
		private readonly List<Manipulator> m_controlOutlines = new List<Manipulator>();
		/// <summary>
		/// Points that DeleteSelection acts on; filled by clicks in default mode.
		/// </summary>
		private readonly List<BaseTranslateController> m_selectedControllers = new List<BaseTranslateController>();
		/// <summary>
		/// Local points clicked so far in Drawing mode, not yet turned into a manipulator.
		/// </summary>
		private readonly List<Vector3> m_drawnPoints = new List<Vector3>();
		private Transform m_parent;
		private GameObject m_floor;
		private Mode m_mode;
		private string m_wallOpeningItemId;
		/// <summary>
		/// Last scale given to OnSetItemScale, so the next call can scale the points by the ratio
		/// rather than the absolute value.
		/// </summary>
		private Vector3 m_scale = Vector3.one;
		private bool m_isVisible = true;
		private bool m_isEnabled;
		/// <summary>
		/// Controller under the mouse since the button went down, and its world position at that
		/// moment, which is restored before the move is issued as a command.
		/// </summary>
		private BaseTranslateController m_draggedController;
		private Vector3 m_dragStartPosition;

		[XmlArray("outlines")]
		[XmlArrayItem("outline")]
		public List<OutlineData> Outlines
		{
			get
			{
				// With m_parent set, the live controllers are the source of the data, so the list
				// is rebuilt on each get; the cast assumes every controller of these manipulators
				// is a BaseTranslateController.
				if (m_parent != null)
				{
					m_outlines = new List<OutlineData>();
					foreach (Manipulator manipulator in m_controlOutlines)
					{
						var outline = new OutlineData();
						foreach (ManipulatorController controller in manipulator.Controllers)
						{
							outline.Points.Add(((BaseTranslateController)controller).ControlledTransform.localPosition);
						}
						m_outlines.Add(outline);
					}
				}
				return m_outlines;
			}
			// Null becomes an empty list, so Init and the getter can always iterate.
			set { m_outlines = value ?? new List<OutlineData>(); }
		}

		[XmlIgnore]
		public List<Manipulator> ControlOutlines
		{
			get { return m_controlOutlines; }
		}

		[XmlIgnore]
		public override bool IsEnabled
		{
			get { return m_isEnabled; }
			set
			{
				m_isEnabled = value;
				// Disabling also leaves drawing or wall-opening mode and drops any drag in
				// progress.
				if (!value)
				{
					SetDefaultMode();
				}
				RefreshControllersVisibility();
			}
		}

		private Item ModifiedItem
		{
			// Null when there is no model or when its item is not an Item.
			get { return Model != null ? Model.Item as Item : null; }
		}

		public void Init()
		{
			Item item = ModifiedItem;
			if (item == null)
			{
				Logger.LogError("Unable to init ModeledPointOfSaleModifier as its item is undefined\n");
				return;
			}

			// Read before the manipulators are unregistered: with m_parent set, the getter
			// snapshots the current points, so running Init again keeps them.
			List<OutlineData> outlines = Outlines;
			foreach (Manipulator manipulator in m_controlOutlines)
			{
				manipulator.Unregister();
			}
			m_controlOutlines.Clear();
			m_selectedControllers.Clear();

			// Set before the manipulators are created, since CreateOutlineManipulator parents the
			// point objects to it and RebuildFloor does nothing without it.
			m_parent = item.AssetTransform != null ? item.AssetTransform : item.Transform;
			foreach (OutlineData outline in outlines)
			{
				AddManipulator(CreateOutlineManipulator(outline.Points));
			}
			// Also covers the case of zero outlines, which still creates the floor object with an
			// empty mesh.
			RebuildFloor();
		}

		public override void OnClone()
		{
			// Drops the references to scene objects; with m_parent null the Outlines getter
			// returns the stored list, so a later Init rebuilds from it.
			m_parent = null;
			m_floor = null;
			m_controlOutlines.Clear();
			m_selectedControllers.Clear();
		}

		private Manipulator CreateOutlineManipulator(List<Vector3> localPoints)
		{
			var manipulator = new Manipulator();
			foreach (Vector3 point in localPoints)
			{
				// Parented without keeping the world position, so the given point is taken as a
				// local position under m_parent.
				var pointObject = new GameObject("outlinePoint");
				pointObject.transform.SetParent(m_parent, false);
				pointObject.transform.localPosition = point;
				manipulator.AddController(new BaseTranslateController(pointObject.transform));
			}
			return manipulator;
		}

		public override void AddManipulator(Manipulator manipulator)
		{
			// The Contains check keeps a manipulator from being listed twice when it is added
			// again.
			if (!m_controlOutlines.Contains(manipulator))
			{
				m_controlOutlines.Add(manipulator);
			}
			foreach (ManipulatorController controller in manipulator.Controllers)
			{
				controller.AddListener(this);
			}
			RefreshControllersVisibility();
			RebuildFloor();
		}

		public override void RemoveManipulator(Manipulator manipulator)
		{
			// Point objects are disabled rather than destroyed and are dropped from the selection;
			// the rebuilt floor leaves this outline out.
			m_controlOutlines.Remove(manipulator);
			foreach (ManipulatorController controller in manipulator.Controllers)
			{
				controller.IsEnabled = false;
				m_selectedControllers.Remove(controller as BaseTranslateController);
			}
			RebuildFloor();
		}

		public void OnChange(Manipulator manipulator, ManipulatorController controller)
		{
			// A controller that has been disabled leaves the selection; every change rebuilds the
			// whole floor.
			if (!controller.IsEnabled)
			{
				m_selectedControllers.Remove(controller as BaseTranslateController);
			}
			RebuildFloor();
		}

		public void AddOutline(List<Vector3> localPoints)
		{
			Item item = ModifiedItem;
			// At least three points are needed for a polygon, and a null m_parent means Init has
			// not run.
			if (item == null || m_parent == null || localPoints.Count < 3)
			{
				Logger.LogError("Unable to add outline : item undefined or less than 3 points\n");
				return;
			}

			Manipulator manipulator = CreateOutlineManipulator(localPoints);
			int modifierIndex = Model.Modifiers.IndexOf(this);
			// The manipulator is added through AddManipulatorCommand with this modifier's index in
			// the model; if there is no command manager or the command is refused, it is
			// unregistered again.
			if (CommandManager.GetInstance() == null || !CommandManager.GetInstance().SetCommand<AddManipulatorCommand>(item as ModeledPointOfSaleItem, modifierIndex, manipulator))
			{
				manipulator.Unregister();
			}
		}

		public void DrawOutline()
		{
			// Drops any partial drawing and the selection; the outline is completed by a click in
			// OnMouseDown.
			m_mode = Mode.Drawing;
			m_drawnPoints.Clear();
			m_selectedControllers.Clear();
		}

		/// <summary>
		/// Moves the item pivot to the center of the outlines (at their lowest height) without moving the outlines.
		/// </summary>
		public void RecalculateItemPivot()
		{
			Item item = ModifiedItem;
			if (item == null || m_parent == null)
			{
				return;
			}

			// The bounds start from the first point instead of a default Bounds, which would
			// otherwise also take in the origin.
			bool any = false;
			Bounds bounds = new Bounds();
			foreach (Manipulator manipulator in m_controlOutlines)
			{
				foreach (ManipulatorController controller in manipulator.Controllers)
				{
					Vector3 point = ((BaseTranslateController)controller).ControlledTransform.localPosition;
					if (!any)
						bounds = new Bounds(point, Vector3.zero);
					else
						bounds.Encapsulate(point);
					any = true;
				}
			}
			if (!any)
			{
				return;
			}

			// Horizontal center at the lowest height; for example points with x in 0..4, z in 0..2
			// and y = 0 give a pivot of (2, 0, 1).
			Vector3 pivot = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
			// Moving the item onto the pivot and then subtracting the pivot from each local point
			// leaves the outlines where they were in the world.
			item.Transform.position = m_parent.TransformPoint(pivot);
			foreach (Manipulator manipulator in m_controlOutlines)
			{
				foreach (ManipulatorController controller in manipulator.Controllers)
				{
					((BaseTranslateController)controller).ControlledTransform.localPosition -= pivot;
				}
			}
			RebuildFloor();
			item.UpdateBoundsFull();
		}

		public void DeleteSelection()
		{
			Item item = ModifiedItem;
			var commandManager = CommandManager.GetInstance();
			// Iterates over a copy, since the commands can lead to RemoveManipulator or OnChange,
			// which remove entries from m_selectedControllers.
			foreach (BaseTranslateController controller in new List<BaseTranslateController>(m_selectedControllers))
			{
				Manipulator manipulator = controller.Manipulator;
				if (manipulator == null || !m_controlOutlines.Contains(manipulator))
					continue;

				// An outline with more than three points loses only this point; a triangle would
				// fall below three points, so the whole outline is removed instead.
				if (manipulator.Controllers.Count > 3)
					commandManager.SetCommand<RemoveManipulatorControllerCommand>(manipulator, manipulator.Controllers.IndexOf(controller));
				else
					commandManager.SetCommand<RemoveManipulatorCommand>(item as ModeledPointOfSaleItem, Model.Modifiers.IndexOf(this), manipulator);
			}
			m_selectedControllers.Clear();
		}

		public void BeginAddWallOpening(string itemExtId)
		{
			// The item id is used at the next click on the floor plane.
			m_mode = Mode.AddWallOpening;
			m_wallOpeningItemId = itemExtId;
		}

		public void OnSetItemVisibility(bool isVisible)
		{
			// The floor and the point controllers are hidden along with the item.
			m_isVisible = isVisible;
			if (m_floor != null)
			{
				m_floor.SetActive(isVisible);
			}
			RefreshControllersVisibility();
		}

		public void OnSetItemScale(Vector3 scale)
		{
			// Per-axis ratio of the new scale to the old one; going from (1,1,1) to (2,1,1)
			// doubles each point's x, and repeating (2,1,1) gives a ratio of 1 and no change.
			Vector3 ratio = new Vector3(scale.x / m_scale.x, scale.y / m_scale.y, scale.z / m_scale.z);
			m_scale = scale;
			foreach (Manipulator manipulator in m_controlOutlines)
			{
				foreach (ManipulatorController controller in manipulator.Controllers)
				{
					Transform point = ((BaseTranslateController)controller).ControlledTransform;
					point.localPosition = Vector3.Scale(point.localPosition, ratio);
				}
			}
			RebuildFloor();
		}

		public void SetDefaultMode()
		{
			m_mode = Mode.Default;
			m_drawnPoints.Clear();
			m_wallOpeningItemId = null;
			m_draggedController = null;
		}

		private void RefreshControllersVisibility()
		{
			foreach (Manipulator manipulator in m_controlOutlines)
			{
				foreach (ManipulatorController controller in manipulator.Controllers)
				{
					// Controllers are active only while the modifier is both enabled and visible.
					controller.IsEnabled = m_isEnabled && m_isVisible;
				}
			}
		}

		// Interaction

		public void Update()
		{
			// Prefers the main camera controller's camera and falls back to Camera.main; nothing
			// happens until Init has set m_parent.
			Camera camera = CameraController.Main != null ? CameraController.Main.Camera : Camera.main;
			if (camera == null || m_parent == null)
			{
				return;
			}

			Ray ray = camera.ScreenPointToRay(Input.mousePosition);
			Vector3 planePoint;
			// The snapped floor-plane hit under the mouse, shared by drawing, dragging and wall
			// placement.
			bool onPlane = RayOnFloorPlane(ray, out planePoint);

			if (Input.GetMouseButtonDown(0))
			{
				OnMouseDown(camera, onPlane, planePoint);
			}
			else if (m_draggedController != null && Input.GetMouseButton(0) && onPlane)
			{
				// The point follows the snapped hit while the button is held; NotifyListeners
				// leads to OnChange and a floor rebuild.
				m_draggedController.ControlledTransformPosition = planePoint;
				m_draggedController.NotifyListeners();
			}

			if (m_draggedController != null && Input.GetMouseButtonUp(0))
			{
				BaseTranslateController controller = m_draggedController;
				m_draggedController = null;
				Vector3 position = controller.ControlledTransformPosition;
				// A move longer than 1e-4 units (1e-8 squared) is put back to its start and
				// reapplied through SetTranslateControllerPositionCommand, so the whole drag
				// becomes one command; smaller moves leave the point in place with no command.
				if ((position - m_dragStartPosition).sqrMagnitude > 1e-8f)
				{
					controller.ControlledTransformPosition = m_dragStartPosition;
					CommandManager.GetInstance().SetCommand<SetTranslateControllerPositionCommand>(controller.Manipulator, controller.Manipulator.Controllers.IndexOf(controller), position);
				}
			}
		}

		private void OnMouseDown(Camera camera, bool onPlane, Vector3 planePoint)
		{
			if (m_mode == Mode.Drawing)
			{
				if (!onPlane)
					return;
				// Stored local to m_parent, so the drawn points stay with the item.
				Vector3 localPoint = m_parent.InverseTransformPoint(planePoint);
				// With at least three points, a click within PickPixelDistance pixels of the first
				// point on screen closes the outline and the click itself is not added; any other
				// click appends a point.
				if (m_drawnPoints.Count >= 3 && ((Vector2)camera.WorldToScreenPoint(m_parent.TransformPoint(m_drawnPoints[0])) - (Vector2)Input.mousePosition).magnitude < PickPixelDistance)
				{
					AddOutline(new List<Vector3>(m_drawnPoints));
					SetDefaultMode();
				}
				else
				{
					m_drawnPoints.Add(localPoint);
				}
				return;
			}

			if (m_mode == Mode.AddWallOpening)
			{
				// A click off the plane keeps waiting in wall-opening mode.
				if (onPlane)
					AddWallOpening(planePoint);
				return;
			}

			BaseTranslateController picked = PickController(camera);
			// Ctrl or Shift adds to the selection; otherwise any click, even on empty space,
			// clears it first.
			bool additive = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
			if (!additive)
				m_selectedControllers.Clear();
			if (picked != null)
			{
				if (!m_selectedControllers.Contains(picked))
					m_selectedControllers.Add(picked);
				// Dragging starts at once on the picked point, and its start position is kept for
				// the release.
				m_draggedController = picked;
				m_dragStartPosition = picked.ControlledTransformPosition;
			}
		}

		private BaseTranslateController PickController(Camera camera)
		{
			BaseTranslateController picked = null;
			// Starting at PickPixelDistance means only points closer than 10 pixels qualify and
			// the closest one wins; screen.z > 0 skips points behind the camera.
			float nearest = PickPixelDistance;
			foreach (Manipulator manipulator in m_controlOutlines)
			{
				foreach (ManipulatorController controller in manipulator.Controllers)
				{
					var translateController = (BaseTranslateController)controller;
					Vector3 screen = camera.WorldToScreenPoint(translateController.ControlledTransformPosition);
					float distance = new Vector2(screen.x - Input.mousePosition.x, screen.y - Input.mousePosition.y).magnitude;
					if (screen.z > 0 && distance < nearest)
					{
						nearest = distance;
						picked = translateController;
					}
				}
			}
			return picked;
		}

		private bool RayOnFloorPlane(Ray ray, out Vector3 point)
		{
			point = Vector3.zero;
			// The plane passes through m_parent's origin with normal m_parent.up; the hit distance
			// is dot(origin − rayOrigin, n) / dot(direction, n), and near-parallel rays or hits
			// behind the ray return false.
			Vector3 normal = m_parent.up;
			float denominator = Vector3.Dot(ray.direction, normal);
			if (Mathf.Abs(denominator) < Mathf.Epsilon)
				return false;
			float distance = Vector3.Dot(m_parent.position - ray.origin, normal) / denominator;
			if (distance < 0)
				return false;

			point = ray.GetPoint(distance);
			if (IsSnapEnabled)
			{
				// Snapping rounds the local x and z to SnapStep and keeps the local y.
				Vector3 local = m_parent.InverseTransformPoint(point);
				local.x = Mathf.Round(local.x / SnapStep) * SnapStep;
				local.z = Mathf.Round(local.z / SnapStep) * SnapStep;
				point = m_parent.TransformPoint(local);
			}
			return true;
		}

		private void AddWallOpening(Vector3 point)
		{
			Vector3 closest = point;
			Vector3 edgeDirection = m_parent.right;
			// With no outlines, the click point and m_parent.right are used unchanged.
			float nearest = Mathf.Infinity;
			foreach (Manipulator manipulator in m_controlOutlines)
			{
				List<ManipulatorController> controllers = manipulator.Controllers;
				for (int i = 0; i < controllers.Count; ++i)
				{
					Vector3 a = ((BaseTranslateController)controllers[i]).ControlledTransformPosition;
					// The modulo adds the closing edge from the last point back to the first.
					Vector3 b = ((BaseTranslateController)controllers[(i + 1) % controllers.Count]).ControlledTransformPosition;
					Vector3 ab = b - a;
					// t is clamped to [0, 1] so the candidate stays on the segment, and a
					// zero-length edge uses a; for a = (0,0,0), b = (4,0,0) and a click at
					// (5,0,1), t = 20 / 16 = 1.25 is clamped to 1, giving (4,0,0).
					float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / ab.sqrMagnitude) : 0f;
					Vector3 candidate = a + t * ab;
					float distance = (candidate - point).sqrMagnitude;
					if (distance < nearest)
					{
						nearest = distance;
						closest = candidate;
						edgeDirection = ab.normalized;
					}
				}
			}

			// The opening faces across the edge within the floor plane; an edge along +x with up
			// +y gives a forward of (1,0,0) × (0,1,0) = (0,0,1).
			Quaternion rotation = Quaternion.LookRotation(Vector3.Cross(edgeDirection, m_parent.up), m_parent.up);
			// The opening is created through CreateItemCommand under the modified item, then the
			// default mode returns.
			CommandManager.GetInstance().SetCommand<CreateItemCommand>(m_wallOpeningItemId, false, null, closest, rotation, (Node)ModifiedItem, DropSnapType.Default, true, null);
			SetDefaultMode();
		}

		// Floor mesh

		private void RebuildFloor()
		{
			// Does nothing before Init.
			if (m_parent == null)
			{
				return;
			}

			var vertices = new List<Vector3>();
			var triangles = new List<int>();
			foreach (Manipulator manipulator in m_controlOutlines)
			{
				var polygon = new List<Vector3>();
				foreach (ManipulatorController controller in manipulator.Controllers)
				{
					polygon.Add(((BaseTranslateController)controller).ControlledTransform.localPosition);
				}
				// Indices are offset by the vertex count so far, because all outlines share one
				// mesh; the polygon's vertices are appended afterwards.
				Triangulate(polygon, vertices.Count, triangles);
				vertices.AddRange(polygon);
			}

			// The floor is created once, parented without keeping the world position so that mesh
			// coordinates match the points' local positions.
			if (m_floor == null)
			{
				m_floor = new GameObject("floor");
				m_floor.layer = LayerDefines.pickable;
				m_floor.transform.SetParent(m_parent, false);
				m_floor.AddComponent<MeshFilter>().sharedMesh = new Mesh();
				m_floor.AddComponent<MeshRenderer>();
				m_floor.AddComponent<CustomMeshCollider>();
				m_floor.AddComponent<Pickable>();
				m_floor.SetActive(m_isVisible);
			}

			Mesh mesh = m_floor.GetComponent<MeshFilter>().sharedMesh;
			// Clearing first keeps the new vertex array from being checked against the old
			// triangle indices.
			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.triangles = triangles.ToArray();
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			var meshCollider = m_floor.GetComponent<CustomMeshCollider>();
			// The collider gets the new mesh, and the snap data is invalidated so snapping uses
			// the new floor.
			meshCollider.SetMesh(mesh, true);
			if (SnapManager.GetInstance() != null)
			{
				SnapManager.GetInstance().InvalidateMeshColliderData(meshCollider);
			}
		}

		/// <summary>
		/// Ear clipping of a simple polygon lying in the local XZ plane; triangles face up.
		/// </summary>
		private static void Triangulate(List<Vector3> polygon, int offset, List<int> triangles)
		{
			// Remaining polygon vertices; one is removed each time an ear is clipped.
			var indices = new List<int>();
			for (int i = 0; i < polygon.Count; ++i)
			{
				indices.Add(i);
			}

			// The shoelace sum's sign gives the winding in XZ; for example (0,0), (1,0), (1,1),
			// (0,1) as (x, z) sums to 0 + 1 + 1 + 0 = 2, so the orientation is 1.
			float area = 0f;
			for (int i = 0; i < polygon.Count; ++i)
			{
				Vector3 a = polygon[i];
				Vector3 b = polygon[(i + 1) % polygon.Count];
				area += a.x * b.z - b.x * a.z;
			}
			float orientation = area >= 0 ? 1f : -1f;

			// Caps the loop at 10000 passes; it also stops as soon as a pass finds no ear, leaving
			// the rest untriangulated.
			int guard = 0;
			while (indices.Count > 2 && guard++ < 10000)
			{
				bool clipped = false;
				for (int i = 0; i < indices.Count; ++i)
				{
					int ia = indices[(i + indices.Count - 1) % indices.Count], ib = indices[i], ic = indices[(i + 1) % indices.Count];
					Vector3 a = polygon[ia], b = polygon[ib], c = polygon[ic];
					// Reflex or collinear corners are not ears relative to the polygon's winding.
					if (Cross2(a, b, c) * orientation <= 0f)
						continue;

					bool containsPoint = false;
					foreach (int other in indices)
					{
						// The ear is rejected if any other remaining vertex lies inside its
						// triangle or on its edges.
						if (other != ia && other != ib && other != ic && InTriangle(polygon[other], a, b, c, orientation))
						{
							containsPoint = true;
							break;
						}
					}
					if (containsPoint)
						continue;

					// The index order depends on the winding so that each triangle faces local up
					// under Unity's clockwise front faces.
					if (orientation > 0)
						triangles.AddRange(new[] { offset + ia, offset + ic, offset + ib });
					else
						triangles.AddRange(new[] { offset + ia, offset + ib, offset + ic });
					indices.RemoveAt(i);
					clipped = true;
					break;
				}
				if (!clipped)
					break;
			}
		}

		private static float Cross2(Vector3 a, Vector3 b, Vector3 c)
		{
			// 2D cross product of ab and ac in XZ; its sign gives which side of ab the point c
			// lies on.
			return (b.x - a.x) * (c.z - a.z) - (b.z - a.z) * (c.x - a.x);
		}

		private static bool InTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, float orientation)
		{
			// Inclusive test: a point on an edge counts as inside.
			return Cross2(a, b, p) * orientation >= 0f && Cross2(b, c, p) * orientation >= 0f && Cross2(c, a, p) * orientation >= 0f;
		}
	}
}

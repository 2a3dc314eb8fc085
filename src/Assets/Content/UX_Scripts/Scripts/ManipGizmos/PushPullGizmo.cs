/*
 * Lets the user drag one face of a single item's box along its normal and commits the result as a
 * resize. Activate and UpdateGizmo fit this object to the item's center, rotation and full size.
 * BeginDrag picks the face from the picked normal, and Drag keeps the pushed distance from the
 * mouse ray. EndDrag turns that distance into a scale factor and a new node position, sent as a
 * PushPullCommand. Drag and EndDrag use the face chosen by the last BeginDrag.
 */
using LORREDOR.Displayer.Commands;
using UnityEngine;

/// <summary>
/// Push/pull handles on the faces of one item's box.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/ManipGizmos/PushPullGizmo")]
public class PushPullGizmo : MonoBehaviour
{
	private static PushPullGizmo m_instance;
	public static PushPullGizmo GetInstance()
	{
		return m_instance;
	}

	private bool m_isActive;
	private bool m_isDragging;
	private Vector3 m_faceAxis;
	private Vector3 m_faceNormal;
	private Vector3 m_facePoint;
	private float m_pushDistance;

	public Item AffectedNode { get; set; }

	private void Awake()
	{
		// The first instance wins. Later instances only log and are never returned by GetInstance.
		if(m_instance == null)
		{
			m_instance = this;
		}
		else
		{
			Logger.LogError("Push pull gizmo must be a singleton!\n");
		}
	}

	public bool IsActive()
	{
		return m_isActive;
	}

	public void Activate()
	{
		if(AffectedNode == null)
		{
			m_isActive = false;
			return;
		}
		m_isActive = true;
		UpdateGizmo();
	}

	public void Deactivate()
	{
		m_isActive = false;
	}

	public void UpdateGizmo()
	{
		if(AffectedNode == null)
		{
			return;
		}
		transform.position = AffectedNode.GetCenter();
		transform.rotation = AffectedNode.Transform.rotation;
		// Extents are half sizes, so doubling them gives the full box size used as scale.
		transform.localScale = 2f * AffectedNode.GetExtents();
	}

	public void HideGizmo()
	{
		m_isActive = false;
	}

	public bool IsDragging()
	{
		return m_isDragging;
	}

	/// <summary>
	/// Starts pushing or pulling the face of the affected item under the pick.
	/// </summary>
	public void BeginDrag(PickInfo pickInfo)
	{
		// A drag starts only when the gizmo is active and the pick lands on the affected item
		// itself.
		m_isDragging = m_isActive && pickInfo.pickable != null && pickInfo.pickable.Node == AffectedNode;
		if(!m_isDragging)
		{
			return;
		}
		// The picked normal is snapped to the item's dominant local axis, keeping its sign. For
		// example, the local normal (0.1, -0.9, 0.2) gives the face axis (0, -1, 0).
		Vector3 localNormal = AffectedNode.Transform.InverseTransformDirection(pickInfo.pickNormal);
		int axis = MainAxis(localNormal);
		m_faceAxis = Vector3.zero;
		m_faceAxis[axis] = Mathf.Sign(localNormal[axis]);
		m_faceNormal = AffectedNode.Transform.TransformDirection(m_faceAxis);
		m_facePoint = pickInfo.pickPoint;
		m_pushDistance = 0f;
	}

	/// <summary>
	/// Follows the mouse along the face normal: the pushed distance is where the mouse ray comes closest to the normal's line.
	/// </summary>
	public void Drag(Vector3 screenPosition)
	{
		Ray ray = CameraController.Main.Camera.ScreenPointToRay(screenPosition);
		Vector3 toFace = m_facePoint - ray.origin;
		float cos = Vector3.Dot(m_faceNormal, ray.direction);
		// Skipped when the ray is parallel to the face normal (cos² close to 1), in which case the
		// previous distance stays.
		if(1f - cos * cos > Mathf.Epsilon)
		{
			// Parameter s of the point on the line facePoint + s*faceNormal that is closest to the
			// ray, for unit vectors. A positive s pushes outward.
			m_pushDistance = (cos * Vector3.Dot(ray.direction, toFace) - Vector3.Dot(m_faceNormal, toFace)) / (1f - cos * cos);
		}
	}

	/// <summary>
	/// Resizes the item by the pushed distance, its opposite face staying in place, as an undoable command.
	/// </summary>
	public void EndDrag()
	{
		m_isDragging = false;
		int axis = MainAxis(m_faceAxis);
		float extent = AffectedNode.GetExtents()[axis];
		// Pushing by d adds d to the full size 2*extent. For example, extent 1 and d 0.5 give a
		// factor of 1.25. A pull of 2*extent or more gives a factor of 0 or less, and nothing is
		// sent.
		float factor = 1f + m_pushDistance / (2f * extent);
		if(Mathf.Abs(m_pushDistance) < Mathf.Epsilon || factor <= 0f)
		{
			return;
		}

		Transform nodeTransform = AffectedNode.Transform;
		Transform assetTransform = AffectedNode.AssetTransform;
		Vector3 assetLocalScale = assetTransform.localScale;
		// Scales the asset axis that matches the face normal. This may be a different index than
		// the node axis when the asset is rotated inside the node.
		assetLocalScale[MainAxis(assetTransform.InverseTransformDirection(m_faceNormal))] *= factor;

		// The opposite face is measured from the asset origin along the face axis. Scaling about
		// that origin moves the face by (factor-1) times that offset, so the node is shifted back
		// by the same amount to hold the face in place.
		Vector3 oppositeFace = AffectedNode.GetLocalCenter() - extent * m_faceAxis;
		Vector3 assetOrigin = nodeTransform.InverseTransformPoint(assetTransform.position);
		Vector3 nodePosition = nodeTransform.TransformPoint((1f - factor) * Vector3.Dot(oppositeFace - assetOrigin, m_faceAxis) * m_faceAxis);

		CommandManager.GetInstance().SetCommand<PushPullCommand>(AffectedNode.Reference, nodePosition, assetTransform.localPosition, assetLocalScale);
	}

	private static int MainAxis(Vector3 direction)
	{
		Vector3 size = new Vector3(Mathf.Abs(direction.x), Mathf.Abs(direction.y), Mathf.Abs(direction.z));
		// Ties go to x, then to y.
		return size.x >= size.y && size.x >= size.z ? 0 : (size.y >= size.z ? 1 : 2);
	}
}

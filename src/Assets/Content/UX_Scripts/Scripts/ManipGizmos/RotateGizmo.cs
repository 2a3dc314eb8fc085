/*
 * Keeps a ring placed at the center of the first selected node and turned like that node. It adds
 * up the angles applied since the last Activate, which resets the sum to zero. UpdateGizmo follows
 * the node again after each rotation step and shows the gizmo even if it had been hidden.
 */
using UnityEngine;

/// <summary>
/// Rotation ring around the center of the selection, showing the last rotation angle.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/ManipGizmos/RotateGizmo")]
public class RotateGizmo : MonoBehaviour
{
	private static RotateGizmo m_instance;
	public static RotateGizmo GetInstance()
	{
		return m_instance;
	}

	private bool m_isActive;
	private float m_angle;

	private void Awake()
	{
		if(m_instance == null)
		{
			m_instance = this;
		}
		else
		{
			Logger.LogError("Rotate gizmo must be a singleton!\n");
		}
	}

	public bool IsActive()
	{
		return m_isActive;
	}

	public void Activate()
	{
		var selection = ManipulationsManager.GetInstance() != null ? ManipulationsManager.GetInstance().SelectedNodes : null;
		if(selection == null || selection.Count == 0)
		{
			HideGizmo();
			return;
		}

		Transform reference = selection[0].Transform;
		transform.position = selection[0].GetCenter();
		transform.rotation = reference.rotation;
		m_angle = 0f;
		m_isActive = true;
	}

	public void UpdateGizmo(float angle)
	{
		// The angle is added even when there is no selection to follow.
		m_angle += angle;
		var selection = ManipulationsManager.GetInstance() != null ? ManipulationsManager.GetInstance().SelectedNodes : null;
		if(selection != null && selection.Count > 0)
		{
			transform.position = selection[0].GetCenter();
			transform.rotation = selection[0].Transform.rotation;
		}
		m_isActive = true;
	}

	public void HideGizmo()
	{
		m_isActive = false;
	}
}

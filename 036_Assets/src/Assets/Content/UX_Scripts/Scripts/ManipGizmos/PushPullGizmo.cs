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

	public Item AffectedNode { get; set; }

	private void Awake()
	{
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
		transform.localScale = 2f * AffectedNode.GetExtents();
	}

	public void HideGizmo()
	{
		m_isActive = false;
	}
}

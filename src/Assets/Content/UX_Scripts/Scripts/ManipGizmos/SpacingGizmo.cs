/*
 * Spacing version of the side-quad gizmo. Hovering a side previews an even distribution of the
 * processed nodes along that side's axis, leaving the side moves the nodes back, and a click sends
 * a DistributeSpaceCommand for the side. Distribute applies the same layout directly to a given
 * node list.
 */
using System.Collections.Generic;
using LORREDOR.Displayer.Commands;
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Scene/ManipGizmos/SpacingGizmo")]
public class SpacingGizmo : AlignSpacingGizmoBase
{
	private static SpacingGizmo m_instance;
	public static SpacingGizmo GetInstance()
	{
		return m_instance;
	}

	public override void Awake()
	{
		base.Awake();
		if(m_instance == null)
		{
			m_instance = this;
		}
		else
		{
			Logger.LogError("Spacing gizmo must be a singleton!\n");
		}
	}

	protected override void SendCommand()
	{
		CommandManager.GetInstance().SetCommand<DistributeSpaceCommand>(m_currentSideName, false);
	}

	protected override void OnSideEnter()
	{
		DistributeProcessedNodes(m_currentSideName, false);
	}

	protected override void OnSideExit()
	{
		ResetNodesToAlignPositions();
	}

	protected override void OnSelectionChanged(List<Node> nodes)
	{
		// Re-activates only while the manager is in spacing mode. m_manipulationManager is set in
		// Start before this callback is registered.
		if(m_manipulationManager.ManipMode == ManipMode.Spacing)
			Activate();
	}

	/// <summary>
	/// Spreads the nodes along the axis of the side with equal gaps between their boxes; the two outer nodes stay.
	/// </summary>
	public void Distribute(List<Node> selectedNodes, string sideName, bool overrideSortingBySize)
	{
		IgnoreRayCast();
		ComputeNodesBBoxes(selectedNodes);
		m_currentSideName = sideName;
		DistributeProcessedNodes(sideName, overrideSortingBySize);
	}

	private void DistributeProcessedNodes(string sideName, bool overrideSortingBySize)
	{
		int count = m_nodesToProcess.Count;
		if(count < 2)
		{
			return;
		}

		Vector3 sideNormal = GetSideNormal(sideName);
		Vector3 axis = -sideNormal;
		// Index into the reference-frame extents for the side's axis, the same mapping as
		// AbsLocal.
		int axisIndex = (sideName == "left" || sideName == "right") ? 0 : ((sideName == "top" || sideName == "bottom") ? 1 : 2);

		var order = new List<int>();
		for(int i = 0; i < count; i++)
		{
			order.Add(i);
		}
		if(overrideSortingBySize)
		{
			// With overrideSortingBySize, nodes are ordered smallest first by their size on the
			// axis instead of by their position.
			order.Sort((a, b) => m_nodesToProcessBBoxes[a].extents[axisIndex].CompareTo(m_nodesToProcessBBoxes[b].extents[axisIndex]));
		}
		else
		{
			order.Sort((a, b) => Vector3.Dot(m_nodesToProcessBBoxes[a].center, axis).CompareTo(Vector3.Dot(m_nodesToProcessBBoxes[b].center, axis)));
		}

		float totalSize = 0f;
		for(int i = 0; i < count; i++)
		{
			totalSize += 2f * m_nodesToProcessBBoxes[i].extents[axisIndex];
		}
		// The free space is shared by count-1 gaps. For example, a total length of 10 with boxes
		// of 2, 3 and 1 gives (10-6)/2 = 2. The gap turns negative when the boxes are longer than
		// the overall box.
		float gap = (2f * m_globalBboxExtents[axisIndex] - totalSize) / (count - 1);

		// Start of the overall box along the axis. Each box is placed there, and start advances by
		// the box size plus the gap.
		float start = Vector3.Dot(m_globalBboxCenter, axis) - m_globalBboxExtents[axisIndex];
		var translations = new Vector3[count];
		for(int k = 0; k < count; k++)
		{
			int i = order[k];
			Bounds bbox = m_nodesToProcessBBoxes[i];
			float wanted = start + bbox.extents[axisIndex];
			translations[i] = (wanted - Vector3.Dot(bbox.center, axis)) * axis;
			start += 2f * bbox.extents[axisIndex] + gap;
		}

		for(int i = 0; i < count; i++)
		{
			Node node = m_nodesToProcess[i];
			Vector3 translation = translations[i];
			// Translate works in world space, and a child moves with its parent. So a node below a
			// processed ancestor subtracts that ancestor's translation and moves only by the
			// difference.
			for(Node parent = node.Parent; parent != null; parent = parent.Parent)
			{
				int parentIndex = m_nodesToProcess.IndexOf(parent);
				if(parentIndex >= 0)
				{
					translation -= translations[parentIndex];
					break;
				}
			}
			node.Transform.Translate(translation, Space.World);
		}
	}
}

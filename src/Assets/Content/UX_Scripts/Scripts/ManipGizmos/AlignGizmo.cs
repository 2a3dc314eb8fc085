/*
 * Singleton gizmo that aligns selected nodes against one side of their combined bounding box. Side
 * mode moves each node's face flush with that side; center mode centers nodes on the box center
 * along axes perpendicular to the side. Hovering a side previews the alignment and leaving it
 * restores the positions. A click logs the action and issues an AlignCommand with the current mode
 * and side. The public Align overload applies a given mode directly to a list of nodes.
 */
using System.Collections.Generic;
using LORREDOR.Utils;
using LORREDOR.Displayer.Commands;
using LORREDOR.Displayer.Scene;
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Scene/ManipGizmos/AlignGizmo")]
public class AlignGizmo : AlignSpacingGizmoBase
{
	private static AlignGizmo m_instance;
	public static AlignGizmo GetInstance()
	{ 
		return m_instance;
	}

	public override void Awake()
	{
		base.Awake();
		// Only the first instance is stored; later instances log an error but are not destroyed.
		if(m_instance == null)
		{
			m_instance = this;
		}
		else
		{
			Logger.LogError("Align gizmo must be a singleton!\n");
		}
	}
	
	protected override void SendCommand()
	{
		ActivityLogger.Instance.Log("align_gizmo_clicked");

		CommandManager.GetInstance().SetCommand<AlignCommand>(m_alignMode, m_currentSideName);
	}

	protected override void OnSideEnter()
	{
		Align();
	}

	protected override void OnSideExit()
	{
		ResetNodesToAlignPositions();
	}
	
	
	// align methods
	private void AlignSides()
	{	
		// Stored so that SendCommand replays the mode that was previewed.
		m_alignMode = AlignMode.ALIGN_SIDES;

		Vector3 dToBB = Vector3.zero;
		
		float bbThickness = 0;
		
		// dToBB is the chosen side's outward direction in the reference node's axes, and
		// bbThickness is the global box's half extent along it. An unrecognised side name leaves
		// both at zero.
		if(m_currentSideName.Equals("front"))
		{
			dToBB = m_referenceNodeTransform.forward;

			bbThickness = m_globalBboxExtents.z;
		}
		else if(m_currentSideName.Equals("back"))
		{
			dToBB = -m_referenceNodeTransform.forward;

			bbThickness = m_globalBboxExtents.z;
		}
		else if(m_currentSideName.Equals("left"))
		{
			dToBB = -m_referenceNodeTransform.right;

			bbThickness = m_globalBboxExtents.x;
		}
		else if(m_currentSideName.Equals("right"))
		{
			dToBB = m_referenceNodeTransform.right;

			bbThickness = m_globalBboxExtents.x;
		}
		else if(m_currentSideName.Equals("top"))
		{
			dToBB = m_referenceNodeTransform.up;

			bbThickness = m_globalBboxExtents.y;
		}
		else if (m_currentSideName.Equals("bottom"))
		{
			dToBB = -m_referenceNodeTransform.up;

			bbThickness = m_globalBboxExtents.y;
		}

		var parentNode     = default(Node);
		var parentsOffsets = Vector3.zero;
		// Nodes are handled in list order. A node that is a direct child of the previously handled
		// node has already moved with it, so the offsets accumulated so far are subtracted from
		// its translation.
		for (int i = 0; i < m_nodesToProcess.Count; ++i)
		{
			Node selectedNode = m_nodesToProcess[i];
			Bounds nodeBB     = m_nodesToProcessBBoxes[i];
			
			float bbThicknessSelection = 0;
			if(m_currentSideName.Equals("front"))
			{
				bbThicknessSelection = nodeBB.extents.z;
			}
			else if(m_currentSideName.Equals("back"))
			{
				bbThicknessSelection = nodeBB.extents.z;
			}
			else if(m_currentSideName.Equals("left"))
			{
				bbThicknessSelection = nodeBB.extents.x;
			}
			else if(m_currentSideName.Equals("right"))
			{
				bbThicknessSelection = nodeBB.extents.x;
			}
			else if(m_currentSideName.Equals("top"))
			{
				bbThicknessSelection = nodeBB.extents.y;
			}
			else if (m_currentSideName.EndsWith("bottom"))
			{
				bbThicknessSelection = nodeBB.extents.y;
			}

			// Moves the node's face onto the global face. Example: with dToBB forward, global
			// center z 0 and extent 2, and a node centered at z 0.5 with extent 0.5, the face sits
			// at 1. That gives 1 − 2 = −1, negated to +1, so the face ends at 2.
			Vector3 	translation = ((-(Vector3.Dot(nodeBB.center + bbThicknessSelection * dToBB - m_globalBboxCenter, dToBB) - bbThickness)) * dToBB);
			if (parentNode != null && selectedNode.Parent == parentNode)
			{
				translation -= parentsOffsets;
			}
			parentNode =  selectedNode;
			parentsOffsets += translation;

			selectedNode.Transform.Translate(translation, Space.World);
		}
	}
	
	private void AlignCenters()
	{	
		m_alignMode = AlignMode.ALIGN_CENTERS;

		// The side normal in reference-local space shows which local axis the side faces.
		Vector3 localSideNormal = m_referenceNodeTransform.InverseTransformDirection(GetSideNormal(m_currentSideName));
		// Without a unique root, nodes are centered along just one perpendicular axis: the one
		// along which the global box is thinner.
		if (!m_selectionHasUniqueRoot)
		{
			var dir = Vector3.zero;

			if(Mathf.Abs(localSideNormal.x) > .99f)
			{
				if (m_globalBboxExtents.y > m_globalBboxExtents.z)
				{
					dir = m_referenceNodeTransform.forward;
				}
				else
				{
					dir = m_referenceNodeTransform.up;
				}
			}
			else if(Mathf.Abs(localSideNormal.y) > .99f)
			{
				if (m_globalBboxExtents.x > m_globalBboxExtents.z)
				{
					dir = m_referenceNodeTransform.forward;
				}
				else
				{
					dir = m_referenceNodeTransform.right;
				}
			}
			else if(Mathf.Abs(localSideNormal.z) > .99f)
			{
				if (m_globalBboxExtents.x > m_globalBboxExtents.y)
				{
					dir = m_referenceNodeTransform.up;
				}
				else
				{
					dir = m_referenceNodeTransform.right;
				}
			}

			for (int i = 0; i < m_nodesToProcess.Count; ++i)
			{
				Node selectedNode = m_nodesToProcess[i];
				Bounds nodeBB     = m_nodesToProcessBBoxes[i];
				// Moves each node's box center onto the global center along dir only.
				Vector3 translation        = (Vector3.Dot(m_globalBboxCenter - nodeBB.center, dir)) * dir;
				selectedNode.Transform.Translate(translation, Space.World);
			}
		}
		else
		{
			// we try to preserve relative nodes positions
			Vector3 dir = Vector3.zero;
			Vector3 dir2 = Vector3.zero;

			if(Mathf.Abs(localSideNormal.x) > .99f)
			{
				dir = m_referenceNodeTransform.forward;
				dir2 = m_referenceNodeTransform.up;
			}
			else if(Mathf.Abs(localSideNormal.y) > .99f)
			{
				dir = m_referenceNodeTransform.forward;
				dir2 = m_referenceNodeTransform.right;
			}
			else if(Mathf.Abs(localSideNormal.z) > .99f)
			{
				dir = m_referenceNodeTransform.up;
				dir2 = m_referenceNodeTransform.right;
			}

			var parentNode     = default(Node);
			var parentsOffsets = Vector3.zero;
			for (int i = 0; i < m_nodesToProcess.Count; ++i)
			{
				Node selectedNode = m_nodesToProcess[i];
				Bounds nodeBB = m_nodesToProcessBBoxes[i];
				
				// The second projection subtracts the first translation so the two axes are not
				// counted twice; together they center the node on both perpendicular axes.
				Vector3 translation = Vector3.Dot(m_globalBboxCenter - nodeBB.center, dir) * dir;
				
				translation += Vector3.Dot(m_globalBboxCenter - nodeBB.center - translation, dir2) * dir2;

				if (parentNode != null && selectedNode.Parent == parentNode)
				{
					translation -= parentsOffsets;
				}
				parentNode =  selectedNode;
				parentsOffsets += translation;
				selectedNode.Transform.Translate(translation, Space.World);
			}
		}
	}

	private void Align()
	{
		// Without a hovered side quad, the preview does nothing.
		if(m_currentSideQuadRenderer != null)
		{
			// A side quad facing along the align plane normal (dot of at least 0.99) selects
			// center alignment; any other side aligns faces.
			if(Vector3.Dot(m_alignPlaneNormal, -m_currentSideQuadRenderer.transform.forward) >= .99f)
				AlignCenters();
			else
				AlignSides();
		}
	}

	public void Align(List<Node> selectedNodes, AlignMode alignMode, string alignSideName)
	{
		IgnoreRayCast();

		// The boxes must be computed first, since both align methods read them and the global
		// bounds.
		ComputeNodesBBoxes(selectedNodes);
		m_currentSideName = alignSideName;
		
		if(alignMode == AlignMode.ALIGN_CENTERS)
		{
			AlignCenters();
		}
		else // AlignMode.ALIGN_SIDES
		{
			AlignSides();
		}
	}
	
	protected override void OnSelectionChanged(List<Node> nodes)
	{
		// Reacts only while the manipulation mode is Align.
		if(m_manipulationManager.ManipMode == ManipMode.Align)
			Activate();
	}
}

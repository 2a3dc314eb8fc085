/*
 * Undoable command that places a HUD ruler between two points, each with a normal and an optional
 * parent node. The first Do builds the ruler through HUDRuler.Create and keeps its reference. Undo
 * and redo only flip the ruler's IsDeleted flag. The ruler is destroyed only when the command
 * leaves the redo history.
 */
using LORREDOR.Command;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
	public class AddRulerCommand : ICommand
	{
		private int m_id;
		private Vector3 m_start;
		private Vector3 m_startNormal;
		private NodeReference m_startParentNodeRef;
		private Vector3 m_end;
		private Vector3 m_endNormal;
		private NodeReference m_endParentNodeRef;
		private HUDRulerReference m_createdRulerRef;

		#region ICommand implementation

		public AddRulerCommand()
		{
		}

		public AddRulerCommand(int id, Vector3 start, Vector3 startNormal, Node startParentNode, Vector3 end, Vector3 endNormal, Node endParentNode)
		{
			m_id = id;
			m_start = start;
			m_startNormal = startNormal;
			// Parent nodes are stored as references and resolved back to nodes in Do. A null
			// parent gives a null reference here and a null node there.
			m_startParentNodeRef = startParentNode != null ? startParentNode.Reference : null;
			m_end = end;
			m_endNormal = endNormal;
			m_endParentNodeRef = endParentNode != null ? endParentNode.Reference : null;
			m_createdRulerRef = null;
		}

		public string GetName()
		{
			return m_name;
		}

		public bool Do()
		{
			if (m_createdRulerRef == null)
			{
				// When ManipulationsManager has a current ruler, its start and end mesh colliders
				// and vertex ids are copied into the new ruler. Otherwise null colliders and -1
				// vertex ids are passed.
				HUDRuler relatedRuler = ManipulationsManager.GetInstance().CurrentRuler;
				if (relatedRuler != null)
				{
					m_createdRulerRef = HUDRuler.Create(
						m_id,
						m_start, m_startNormal, m_startParentNodeRef != null ? m_startParentNodeRef.Node : null, relatedRuler.StartPoint.parentMeshCollider, relatedRuler.StartPoint.vertexId1, relatedRuler.StartPoint.vertexId2,
						m_end, m_endNormal, m_endParentNodeRef != null ? m_endParentNodeRef.Node : null, relatedRuler.EndPoint.parentMeshCollider, relatedRuler.EndPoint.vertexId1, relatedRuler.EndPoint.vertexId2
					).Reference;
				}
				else
				{
					m_createdRulerRef = HUDRuler.Create(
						m_id,
						m_start, m_startNormal, m_startParentNodeRef != null ? m_startParentNodeRef.Node : null, null, -1, -1,
						m_end, m_endNormal, m_endParentNodeRef != null ? m_endParentNodeRef.Node : null, null, -1, -1
					).Reference;
				}
			}
			else
			{
				// Redo path: reuses the ruler built by the first Do instead of creating a second
				// ruler with the same id.
				m_createdRulerRef.Ruler.IsDeleted = false;
			}
			return true;
		}

		public void Undo()
		{
			if (m_createdRulerRef != null && m_createdRulerRef.Ruler != null)
			{
				m_createdRulerRef.Ruler.IsDeleted = true;
			}
		}

		public void OnDiscardFromUndoHistory()
		{
		}

		public void OnDiscardFromRedoHistory()
		{
			// Destruction happens only here, once a redo can no longer bring the ruler back.
			if (m_createdRulerRef != null && m_createdRulerRef.Ruler != null)
			{
				m_createdRulerRef.Ruler.Destroy();
			}
		}
		#endregion

		private static string m_name = "AddRuler";
	}
}

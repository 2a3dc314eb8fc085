/*
 * Undoable command that creates a HUD note at a position, optionally attached to a parent node.
 * The first Do asks HUDNoteV2Manager to create the note and keeps its reference. Undo and any
 * later Do only toggle the note's IsDeleted flag. The note is destroyed through the manager only
 * when the command leaves the redo history.
 */
using LORREDOR.Command;
using LORREDOR.Displayer.Items;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
	public class AddNoteV2Command : ICommand
	{
		private NodeReference m_parentNodeRef;
		private Vector3 m_position;
		private HUDNoteV2Reference m_createdNoteRef;

		#region ICommand implementation

		public AddNoteV2Command()
		{
		}

		public AddNoteV2Command(Node parentNode, Vector3 position)
		{
			if (parentNode != null)
			{
				// A note placed on a bay's back panel, footer, header or left or right side is
				// reattached to the root assembled item of that part's model. That root may be
				// null, which leaves the note without a parent.
				if (parentNode is BayBackPanelItem || parentNode is BayFooterItem || parentNode is BayHeaderItem || parentNode is BayLeftSideItem || parentNode is BayRightSideItem)
				{
					parentNode = (parentNode as Item).Model.RootAssembledItem;
				}
			}

			m_parentNodeRef = parentNode != null ? parentNode.Reference : null;
			m_position = position;
			m_createdNoteRef = null;
		}

		public string GetName()
		{
			return m_name;
		}

		public bool Do()
		{
			// Null only before the first Do, so a redo restores the same note instead of creating
			// another one.
			if (m_createdNoteRef == null)
			{
				m_createdNoteRef = HUDNoteV2Manager.Instance.CreateNote(m_parentNodeRef != null ? m_parentNodeRef.Node : null, m_position, true).Reference;
			}
			else
			{
				m_createdNoteRef.Note.IsDeleted = false;
			}
			return true;
		}

		public void Undo()
		{
			if (m_createdNoteRef != null && m_createdNoteRef.Note != null)
			{
				m_createdNoteRef.Note.IsDeleted = true;
			}
		}

		public void OnDiscardFromUndoHistory()
		{
		}

		public void OnDiscardFromRedoHistory()
		{
			if (m_createdNoteRef != null && m_createdNoteRef.Note != null)
			{
				HUDNoteV2Manager.Instance.DestroyNote(m_createdNoteRef.Note);
			}
		}
		#endregion

		private static string m_name = "AddNoteV2";
	}
}

/*
 * Undoable command that adds one node to the ManipulationsManager selection. The first Do saves
 * the manager's current and last pick info. A redo reapplies the saved current pick info before
 * adding the node again. Undo removes the node and restores the saved last pick info.
 */
using LORREDOR.Command;

namespace LORREDOR.Displayer.Commands
{
	public class AddToSelectionCommand : ICommand
	{
		private NodeReference m_nodeRef;
		private PickInfo m_lastPickInfo;
		private PickInfo m_pickInfo;
		/// <summary>
		/// False until the first Do, so both snapshots are taken only once and a redo does not
		/// overwrite them with later state.
		/// </summary>
		private bool m_lastPickInfoSaved;

		#region ICommand implementation

		public AddToSelectionCommand()
		{
		}

		public AddToSelectionCommand(Node node)
		{
			m_nodeRef = node != null ? node.Reference : null;
			m_lastPickInfo = new PickInfo();
			m_pickInfo = new PickInfo();
			m_lastPickInfoSaved = false;
		}

		public string GetName()
		{
			return m_name;
		}

		public bool Do()
		{
			// A missing or destroyed node makes Do return false without touching the selection or
			// the pick info.
			if (m_nodeRef == null || m_nodeRef.Node == null)
			{
				return false;
			}

			var manipulationsManager = ManipulationsManager.GetInstance();

			if (!m_lastPickInfoSaved)
			{
				m_pickInfo.Set(manipulationsManager.GetPickInfo());
				m_lastPickInfo.Set(manipulationsManager.GetLastPickInfo());
				m_lastPickInfoSaved = true;
			}
			else
			{
				manipulationsManager.SetPickInfo(m_pickInfo);
			}

			manipulationsManager.AddToSelection(m_nodeRef.Node);

			return true;
		}

		public void Undo()
		{
			var manipulationsManager = ManipulationsManager.GetInstance();

			manipulationsManager.RemoveFromSelection(m_nodeRef.Node);
			manipulationsManager.SetPickInfo(m_lastPickInfo);
		}

		public void OnDiscardFromUndoHistory()
		{
		}

		public void OnDiscardFromRedoHistory()
		{
		}
		#endregion

		private static string m_name = "AddToSelection";
	}
}

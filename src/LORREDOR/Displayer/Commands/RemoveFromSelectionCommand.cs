/*
 * Undoable command that takes a single node out of the ManipulationsManager selection and adds it
 * back on undo. The node is held through its NodeReference, which is checked before acting. The
 * first Do snapshots the manager's current and last pick info. A later Do (a redo) instead pushes
 * the saved current pick info back before removing. Undo re-adds the node and restores the saved
 * last pick info.
 */
namespace LORREDOR.Displayer.Commands
{
    public class RemoveFromSelectionCommand : Command.ICommand
    {
        private static string m_name = "RemoveFromSelection";

        private NodeReference m_nodeRef;
        private PickInfo m_lastPickInfo;
        private PickInfo m_pickInfo;
        /// <summary>
        /// Set by the first Do so that later calls replay the snapshot instead of overwriting it
        /// with state this command produced.
        /// </summary>
        private bool m_lastPickInfoSaved;

        public RemoveFromSelectionCommand() { }

        public RemoveFromSelectionCommand(Node node)
        {
            // A null node leaves the reference null, which makes Do return false.
            m_nodeRef = (null != node) ? node.Reference : null;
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
            // Fails when no node was given or when the reference no longer resolves to a node.
            if (m_nodeRef == null || m_nodeRef.Node == null)
            {
                return false;
            }

            ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();

            if (!m_lastPickInfoSaved)
            {
                //Save previous pick info
                m_pickInfo.Set(manipulationsManager.GetPickInfo());
                // The last pick info is what Undo restores; the current pick info is what a redo
                // restores.
                m_lastPickInfo.Set(manipulationsManager.GetLastPickInfo());
                m_lastPickInfoSaved = true;
            }
            else
            {
                //Set saved pick info
                manipulationsManager.SetPickInfo(m_pickInfo);
            }

            manipulationsManager.RemoveFromSelection(m_nodeRef.Node);

       

            return true;
        }

        public void Undo()
        {
            ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();
            // Re-adds the node first and then restores the pick info captured before the first Do.
            manipulationsManager.AddToSelection(m_nodeRef.Node);
            manipulationsManager.SetPickInfo(m_lastPickInfo);

      
        }

        public void OnDiscardFromUndoHistory()
        {
            //do nothing
        }

        public void OnDiscardFromRedoHistory()
        {
            //do nothing
        }
    }
}

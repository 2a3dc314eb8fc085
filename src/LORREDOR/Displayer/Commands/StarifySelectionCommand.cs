/*
 * An undoable command that sets every selected Item's star mark to one target state through the
 * star icons controller singleton. Do records only the items it actually changed, so Undo reverses
 * just those. Selected nodes that are not items, or that already match the target, are skipped.
 */
using System.Collections.Generic;
using LORREDOR.Command;

namespace LORREDOR.Displayer.Commands
{
    public class StarifySelectionCommand : ICommand
    {
        private static string m_name = "StarifySelection";
        /// <summary>
        /// The parameterless constructor leaves this false, so that command unstars.
        /// </summary>
        private bool m_starify;
        private List<NodeReference> m_changedNodeRefs;

        public StarifySelectionCommand()
        {
            m_changedNodeRefs = new List<NodeReference>();
        }

        public StarifySelectionCommand(bool starify)
        {
            m_starify = starify;
            m_changedNodeRefs = new List<NodeReference>();
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            var controller = HUDStarItemIconsController.Instance;
            if (controller == null)
            {
                // Without a controller nothing is changed or recorded.
                return false;
            }

            // Cleared so that a repeated Do records only its own changes.
            m_changedNodeRefs.Clear();
            foreach (Node node in ManipulationsManager.GetInstance().SelectedNodes)
            {
                var item = node as Item;
                if (item == null || controller.IsNodeStarified(item) == m_starify)
                {
                    continue;
                }
                SetStarified(controller, item, m_starify);
                m_changedNodeRefs.Add(item.Reference);
            }
            // False when every selected item already matched.
            return m_changedNodeRefs.Count > 0;
        }

        public void Undo()
        {
            var controller = HUDStarItemIconsController.Instance;
            for (int i = 0; i < m_changedNodeRefs.Count; i++)
            {
                // References are resolved again, and those that no longer give an Item are
                // skipped.
                var item = m_changedNodeRefs[i].Node as Item;
                if (item != null)
                {
                    SetStarified(controller, item, !m_starify);
                }
            }
        }

        private static void SetStarified(HUDStarItemIconsController controller, Item item, bool starify)
        {
            if (starify)
                controller.StarifyNode(item);
            else
                controller.UnstarifyNode(item);
        }

        public void OnDiscardFromUndoHistory() { }
        public void OnDiscardFromRedoHistory() { }
    }
}

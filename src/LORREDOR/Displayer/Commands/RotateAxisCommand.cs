/*
 * Undoable command that advances the up-axis mapping of each eligible selected item to the next
 * UpAxisMapping value, wrapping back to Up after the last. Do records each affected item's
 * previous mapping, keyed by NodeReference, and Undo writes those mappings back. Bay items, items
 * shown as mannequins, and assembled items without exactly one child are skipped; an assembled
 * item with one child has that child changed instead. Around each change the PushPullGizmo is
 * deactivated if it targets that item and reactivated afterwards. SetUpAxis removes the item's
 * axis snap offset, sets the axis and reapplies the offset.
 */
using System.Collections.Generic;
using LORREDOR.Manipulation;
using LORREDOR.Manipulation.Controller;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class RotateAxisCommand : Command.ICommand
    {
        private static string m_name = "RotateAxis";

        /// <summary>
        /// Holds the state Undo restores; refilled on every Do.
        /// </summary>
        private Dictionary<NodeReference, UpAxisMapping> m_itemsPreviousUpAxisMapping;

        public RotateAxisCommand() { }

        /// <summary>
        /// Steps by one through the enum's integer values, treating the value count as the wrap
        /// point; with three values, 0 gives 1, 1 gives 2, and 2 wraps to the value of Up.
        /// </summary>
        private int GetNextUpAxisMapping(int previousUpAxisMapping)
        {
            int nextUpAxisMapping = previousUpAxisMapping + 1;
            if (nextUpAxisMapping == System.Enum.GetValues(typeof(UpAxisMapping)).Length)
            {
                nextUpAxisMapping = (int)UpAxisMapping.Up;
            }

            return nextUpAxisMapping;
        }
       
        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            List<Node> selectedNodes = ManipulationsManager.GetInstance().SelectedNodes;
            if (selectedNodes.Count <= 0)
                return false;

            // The dictionary is reused and cleared so a redo records the mappings present at that
            // time.
            if (m_itemsPreviousUpAxisMapping != null)
                m_itemsPreviousUpAxisMapping.Clear();
            else
                m_itemsPreviousUpAxisMapping = new Dictionary<NodeReference, UpAxisMapping>();

            for (int i = 0; i < selectedNodes.Count; ++i)
            {
                Item item = (selectedNodes[i] as Item);
                // Skips non-items, bay items and mannequin-shaped items; an item with no
                // VisualRepresentation is not skipped, since the null-conditional comparison is
                // then false.
                if (item == null || item is BayItem || item.VisualRepresentation?.CurrentShape == ShapeType.MANNEQUIN) continue;

                // just in case the selection is incorrect
                if (item is AssembledItem)
                {
                    // Only an assembled item with exactly one child is handled, and the change is
                    // applied to that child.
                    if (item.ChildCount == 0 || item.ChildCount > 1) continue;
                    item = (item.Children[0] as Item);
                    if (item == null) continue;
                }

                var currentUpAxisMapping = item.Model.UpAxisMapping;
                // Dictionary.Add throws if the same item reference is reached twice in one Do.
                m_itemsPreviousUpAxisMapping.Add(item.Reference, currentUpAxisMapping);

                var nextUpAxisMapping = GetNextUpAxisMapping((int)currentUpAxisMapping);
                // The gizmo is switched off only when it targets this very item, and is switched
                // back on after the new axis is in place.
                bool isPushPullGizmoActivated = PushPullGizmo.GetInstance().IsActive() && PushPullGizmo.GetInstance().AffectedNode == item;
                if (isPushPullGizmoActivated)
                    PushPullGizmo.GetInstance().Deactivate();

                SetUpAxis(item, (UpAxisMapping)nextUpAxisMapping);

                if (isPushPullGizmoActivated)
                    PushPullGizmo.GetInstance().Activate();
            }

            // Returns false when every selected node was skipped and nothing changed.
            if (m_itemsPreviousUpAxisMapping == null || m_itemsPreviousUpAxisMapping.Count == 0)
                return false;

            return true;
        }

        public void Undo()
        {
            // Restores each recorded mapping directly rather than stepping backwards through the
            // enum.
            foreach (var previousItem in m_itemsPreviousUpAxisMapping)
            {
                var item = previousItem.Key.Node as Item;
                bool isPushPullGizmoActivated = PushPullGizmo.GetInstance().IsActive() && PushPullGizmo.GetInstance().AffectedNode == item;
                if (isPushPullGizmoActivated)
                    PushPullGizmo.GetInstance().Deactivate();

                SetUpAxis(item, previousItem.Value);

                if (isPushPullGizmoActivated)
                    PushPullGizmo.GetInstance().Activate();
            }
        }

        public void OnDiscardFromUndoHistory()
        {
            //do nothing
        }

        public void OnDiscardFromRedoHistory()
        {
            //do nothing
        }

        /// <summary>
        /// The snap offset is taken off before the axis changes and put back afterwards, so it is
        /// applied against the new up axis.
        /// </summary>
        private void SetUpAxis(Item item, UpAxisMapping upAxis)
        {
            item.RemoveAxisSnapLocalOffset();
            item.SetUpAxis(upAxis, true, true);
            item.ApplyAxisSnapLocalOffset();
        }
    }
}

/*
 * Undoable command that replaces the ManipulationsManager selection with a single node, or clears
 * the selection when built with a null node. Do records the manager's selected node references
 * and, on the first run only, its current and last pick info. Undo clears the selection, re-adds
 * each previously selected node that still resolves, drops dead references from the saved list,
 * and restores the last pick info.
 */
using System.Collections.Generic;
using LORREDOR.Manipulation;
using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class SelectCommand : Command.ICommand
    {
        private static string m_name = "Select";

        private NodeReference m_nodeRef;
        private List<NodeReference> m_previousSelection;
        private PickInfo m_lastPickInfo;
        private PickInfo m_pickInfo;
        private bool m_lastPickInfoSaved;

        public SelectCommand() { }

        public SelectCommand(Node node)
        {
            // A null node is accepted and makes Do clear the selection.
            m_nodeRef = (null != node) ? node.Reference : null;
            m_previousSelection = null;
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
            // Fails only when a node was given but its reference no longer resolves; a null
            // reference still proceeds and clears the selection.
            if (m_nodeRef != null && m_nodeRef.Node == null)
            {
                return false;
            }

            ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();

            // Read before Select changes the selection so Undo has the earlier set to rebuild.
            m_previousSelection = manipulationsManager.SelectedNodeRefs;

            if (!m_lastPickInfoSaved)
            {
                //Save previous pick info
                m_pickInfo.Set(manipulationsManager.GetPickInfo());
                // On redo the saved current pick info is pushed back instead, so selection starts
                // from the same pick info as on the first run.
                m_lastPickInfo.Set(manipulationsManager.GetLastPickInfo());
                m_lastPickInfoSaved = true;
            }
            else
            {
                //Set saved pick info
                manipulationsManager.SetPickInfo(m_pickInfo);
            }

            if (m_nodeRef != null && m_nodeRef.Node != null)
            {
                manipulationsManager.Select(m_nodeRef.Node);
            }
            else
            {
                manipulationsManager.Select(null);
            }
         

      
            return true;
        }

        public void Undo()
        {
            ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();
            // Clearing first means the rebuilt selection holds only the earlier nodes.
            manipulationsManager.Select(null);

            //restore previous selection, we need to check if the nodes are still alive..
            List<NodeReference> deadNodes = new List<NodeReference>();
            // Dead references are collected here and removed after the loop, because removing
            // inside this indexed loop would shift later entries past the index.
            for (int i = 0; i < m_previousSelection.Count; ++i)
            {
                NodeReference nodeRef = m_previousSelection[i];
                if(nodeRef != null && nodeRef.Node != null)
                {
                    manipulationsManager.AddToSelection(nodeRef.Node);
                }
                else
                {
                    deadNodes.Add(nodeRef);
                }
            }
            for (int i = 0; i < deadNodes.Count; ++i)
            {
                m_previousSelection.Remove(deadNodes[i]);
            }
           

            // Restores the last pick info captured before the first Do.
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

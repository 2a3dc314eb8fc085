using System.Collections.Generic;
using LORREDOR.Displayer.Commands;
using LORREDOR.UI.Interface;

namespace LORREDOR.Command
{
    /// <summary>
    /// Replaces each selected item by a new library item at the same place; undo brings the replaced items back.
    /// </summary>
    public class ReplaceCommand : ISynchronizedCommand
    {
        private static string m_name = "Replace";

        private string m_itemId;
        private bool m_isComplex;
        private bool m_is2DFixture;
        private string m_sourceUrl;

        private List<NodeReference> m_replacedNodeRefs;
        private List<CreateItemCommand> m_createCommands;
        private List<NodeReference> m_createdNodeRefs;

        public ReplaceCommand() { }

        public ReplaceCommand(string itemId, bool isComplex, bool is2DFixture, string sourceUrl)
        {
            m_itemId = itemId;
            m_isComplex = isComplex;
            m_is2DFixture = is2DFixture;
            m_sourceUrl = sourceUrl;
        }

        public string GetName()
        {
            return m_name;
        }

        public bool Do()
        {
            var manipulationsManager = ManipulationsManager.GetInstance();

            // The first Do builds the create commands from the current selection. Redo replays the
            // stored commands, so the selection at redo time does not matter.
            if (m_createCommands == null)
            {
                m_replacedNodeRefs = new List<NodeReference>();
                m_createCommands = new List<CreateItemCommand>();
                m_createdNodeRefs = new List<NodeReference>();

                foreach (Node node in manipulationsManager.SelectedNodes)
                {
                    var item = node as Item;
                    if (item == null)
                        continue;

                    // Complex items and items without a model use default snapping. Otherwise the
                    // new item keeps the replaced item's snap type.
                    DropSnapType dropType = m_isComplex || item.Model == null ? DropSnapType.Default : item.Model.DropSnapType;
                    var createCommand = new CreateItemCommand(m_itemId, m_is2DFixture, m_sourceUrl, item.Transform.position, item.Transform.rotation, item.Parent, dropType, true, null);
                    // Subscribed before Do, so a load that completes during Do is still recorded.
                    createCommand.OnDone += OnItemCreated;
                    // A failed creation is dropped, and its source item is then not replaced.
                    if (!createCommand.Do())
                        continue;

                    m_createCommands.Add(createCommand);
                    m_replacedNodeRefs.Add(item.Reference);
                }
            }
            else
            {
                foreach (CreateItemCommand createCommand in m_createCommands)
                {
                    createCommand.Do();
                }
            }

            // When nothing was replaced, Do reports failure and leaves the selection alone.
            if (m_replacedNodeRefs.Count == 0)
            {
                return false;
            }

            manipulationsManager.Select(null);
            // Replaced items are only marked deleted, so Undo can bring them back. They are
            // destroyed once the command leaves the undo history.
            foreach (NodeReference nodeRef in m_replacedNodeRefs)
            {
                if (nodeRef.Node != null)
                    nodeRef.Node.IsDeleted = true;
            }
            // Selects created nodes already recorded. Loads finishing later are added by
            // OnItemCreated.
            foreach (NodeReference nodeRef in m_createdNodeRefs)
            {
                if (nodeRef.Node != null)
                    manipulationsManager.AddToSelection(nodeRef.Node);
            }

            UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
            return true;
        }

        private void OnItemCreated(LORREDOR.Displayer.Items.ItemLoadInfo loadInfo)
        {
            if (loadInfo?.loadedItem == null)
                return;

            m_createdNodeRefs.Add(loadInfo.loadedItem.Reference);
            ManipulationsManager.GetInstance().AddToSelection(loadInfo.loadedItem);
        }

        public void Undo()
        {
            var manipulationsManager = ManipulationsManager.GetInstance();
            manipulationsManager.Select(null);

            // Undone in reverse order of creation.
            for (int i = m_createCommands.Count - 1; i >= 0; --i)
            {
                m_createCommands[i].Undo();
            }

            foreach (NodeReference nodeRef in m_replacedNodeRefs)
            {
                if (nodeRef.Node != null)
                {
                    nodeRef.Node.IsDeleted = false;
                    manipulationsManager.AddToSelection(nodeRef.Node);
                }
            }

            UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
        }

        public bool IsDone()
        {
            // Not done before the first Do. After that, done only when every creation has
            // finished.
            if (m_createCommands == null)
                return false;
            foreach (CreateItemCommand createCommand in m_createCommands)
            {
                if (!createCommand.IsDone())
                    return false;
            }
            return true;
        }

        public void OnDiscardFromUndoHistory()
        {
            foreach (NodeReference nodeRef in m_replacedNodeRefs)
            {
                // Only replaced nodes still marked deleted are destroyed. Nodes restored by Undo
                // stay.
                if (nodeRef.Node != null && nodeRef.Node.IsDeleted)
                    nodeRef.Node.DestroySelf();
            }
        }

        public void OnDiscardFromRedoHistory()
        {
            foreach (CreateItemCommand createCommand in m_createCommands)
            {
                createCommand.OnDiscardFromRedoHistory();
            }
        }
    }
}

/*
 * Pairs a loaded root item with the list of nodes loaded with it, building either one from the
 * other so callers can read both.
 */
using System.Collections.Generic;

namespace LORREDOR.Displayer.Items
{
    public class ItemLoadInfo
    {
        public Item loadedItem;
        public List<Node> loadedNodes;

        public ItemLoadInfo(Item loadedItem) : base()
        {
            this.loadedItem = loadedItem;

            if (this.loadedItem != null)
            {
                this.loadedNodes = new List<Node> { loadedItem };
            }
            else
            {
                this.loadedNodes = null;
            }
        }

        public ItemLoadInfo(List<Node> loadedNodes) : base()
        {
            Item loadedItem = null;

            if (loadedNodes != null && loadedNodes.Count > 0)
            {
                // The first node is cast to Item, which throws if it is not one; a null or empty
                // list leaves loadedItem null.
                loadedItem = (Item)loadedNodes[0];
            }

            this.loadedItem = loadedItem;
            this.loadedNodes = loadedNodes;
        }
    }
}

/*
 * Node of AVLTree with public read access to its key, value and links; all setters and bookkeeping
 * are internal.
 */
namespace LORREDOR.DataStructure
{
    public class AVLTreeNode<TKey, TValue>
    {
        public TKey Key { get; internal set; }
        public TValue Value { get; internal set; }
        public AVLTreeNode<TKey, TValue> LeftChild { get; internal set; }
        public AVLTreeNode<TKey, TValue> RightChild { get; internal set; }
        public AVLTreeNode<TKey, TValue> Parent { get; internal set; }

        /// <summary>
        /// height counts the nodes on the longest downward path (1 for a leaf); count is adds minus
        /// removes for this key.
        /// </summary>
        internal int height = 1;
        internal int count = 1;

        internal AVLTreeNode(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
    }
}

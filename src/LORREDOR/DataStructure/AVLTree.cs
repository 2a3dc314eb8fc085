/*
 * Keeps key/value nodes in a binary search tree with parent links and restores the AVL height rule
 * after each insert and removal. A repeated key only raises its node's count and replaces the
 * value. Removal lowers the count and unlinks the node when the count reaches one. Find walks down
 * by comparison. Rebalance climbs from a changed node to the root, recomputing heights and
 * rotating. ReplaceChild keeps the parent's link, or the root, in step with every rotation and
 * unlink.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LORREDOR.DataStructure
{
    /// <summary>
    /// Self balancing binary search tree. A key added several times is kept until removed as many times.
    /// </summary>
    public class AVLTree<TKey, TValue> where TKey : IComparable<TKey>
    {
        /// <summary>
        /// Null while the tree is empty.
        /// </summary>
        private AVLTreeNode<TKey, TValue> m_root;

        public void Add(TKey key, TValue value)
        {
            if (m_root == null)
            {
                m_root = new AVLTreeNode<TKey, TValue>(key, value);
                return;
            }

            AVLTreeNode<TKey, TValue> node = m_root;
            while (true)
            {
                int comparison = key.CompareTo(node.Key);
                if (comparison == 0)
                {
                    // A duplicate does not change the shape of the tree, so no rebalance is
                    // needed.
                    node.count++;
                    node.Value = value;
                    return;
                }

                AVLTreeNode<TKey, TValue> next = comparison < 0 ? node.LeftChild : node.RightChild;
                if (next == null)
                {
                    AVLTreeNode<TKey, TValue> created = new AVLTreeNode<TKey, TValue>(key, value);
                    created.Parent = node;
                    if (comparison < 0)
                    {
                        node.LeftChild = created;
                    }
                    else
                    {
                        node.RightChild = created;
                    }
                    // Rebalancing starts at the parent, because the new leaf already has height 1
                    // and balance 0.
                    Rebalance(node);
                    return;
                }
                node = next;
            }
        }

        /// <summary>
        /// Returns the node itself; callers can read Key and Value but cannot change them, since
        /// the setters are internal.
        /// </summary>
        public bool TryGetNode(TKey key, out AVLTreeNode<TKey, TValue> node)
        {
            node = Find(key);
            return node != null;
        }

        public bool Remove(TKey key)
        {
            AVLTreeNode<TKey, TValue> node = Find(key);
            if (node == null)
            {
                return false;
            }

            // Example: after adding key 5 twice, the first Remove(5) only lowers the count to 1
            // and the node stays.
            if (node.count > 1)
            {
                node.count--;
                return true;
            }

            // With two children, the in-order successor (the leftmost node of the right subtree)
            // moves its key, value and count into this node. The successor is then the node
            // unlinked; it has no left child.
            if (node.LeftChild != null && node.RightChild != null)
            {
                AVLTreeNode<TKey, TValue> successor = node.RightChild;
                while (successor.LeftChild != null)
                {
                    successor = successor.LeftChild;
                }
                node.Key = successor.Key;
                node.Value = successor.Value;
                node.count = successor.count;
                node = successor;
            }

            // At this point the node has at most one child, which is lifted into its place.
            AVLTreeNode<TKey, TValue> child = node.LeftChild ?? node.RightChild;
            AVLTreeNode<TKey, TValue> parent = node.Parent;
            if (child != null)
            {
                child.Parent = parent;
            }
            ReplaceChild(parent, node, child);
            if (parent != null)
            {
                // Heights can only have changed from the unlinked node's parent upward.
                Rebalance(parent);
            }
            return true;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            Append(m_root, builder);
            return builder.ToString();
        }

        /// <summary>
        /// In-order traversal gives ascending keys, e.g. "1: a, 2: b".
        /// </summary>
        private void Append(AVLTreeNode<TKey, TValue> node, StringBuilder builder)
        {
            if (node == null)
            {
                return;
            }
            Append(node.LeftChild, builder);
            if (builder.Length > 0)
            {
                builder.Append(", ");
            }
            builder.Append(node.Key).Append(": ").Append(node.Value);
            Append(node.RightChild, builder);
        }

        private AVLTreeNode<TKey, TValue> Find(TKey key)
        {
            AVLTreeNode<TKey, TValue> node = m_root;
            while (node != null)
            {
                int comparison = key.CompareTo(node.Key);
                if (comparison == 0)
                {
                    return node;
                }
                node = comparison < 0 ? node.LeftChild : node.RightChild;
            }
            return null;
        }

        /// <summary>
        /// Null counts as height 0, so a leaf computes 1 + max(0, 0) = 1.
        /// </summary>
        private static int Height(AVLTreeNode<TKey, TValue> node)
        {
            return node != null ? node.height : 0;
        }

        private static void UpdateHeight(AVLTreeNode<TKey, TValue> node)
        {
            node.height = 1 + Math.Max(Height(node.LeftChild), Height(node.RightChild));
        }

        /// <summary>
        /// A null parent means oldChild was the root.
        /// </summary>
        private void ReplaceChild(AVLTreeNode<TKey, TValue> parent, AVLTreeNode<TKey, TValue> oldChild, AVLTreeNode<TKey, TValue> newChild)
        {
            if (parent == null)
            {
                m_root = newChild;
            }
            else if (parent.LeftChild == oldChild)
            {
                parent.LeftChild = newChild;
            }
            else
            {
                parent.RightChild = newChild;
            }
        }

        /// <summary>
        /// The left child becomes the subtree root and its right subtree moves under node. Node's
        /// height is updated first because the pivot's height depends on it.
        /// </summary>
        private AVLTreeNode<TKey, TValue> RotateRight(AVLTreeNode<TKey, TValue> node)
        {
            AVLTreeNode<TKey, TValue> pivot = node.LeftChild;
            node.LeftChild = pivot.RightChild;
            if (pivot.RightChild != null)
            {
                pivot.RightChild.Parent = node;
            }
            // The pivot takes node's parent before ReplaceChild, which still reads node.Parent as
            // the old parent.
            pivot.Parent = node.Parent;
            ReplaceChild(node.Parent, node, pivot);
            pivot.RightChild = node;
            node.Parent = pivot;
            UpdateHeight(node);
            UpdateHeight(pivot);
            return pivot;
        }

        /// <summary>
        /// Mirror of RotateRight: the right child rises and its left subtree moves under node.
        /// </summary>
        private AVLTreeNode<TKey, TValue> RotateLeft(AVLTreeNode<TKey, TValue> node)
        {
            AVLTreeNode<TKey, TValue> pivot = node.RightChild;
            node.RightChild = pivot.LeftChild;
            if (pivot.LeftChild != null)
            {
                pivot.LeftChild.Parent = node;
            }
            pivot.Parent = node.Parent;
            ReplaceChild(node.Parent, node, pivot);
            pivot.LeftChild = node;
            node.Parent = pivot;
            UpdateHeight(node);
            UpdateHeight(pivot);
            return pivot;
        }

        private void Rebalance(AVLTreeNode<TKey, TValue> node)
        {
            while (node != null)
            {
                UpdateHeight(node);
                // Example: a left height of 3 and a right height of 1 give a balance of 2, so a
                // right rotation follows.
                int balance = Height(node.LeftChild) - Height(node.RightChild);
                if (balance > 1)
                {
                    // Left-right case: when the left child is taller on its right side, rotating
                    // it left first lets a single right rotation fix the subtree. For example,
                    // inserting 3, 1, 2 ends with 2 at the top.
                    if (Height(node.LeftChild.LeftChild) < Height(node.LeftChild.RightChild))
                    {
                        RotateLeft(node.LeftChild);
                    }
                    // Node becomes the new subtree root, so the step below moves to the parent
                    // above the rotated part.
                    node = RotateRight(node);
                }
                else if (balance < -1)
                {
                    if (Height(node.RightChild.RightChild) < Height(node.RightChild.LeftChild))
                    {
                        RotateRight(node.RightChild);
                    }
                    node = RotateLeft(node);
                }
                // The climb always continues up to the root; it does not stop early.
                node = node.Parent;
            }
        }
    }
}

/*
 * Stores windows (intervals from l to r) in a static binary tree keyed by discriminant values, so
 * that all windows overlapping a query interval can be fetched and removed. Add collects unique
 * discriminants in sorted order. UpdateDiscriminants builds a balanced tree from them and
 * re-inserts every stored window. Windows inserted before any tree exists wait in a flat list,
 * which queries also scan.
 */
using System.Collections.Generic;
using LORREDOR.Utils.MER;

namespace LORREDOR.DataStructure
{
    /// <summary>
    /// Interval tree over fixed discriminants: a window is stored at the highest node whose discriminant
    /// it contains (or, failing that, at the deepest node on its side). Reading the windows intersecting
    /// an interval takes them out of the tree.
    /// </summary>
    public class IntervalTree
    {
        private class TreeNode
        {
            public IntervalTreeNodeValue value;
            public TreeNode left;
            public TreeNode right;
        }

        /// <summary>
        /// Sorted by key, so picking middles in Build yields search-tree order; a repeated key
        /// keeps its first value.
        /// </summary>
        private readonly SortedList<float, IntervalTreeNodeValue> m_values = new SortedList<float, IntervalTreeNodeValue>();
        /// <summary>
        /// Holds windows while there is no root, including after a rebuild from zero discriminants.
        /// </summary>
        private readonly List<Window> m_unplacedWindows = new List<Window>();
        private TreeNode m_root;

        public void Add(float key, IntervalTreeNodeValue value)
        {
            if (!m_values.ContainsKey(key))
            {
                m_values.Add(key, value);
            }
        }

        /// <summary>
        /// Builds the balanced tree from the added discriminants; the stored windows are kept.
        /// </summary>
        public void UpdateDiscriminants()
        {
            // Windows must be gathered before Build, which clears the window lists of the values
            // it reuses, possibly the same objects as in the current tree.
            List<Window> windows = new List<Window>(m_unplacedWindows);
            CollectWindows(m_root, windows);
            m_unplacedWindows.Clear();

            // With no discriminants, last is -1 and Build returns null, so every window goes to
            // the unplaced list.
            m_root = Build(m_values.Values, 0, m_values.Count - 1);

            for (int i = 0; i < windows.Count; i++)
            {
                InsertWindow(windows[i]);
            }
        }

        public void InsertWindow(Window window)
        {
            TreeNode node = m_root;
            if (node == null)
            {
                m_unplacedWindows.Add(window);
                return;
            }

            while (true)
            {
                // Descends while the window lies wholly on one side. It stops at the first node
                // whose discriminant lies in [l, r], or where the child on that side is missing.
                // Example: with discriminants 1, 2, 3 the root is 2, and the window [2.5, 2.8]
                // goes right to 3, then r < 3 finds no left child, so the window is stored at 3.
                float discriminant = node.value.Discriminant;
                TreeNode next = null;
                if (window.r < discriminant)
                {
                    next = node.left;
                }
                else if (window.l > discriminant)
                {
                    next = node.right;
                }

                if (next == null)
                {
                    node.value.Windows.Add(window);
                    return;
                }
                node = next;
            }
        }

        public List<Window> GetIntersectingWindows(float l, float r)
        {
            List<Window> result = new List<Window>();

            // Iterating backwards keeps RemoveAt from skipping the next element.
            for (int i = m_unplacedWindows.Count - 1; i >= 0; i--)
            {
                if (m_unplacedWindows[i].IntersectInterval(l, r))
                {
                    result.Add(m_unplacedWindows[i]);
                    m_unplacedWindows.RemoveAt(i);
                }
            }

            TakeIntersecting(m_root, l, r, result);
            return result;
        }

        private static void TakeIntersecting(TreeNode node, float l, float r, List<Window> result)
        {
            if (node == null)
            {
                return;
            }

            List<Window> windows = node.value.Windows;
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                if (windows[i].IntersectInterval(l, r))
                {
                    result.Add(windows[i]);
                    windows.RemoveAt(i);
                }
            }

            float discriminant = node.value.Discriminant;
            // Windows in a left subtree all end before this discriminant and those in a right
            // subtree start after it, so a side is skipped when the query lies wholly on the other
            // side.
            if (l <= discriminant)
            {
                TakeIntersecting(node.left, l, r, result);
            }
            if (r >= discriminant)
            {
                TakeIntersecting(node.right, l, r, result);
            }
        }

        private static TreeNode Build(IList<IntervalTreeNodeValue> values, int first, int last)
        {
            if (first > last)
            {
                return null;
            }

            // Example: indices 0..4 pick 2 as the root, then 0..1 and 3..4 on each side.
            int middle = (first + last) / 2;
            TreeNode node = new TreeNode();
            node.value = values[middle];
            // Clearing reused values keeps re-inserted windows from being listed twice.
            node.value.Windows.Clear();
            node.left = Build(values, first, middle - 1);
            node.right = Build(values, middle + 1, last);
            return node;
        }

        /// <summary>
        /// Pre-order walk; it only reads the lists, and Build clears them afterwards.
        /// </summary>
        private static void CollectWindows(TreeNode node, List<Window> windows)
        {
            if (node == null)
            {
                return;
            }
            windows.AddRange(node.value.Windows);
            CollectWindows(node.left, windows);
            CollectWindows(node.right, windows);
        }
    }
}

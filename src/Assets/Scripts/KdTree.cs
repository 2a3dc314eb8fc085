/*
 * Nearest-neighbour search over a chosen subset of a point array. Build takes the points and the
 * indices of those to use, and sorts a permutation of those indices into an implicit balanced
 * tree, in which the node of each range is its middle element. Nearest walks that tree and returns
 * the winning entry of the indices array. Build must run before Nearest; the arrays are kept by
 * reference, so changing them afterwards changes the answers.
 */
using System;
using UnityEngine;

/// <summary>
/// 3D k-d tree of points, answering the index of the nearest point.
/// </summary>
public class KdTree
{
    private Vector3[] _points;
    private int[] _indices;
    /// <summary>
    /// Permutation of positions in _indices; each range [start, end) is a subtree whose root sits
    /// at (start + end) / 2.
    /// </summary>
    private int[] _order;
    /// <summary>
    /// Split axis (0 x, 1 y, 2 z) stored at each subtree's middle position; single-element ranges
    /// never read it.
    /// </summary>
    private int[] _axes;

    public void Build(Vector3[] points, int[] indices)
    {
        if (points == null || indices == null)
        {
            throw new ArgumentNullException(points == null ? "points" : "indices");
        }

        _points = points;
        _indices = indices;
        _order = new int[indices.Length];
        _axes = new int[indices.Length];
        for (int i = 0; i < _order.Length; i++)
        {
            _order[i] = i;
        }
        Build(0, _order.Length);
    }

    public int Nearest(Vector3 position)
    {
        if (_order == null || _order.Length == 0)
        {
            // Returns -1 when Build was never called or was given no indices.
            return -1;
        }

        int best = -1;
        float bestDistance = float.PositiveInfinity;
        Nearest(0, _order.Length, position, ref best, ref bestDistance);
        return _indices[best];
    }

    private Vector3 PointAt(int orderIndex)
    {
        return _points[_indices[_order[orderIndex]]];
    }

    private void Build(int start, int end)
    {
        if (end - start <= 1)
        {
            return;
        }

        Vector3 min = PointAt(start);
        Vector3 max = min;
        for (int i = start + 1; i < end; i++)
        {
            min = Vector3.Min(min, PointAt(i));
            max = Vector3.Max(max, PointAt(i));
        }
        Vector3 extent = max - min;
        // Splits on the axis along which the range spreads most; ties prefer x, then y.
        int axis = extent.x >= extent.y && extent.x >= extent.z ? 0 : (extent.y >= extent.z ? 1 : 2);

        int middle = (start + end) / 2;
        // Sorting the whole range by that axis puts the median at middle, with lower coordinates
        // before it and higher ones after. For 5 points, position 2 is the node, 0-1 the left
        // subtree and 3-4 the right.
        Array.Sort(_order, start, end - start, new AxisComparer(this, axis));
        _axes[middle] = axis;

        Build(start, middle);
        Build(middle + 1, end);
    }

    private void Nearest(int start, int end, Vector3 position, ref int best, ref float bestDistance)
    {
        if (start >= end)
        {
            return;
        }

        int middle = (start + end) / 2;
        Vector3 point = PointAt(middle);
        float distance = (point - position).sqrMagnitude;
        // The strict comparison keeps the first point found among equally distant ones.
        if (distance < bestDistance)
        {
            bestDistance = distance;
            best = _order[middle];
        }

        if (end - start == 1)
        {
            return;
        }

        int axis = _axes[middle];
        float delta = position[axis] - point[axis];
        // The side of the splitting plane that holds the query is searched first; the other side
        // is searched only if the plane is closer than the best point so far, both distances being
        // squared.
        if (delta < 0)
        {
            Nearest(start, middle, position, ref best, ref bestDistance);
            if (delta * delta < bestDistance)
            {
                Nearest(middle + 1, end, position, ref best, ref bestDistance);
            }
        }
        else
        {
            Nearest(middle + 1, end, position, ref best, ref bestDistance);
            if (delta * delta < bestDistance)
            {
                Nearest(start, middle, position, ref best, ref bestDistance);
            }
        }
    }

    private class AxisComparer : System.Collections.Generic.IComparer<int>
    {
        private readonly KdTree _tree;
        private readonly int _axis;

        public AxisComparer(KdTree tree, int axis)
        {
            _tree = tree;
            _axis = axis;
        }

        public int Compare(int a, int b)
        {
            // a and b are values from _order, so they go through _indices just as in PointAt.
            return _tree._points[_tree._indices[a]][_axis].CompareTo(_tree._points[_tree._indices[b]][_axis]);
        }
    }
}

/*
 * Tracks the local bounds of each selected node and draws them every frame as boxes with axis
 * markers. SelectionBoundsCalculator rebuilds its dictionary whenever the manipulations manager
 * reports a selection change, and it refreshes single entries through node bounds-update
 * callbacks. SelectionBoundsDrawer reads that dictionary in Update once a calculator has been
 * handed to it, and passes each entry to BoundsDrawer.
 */
using MathUtils = LORREDOR.Utils.MathUtils;
using DrawUtils = LORREDOR.Utils.DrawUtils;
using System.Collections.Generic;
using LORREDOR.Utils;
using UnityEngine;
using System.Linq;

public class BoundsDrawer
{
    public static void Draw(
        Transform transform,
        Bounds localBounds, 
        Color color)
    {
        Vector3 extents = localBounds.extents;
        // The smallest half-extent sets the size of the padding and the axis markers, e.g. extents
        // (2, 1, 3) give 1, so the red and blue markers are 0.5 long and the green one is 1.
        float boundsScale = Mathf.Min(extents.x, Mathf.Min(extents.y, extents.z));
        Vector3 center = transform.TransformPoint(localBounds.center);
        // Markers start below the centre by the vertical half-extent, measured along world up.
        Vector3 origin = center - extents.y * Vector3.up;
        DrawUtils.DrawBox(extents + 0.001f * boundsScale * Vector3.one, center, transform, color, false);
        DrawUtils.DrawLine(origin, origin + transform.right * 0.5f * boundsScale, Color.red, true);
        DrawUtils.DrawLine(origin, origin + transform.forward * 0.5f * boundsScale, Color.blue, true);
        DrawUtils.DrawLine(origin, origin + transform.up * boundsScale, Color.green, true);
    }
}

public class SelectionBoundsCalculator
{
    private Dictionary<Node, Bounds> _nodesLocalBounds = new Dictionary<Node, Bounds>();

    public SelectionBoundsCalculator(ManipulationsManager manipulationsManager)
    {
        manipulationsManager.AddOnSelectionChangedCallback(CalculateSelectionBounds);
    }

    public IReadOnlyDictionary<Node,Bounds> Get()
    {
        return _nodesLocalBounds;
    }

    private void CalculateSelectionBounds(List<Node> selectedNodes)
    {
        // The keys are copied into a new list first so entries can be removed from the dictionary
        // during the loop; deselected nodes also lose their bounds callback.
        foreach(Node node in new List<Node>(_nodesLocalBounds.Keys).Except(selectedNodes))
        {
            node.RemoveOnUpdateBoundsCallback(UpdateNodeBounds);
            _nodesLocalBounds.Remove(node);
        }
        foreach(Node node in selectedNodes)
        {
            // Nodes already tracked keep their stored bounds, so each node is measured and
            // subscribed only once while it stays selected.
            if (!_nodesLocalBounds.ContainsKey(node))
            {
                var bounds = CalculateNodeLocalBounds(node);
                _nodesLocalBounds.Add(node, bounds);
                node.AddOnUpdateBoundsCallback(UpdateNodeBounds);
            }
        }
    }

    private Bounds CalculateNodeLocalBounds(Node node)
    {
        var bounds = node.transform.GetHierarchicalBounds(); 
        // Only the centre is moved into the node's local space; the size stays as
        // GetHierarchicalBounds returned it.
        bounds.center = node.transform.InverseTransformPoint(bounds.center);
        return bounds;
    }

    private void UpdateNodeBounds(Node node)
    {
        if (_nodesLocalBounds.ContainsKey(node))
        {
            _nodesLocalBounds[node] = CalculateNodeLocalBounds(node);
        }
    }
}

public class SelectionBoundsDrawer : MonoBehaviour
{
    private SelectionBoundsCalculator _selectionBoundsCalculator;
    
    private Color _selectionColor = Color.green;
    private Color _selectionGroupColor = Color.red;

    public void SetSelectionBoundsCalculator(SelectionBoundsCalculator selectionBoundsCalculator)
    {
        _selectionBoundsCalculator = selectionBoundsCalculator;
    }

    private void Update()
    {
        if (_selectionBoundsCalculator == null) return;

        DrawSelectionBounds();
    }

    private void DrawSelectionBounds()
    {
        foreach(var kvPair in _selectionBoundsCalculator.Get())
        {
            var node = kvPair.Key;
            var bounds = kvPair.Value;
            var color = node.IsInGroup ? _selectionGroupColor : _selectionColor;
            BoundsDrawer.Draw(node.Transform, bounds, color);
        }
    }
}

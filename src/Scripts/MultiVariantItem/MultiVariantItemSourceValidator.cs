/*
 * Tracks which selected nodes have more than one variant for their current shape and reports them
 * through SelectionValidityChanged. On each selection change it removes the shape callbacks from
 * the previous items and walks the new selection, descending into the children of most node kinds.
 * It collects visible items and subscribes to shape changes on multi-shape ones, so validity
 * updates without a new selection. GetInstance returns the most recently constructed instance.
 */
using System;
using System.Collections.Generic;

public class MultiVariantItemSelectionValidator : IMultiVariantItemSelectionValidator
{
    /// <summary>
    /// Null until the first construction, then overwritten by each new instance.
    /// </summary>
    private static MultiVariantItemSelectionValidator _instance;
    public event Action<List<Node>> SelectionValidityChanged;

    public static MultiVariantItemSelectionValidator GetInstance()
    {
        return _instance;
    }

    /// <summary>
    /// Every visible item found in the selection, kept so that its shape callbacks can be removed
    /// on the next change.
    /// </summary>
    private readonly List<Node> _allSelectedMultiRepresentationItems = new List<Node>();
    /// <summary>
    /// The subset with more than one variant. Listeners receive this same list object, so later
    /// changes show up in what they hold.
    /// </summary>
    private readonly List<Node> _validSelectedMultiRepresentationItems = new List<Node>();

    public MultiVariantItemSelectionValidator(ManipulationsManager manipulationManager)
    {
        manipulationManager.AddOnSelectionChangedCallback(OnSelectionChanged);
        _instance = this;
    }

    private void OnSelectionChanged(List<Node> selectedParentNodes)
    {
        if (_allSelectedMultiRepresentationItems.Count > 0)
        {
            UnSubscribeToShapeChanges(_allSelectedMultiRepresentationItems);
        }
        _allSelectedMultiRepresentationItems.Clear();
        _validSelectedMultiRepresentationItems.Clear();
        
        if(selectedParentNodes == null || selectedParentNodes.Count == 0)
        {
            // An empty or missing selection sends null rather than an empty list.
            SelectionValidityChanged?.Invoke(null);
            return;
        }
        
        GetMultiVariantItems(selectedParentNodes);
        SubscribeToShapeChanges(_allSelectedMultiRepresentationItems);
        
        SelectionValidityChanged?.Invoke(_validSelectedMultiRepresentationItems);
    }

    private void GetMultiVariantItems(List<Node> nodes)
    {
        foreach (var node in nodes)
        {
            if (node == null || node.IsDeleted)
            {
                continue;
            }

            // Children are gathered before the parent's own visibility check, so a hidden parent
            // can still contribute visible children.
            if (node.VisibilityCounter > 1 && ShouldCheckChildren(node))
            {
                GetMultiVariantItems(node.AllChildren);
            }
            
            //using the visual representation here as it doesn't matter which type of logic we are applying the logic on
            if (!node.IsVisible || node.VisualRepresentation == null)
            {
                continue;
            }

            // The Contains checks prevent duplicates when a node is reached both directly and as a
            // child.
            if (node.VisualRepresentation.VariantCountForCurrentShape() > 1 && !_validSelectedMultiRepresentationItems.Contains(node))
            {
                _validSelectedMultiRepresentationItems.Add(node);
            }
            if (!_allSelectedMultiRepresentationItems.Contains(node))
            {
                _allSelectedMultiRepresentationItems.Add(node);
            }
        }
    }

    //these are some types inside the class Node that we don't want to go to the children of, in all other cases we want to check the children too
    private bool ShouldCheckChildren(Node node)
    {
        return !(node is AnimatedItem) &&
               !(node is AssembledItem) &&
               !(node is ModularItem) &&
               !(node is ModeledPointOfSaleItem);
    }

    private void SubscribeToShapeChanges(List<Node> multiVariantItems)
    {
        foreach (var item in multiVariantItems)
        {
            if (item is MultiShapeItem multiShapeItem)
            {
                multiShapeItem.AddOnShapeChangedCallback(OnShapeChanged);
            }
        }
    }

    private void UnSubscribeToShapeChanges(List<Node> multiVariantItems)
    {
        foreach (var item in multiVariantItems)
        {
            if (item is MultiShapeItem multiShapeItem)
            {
                multiShapeItem.RemoveOnShapeChangedCallback(OnShapeChanged);
            }
        }
    }

    /// <summary>
    /// Notifies only when membership changes: going from 3 variants to 1 removes the item and fires
    /// once, while going from 2 to 4 fires nothing.
    /// </summary>
    private void OnShapeChanged(MultiShapeItem multiShapeItem)
    {
        if (multiShapeItem.VisualRepresentation.VariantCountForCurrentShape() > 1)
        {
            if (!_validSelectedMultiRepresentationItems.Contains(multiShapeItem))
            {
                _validSelectedMultiRepresentationItems.Add(multiShapeItem);
                SelectionValidityChanged?.Invoke(_validSelectedMultiRepresentationItems);
            }
        }
        else
        {
            if (_validSelectedMultiRepresentationItems.Contains(multiShapeItem))
            {
                _validSelectedMultiRepresentationItems.Remove(multiShapeItem);
                SelectionValidityChanged?.Invoke(_validSelectedMultiRepresentationItems);
            }
        }
    }
}

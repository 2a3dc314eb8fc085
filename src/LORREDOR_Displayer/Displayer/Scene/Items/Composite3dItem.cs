/*
 * A composite item that waits for its children to load and then finalizes itself once. Update
 * checks every frame that the dummy-children flag is set and that every descendant is a loaded
 * Item. When that holds, OnChildrenLoaded disables the component and runs once. It destroys an
 * empty composite. Otherwise it recenters the children, refreshes visibility and bounds unless
 * this is a part of an assembled item, and invokes the registered callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LORREDOR.Utils;

using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Layers;

using LORREDOR.UI.Interface;

using CommonEnums;

[AddComponentMenu("LORREDOR/Displayer/Scene/Items/Composite3dItem")]
public class Composite3dItem : AssembledItem
{
    public bool ChildrenDummyCreated
    {
        get => _childrenDummyCreated;
        set => _childrenDummyCreated = value;
    }

    // Private fields ...................................................................................
    private bool _keepChildrenAbsPositionsOnRecenter = false;
    /// <summary>
    /// Set in Start from whether the scene manager is loading any scene at that moment.
    /// </summary>
    private bool _isLoadedWithScene = false;
    private Action<ItemLoadInfo> _onChildrenLoadedCallback = null;
    
    /// <summary>
    /// Until something sets this to true, AreChildrenLoaded stays false and finalization never
    /// starts.
    /// </summary>
    private bool _childrenDummyCreated = false;

    // Public methods ...................................................................................
    public override void Init(int id, ItemModel itemModel)
    {
        base.Init(id, itemModel);

        // Registers this transform with the model's library entry, if the model has one.
        itemModel?.LibEntry?.AddReference(this.Transform);

        RefreshVisibility();
    }

    public override void CloneModel(ItemModel referenceModel)
    {
        // A model of another type only triggers a warning, and a Composite3dItemModel is built
        // from it anyway.
        if (!(referenceModel is Composite3dItemModel))
        {
            Logger.LogWarning("Cloning model whose type is not Composite3dItemModel\n");
        }
        this.Model = new Composite3dItemModel(referenceModel);
    }

    public override void Start()
    {
        base.Start();

        this._isLoadedWithScene = Item.m_sceneManager.IsLoadingAnyScene;
        // Children keep their absolute positions on recenter when the item loads with a scene or
        // is a part of an assembled item.
        this._keepChildrenAbsPositionsOnRecenter = this._isLoadedWithScene || this.Model.IsAssembledItemPart;
    }
    
    private void Update()
    {
        // Runs every frame until OnChildrenLoaded disables the component, which stops further
        // coroutines from starting.
        if (AreChildrenLoaded(this))
        {
            StartCoroutine(OnChildrenLoaded());
        }
    } 

    private bool AreChildrenLoaded(Node node)
    {
        if (node == this && !_childrenDummyCreated)
        {
            return false;
        }
       
        // A descendant that is not an Item, or is not yet loaded, makes the whole check false.
        if (node as Item != null && (node as Item).IsLoaded)
        {
            List<Node> children = node.AllChildren;
            for (int i = 0; i < children.Count; ++i)
            {
                Node childNode = children[i];
                if (!AreChildrenLoaded(childNode)) return false;
            }

            return true;
        }
        return false;
    }

    private void RemoveEmptyComposite()
    {
        Logger.LogWarning("Remove empty composite: " + Model.GetExternalId() + "\n");

        // Callbacks are still invoked for an empty composite, before it destroys itself.
        _onChildrenLoadedCallback?.Invoke(new ItemLoadInfo(this));

        // No notification is shown during scene loading.
        if (!_isLoadedWithScene)
        {
            NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(NotificationLevel.Info,"notification.emptyComposite", 4), NotificationSkin.Basic);
        }

        DestroySelf(true);
    }

    private IEnumerator OnChildrenLoaded()
    {        
        this.enabled = false;
        
        if (AllChildren.Count == 0)
        {
            RemoveEmptyComposite();
            yield break;
        }

        // Recentering waits for the end of two frames.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        RecenterChildren(_keepChildrenAbsPositionsOnRecenter);

        if (!Model.IsAssembledItemPart)
        {
            RefreshDirectChildrenVisibility();
        }

        if (!Model.IsAssembledItemPart)
        {
            RecalculateBounds();
        }

        _onChildrenLoadedCallback?.Invoke(new ItemLoadInfo(this));

        // A hidden composite becomes visible when any part rooted at it is visible.
        if (!this.IsVisible && HasVisibleAssembledItemParts(this))
        {
            this.IsVisible = true;
        }
    }

    /// <summary>
    /// Recursion goes only through this item and through assembled parts. A child that is not an
    /// Item casts to null and counts as false.
    /// </summary>
    private bool HasVisibleAssembledItemParts(Item item)
    {
        if (item == null)
        {
            return false;
        }

        if (item.Model.RootAssembledItem == this && item.IsVisible)
        {
            return true;
        }

        if (!item.Model.IsAssembledItemPart && item != this)
        {
            return false;
        }

        foreach (Node child in item.Children)
        {
            if (HasVisibleAssembledItemParts(child as Item))
            {
                return true;
            }
        }

        return false;
    }

    private void RefreshDirectChildrenVisibility()
    {
        List<Node> children = new List<Node>();
        GetChildren(ref children, false, false, true);
        foreach (Node node in children)
        {
            node.RefreshVisibility();
            if (node is Item)
            {
                (node as Item).RefreshUpAxis();
            }            
        }
    }

// Callback ......................................................................
    public void AddOnChildrenLoadedCallBack(Action<ItemLoadInfo> compositeChildrenLoaded)
    {
        if (_onChildrenLoadedCallback != null)
        {
            _onChildrenLoadedCallback += compositeChildrenLoaded;
        }
        else
        {
            _onChildrenLoadedCallback = compositeChildrenLoaded;
        }
    }
    
    public void RemoveOnChildrenLoadedCallBack(Action<ItemLoadInfo> compositeChildrenLoaded)
    {
        if (_onChildrenLoadedCallback != null)
        {
            _onChildrenLoadedCallback -= compositeChildrenLoaded;
        }
    }

    /// <summary>
    /// Moves every part whose root is this composite over to newRoot. The search descends through
    /// Item children only.
    /// </summary>
    public void TransferCompositeRootRecursively(NodeReference newRoot, Node startAtNode = null)
    {
        if (startAtNode == null)
        {
            startAtNode = this;
        }
        
        foreach (Node child in startAtNode.AllChildren)
        {
            if (child is Item item && item != null)
            {
                if (item.Model.IsAssembledItemPart && item.Model.RootAssembledItem == this)
                {
                    item.Model.SetAssembledItemPart(true, newRoot);
                }   
                
                TransferCompositeRootRecursively(newRoot, child);                
            }
        }
    }
}

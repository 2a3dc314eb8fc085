/*
 * Item whose visual representation switches between shapes such as laid, hanging and mannequin,
 * with a chosen variant per shape stored in a MultiShapeItemModel. Drop handlers pick the shape
 * from how the item was snapped and call SetVariant. SetVariant falls back through variants and
 * shapes until one can be shown, writes the result back to the model and notifies shape listeners.
 * On an animated mannequin, TrySkinTransfer adds a SkinTransfer component that fits the variant to
 * the receiver, and visibility and deletion changes then refresh its occlusion.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using LORREDOR.Displayer.Items.Model;


[AddComponentMenu("LORREDOR/Displayer/Scene/Items/MultishapeItem")]
public class MultiShapeItem : Item
{
    private MultiShapeItemModel _multiShapeItemModel;
    private SkinTransfer _skinTransfer;
    /// <summary>
    /// True only while a transfer is active. The component itself stays after TrySkinTransfer
    /// resets it.
    /// </summary>
    private bool _skinTransferExists = false;

    private Action<MultiShapeItem> _onShapeChangedCallback;

    public ShapeType CurrentShape { get { return _multiShapeItemModel.Shape; } }
    public string CurrentVariantId { get { return CurrentVariantIdForShape(CurrentShape); } }

    private string CurrentVariantIdForShape(ShapeType shape)
    {
        // Variant id recorded in the model for the given shape, which need not be the shape
        // currently shown.
        return _multiShapeItemModel.VariantIdByShape[shape];
    }

    public bool HasAVariantForShape(ShapeType shape)
    {
        // Checks the visual representation, not the model, for any variant of the shape.
        return VisualRepresentation.VariantCountForShape(shape) > 0;
    }

    public SkinTransfer SkinTransfer { get { return _skinTransfer; } }

    public void AddOnShapeChangedCallback(Action<MultiShapeItem> callback)
    {
        if (_onShapeChangedCallback != null)
        {
            _onShapeChangedCallback += callback;
        }
        else
        {
            _onShapeChangedCallback = callback;
        }
    }

    public void RemoveOnShapeChangedCallback(Action<MultiShapeItem> callback)
    {
        if (_onShapeChangedCallback != null)
        {
            _onShapeChangedCallback -= callback;
        }
    }

    override public void Init(int id, ItemModel itemModel)
    {
        base.Init(id, itemModel);

        _multiShapeItemModel = itemModel as MultiShapeItemModel;
        if (_multiShapeItemModel == null)
        {
            Logger.LogError("Unable to init MultiShapeItem as data model is undefined!\n");
            DestroySelf();
            return;
        }
    }

    public override bool CanHaveBlisterBehaviour
    {
        // Blister behaviour is excluded when any hanging variant exists or the item is currently a
        // mannequin.
        get { return !HasAVariantForShape(ShapeType.HANGING) && CurrentShape != ShapeType.MANNEQUIN; }
    }

    public override void OnLoaded(bool success)
    {
        // Without a visual representation, loading fails and the item is destroyed. Otherwise the
        // stored shape and variant are reapplied with the parent as receiver.
        if (VisualRepresentation == null)
        {
            Logger.LogError("MultiShapeItem : " + m_id + " variant is null (external id " + Model.LibEntry.CatalogItem.Id + ")\n");
            base.OnLoaded(false);
            DestroySelf();
            return;
        }

        SetVariant(CurrentShape, Parent, CurrentVariantId);

        base.OnLoaded(success);
    }

    public void SetVariant(ShapeType shape, Node receiver, string variantId = null)
    {
        var oldShape = CurrentShape;

        // Tries, in order, the requested variant, the default of the requested shape, the old
        // shape's stored variant and the old shape's default. The last two are skipped when the
        // shape is unchanged. Example: asking for HANGING from LAID with no hanging variant ends
        // on LAID's stored variant.
        if (!VisualRepresentation.Set(shape, variantId)
            && !VisualRepresentation.SetDefault(shape)
            && (oldShape == shape || !VisualRepresentation.Set(oldShape, CurrentVariantId))
            && (oldShape == shape || !VisualRepresentation.SetDefault(oldShape)))
        {
            // If every attempt failed, the first other shape whose default can be set is used.
            foreach (ShapeType aShape in Enum.GetValues(typeof(ShapeType)))
            {
                if (aShape != shape
                    && aShape != oldShape
                    && VisualRepresentation.SetDefault(aShape))
                {
                    break;
                }
            }
        }

        // What the representation actually shows is stored, so the model's shape can differ from
        // the requested one.
        _multiShapeItemModel.SetVariant(VisualRepresentation.CurrentShape, VisualRepresentation.CurrentVariant.Id);

        TrySkinTransfer(receiver);

        RefreshVisibility();
        // The new variant's first pickable refreshes its bounds before the item's full bounds are
        // updated.
        VisualRepresentation.CurrentVariant.Pickables[0].RefreshBounds();
        UpdateBoundsFull();

        // The up axis is left alone for the mannequin shape.
        if (VisualRepresentation.CurrentShape != ShapeType.MANNEQUIN)
        {
            RefreshUpAxis(false);
        }

        // Listeners fire only on a real shape change, compared with the model before the call.
        if (CurrentShape != oldShape && _onShapeChangedCallback != null)
        {
            _onShapeChangedCallback(this);
        }
    }

    private void TrySkinTransfer(Node receiver)
    {
        AnimatedItem receiverItem = receiver as AnimatedItem;
        // A transfer applies only to the mannequin shape on an AnimatedItem whose current variant
        // is a mannequin. The up axis is forced to Up, and the component is created once and
        // reused.
        if (CurrentShape == ShapeType.MANNEQUIN
            && receiverItem != null
            && receiverItem.VisualRepresentation.CurrentVariant.IsMannequin)
        {
            SetUpAxis(UpAxisMapping.Up, false, false);

            if (!_skinTransfer)
            {
                _skinTransfer = gameObject.AddComponent<SkinTransfer>();
            }

            _skinTransfer.TransferSkin(receiverItem, VisualRepresentation.CurrentVariant.Pickables[0].gameObject);
            _skinTransferExists = true;
        }
        else
        {
            // Leaving that state resets the transfer and restores the up axis.
            if (_skinTransferExists)
            {
                _skinTransfer.Reset();
                _skinTransferExists = false;

                RefreshUpAxis(false);
            }
        }
    }

    public override bool IsDeleted
    {
        get { return base.IsDeleted; }

        set
        {
            base.IsDeleted = value;

            if (_skinTransferExists && _skinTransfer != null)
            {
                // A deleted item has occlusion turned off, so the flag is inverted.
                _skinTransfer.RefreshOcclusion(!value);
            }
        }
    }

    public override bool IsVisible
    {
        get { return base.IsVisible; }

        set
        {
            bool wasVisible = IsVisible;
            base.IsVisible = value;

            // Only a real visibility change refreshes occlusion.
            if ((wasVisible != IsVisible) && _skinTransferExists && _skinTransfer != null)
            {
                _skinTransfer.RefreshOcclusion(value);
            }
        }
    }

    public override void OnDropPivotSnap(Node receiver)
    {
        base.OnDropPivotSnap(receiver);

        bool becomesMannequin = false;

        Item receiverItem = receiver as Item;

        // Any item whose current variant is a mannequin counts as a mannequin receiver, animated
        // or not.
        if (receiverItem != null
            && receiverItem.Model.LibEntry != null
            && receiverItem.VisualRepresentation != null
            && receiverItem.VisualRepresentation.CurrentVariant.IsMannequin)
        {
            becomesMannequin = true;
        }

        if (becomesMannequin)
        {
            // && binds tighter than ||, so the switch happens when the item is not yet a
            // mannequin, when an animated receiver has no transfer, or when the transfer belongs
            // to another mannequin id.
            if (CurrentShape != ShapeType.MANNEQUIN || (receiver is AnimatedItem && !_skinTransferExists ||
                _skinTransferExists && _skinTransfer.CurrentMannequinId != receiver.m_id))
            {
                SetVariant(ShapeType.MANNEQUIN, receiver, CurrentVariantIdForShape(ShapeType.MANNEQUIN));
                return;
            }
        }
        else if (CurrentShape != ShapeType.LAID)
        {
            SetVariant(ShapeType.LAID, receiver, CurrentVariantIdForShape(ShapeType.LAID));
        }
    }

    public override void OnDropHangerPivotSnap(Node receiver)
    {
        base.OnDropHangerPivotSnap(receiver);

        // allow to become hanger item in any case
        if (CurrentShape != ShapeType.HANGING)
        {
            SetVariant(ShapeType.HANGING, receiver, CurrentVariantIdForShape(ShapeType.HANGING));
        }
    }

    public override void OnDropAxisSnap(Node receiver)
    {
        base.OnDropAxisSnap(receiver);

        // allow to become hanger item in any case
        if (CurrentShape != ShapeType.HANGING)
        {
            SetVariant(ShapeType.HANGING, receiver, CurrentVariantIdForShape(ShapeType.HANGING));
        }
    }

    public override void OnDropTopEdgeSnap(Node receiver)
    {
        base.OnDropTopEdgeSnap(receiver);

        // allow to become hanger item in any case
        if (CurrentShape != ShapeType.HANGING)
        {
            SetVariant(ShapeType.HANGING, receiver, CurrentVariantIdForShape(ShapeType.HANGING));
        }
    }

    /// <summary>
    /// Vertex snaps and plain drops return the item to the laid shape.
    /// </summary>
    public override void OnDropVertexSnap(Node receiver)
    {
        base.OnDropVertexSnap(receiver);

        if (CurrentShape != ShapeType.LAID)
        {
            SetVariant(ShapeType.LAID, receiver, CurrentVariantIdForShape(ShapeType.LAID));
        }
    }

    public override void OnDrop(Node receiver)
    {
        base.OnDrop(receiver);

        if (CurrentShape != ShapeType.LAID)
        {
            SetVariant(ShapeType.LAID, receiver, CurrentVariantIdForShape(ShapeType.LAID));
        }
    }

    /// <summary>
    /// Copies the model through the MultiShapeItemModel copy constructor; other model types are
    /// converted with a warning.
    /// </summary>
    public override void CloneModel(ItemModel referenceModel)
    {
        MultiShapeItemModel multiShapeReferenceModel = referenceModel as MultiShapeItemModel;
        if (multiShapeReferenceModel != null)
        {
            _multiShapeItemModel = new MultiShapeItemModel(multiShapeReferenceModel);
        }
        else
        {
            Logger.LogWarning("Cloning model whose type is not MultiShapeItemModel\n");
            _multiShapeItemModel = new MultiShapeItemModel(referenceModel);
        }
        Model = _multiShapeItemModel;
    }

    public override void OnPostClone(Node referenceNode)
    {
        base.OnPostClone(referenceNode);

        // Picks up any SkinTransfer on the clone, then reruns OnLoaded to apply the stored shape
        // and variant with the clone's parent.
        _skinTransfer = GetComponent<SkinTransfer>();

        OnLoaded(true);
    }

    /// <summary>
    /// The base cycles the variant with no callback. The skin transfer is then redone against the
    /// parent and the new shape and variant are stored before onDone runs; shape listeners are not
    /// called.
    /// </summary>
    public override void SetNextVariant(Action onDone)
    {
        base.SetNextVariant(null);

        TrySkinTransfer(Parent);

        _multiShapeItemModel.SetVariant(VisualRepresentation.CurrentShape, VisualRepresentation.CurrentVariant.Id);

        if (onDone != null)
        {
            onDone();
        }
    }

    public override void SetPreviousVariant(Action onDone)
    {
        base.SetPreviousVariant(null);

        TrySkinTransfer(Parent);

        _multiShapeItemModel.SetVariant(VisualRepresentation.CurrentShape, VisualRepresentation.CurrentVariant.Id);

        if (onDone != null)
        {
            onDone();
        }
    }
}

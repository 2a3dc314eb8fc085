using System;
using System.Collections.Generic;

using UnityEngine;

using Utils = LORREDOR.Utils; 

[AddComponentMenu("LORREDOR/Displayer/Scene/Items/InternalItem")]
public class InternalItem : VisibleItem
{
    /// <summary>
    /// Cast item model as internal item data model.
    /// </summary>
    private LORREDOR.Displayer.Items.Model.InternalItemModel m_internalModel = null;

    /// <summary>
    /// An InternalItem does not have blister behavior.
    /// </summary>
    /// <value><c>true</c> if it can have blister behavior; otherwise, <c>false</c>.</value>
    public override bool CanHaveBlisterBehaviour
    {
        get { return false; }
    }

    /// <summary>
    /// Inits the item with the specified id and item model.
    /// </summary>
    /// <param name="id">The item id.</param>
    /// <param name="itemModel">The item model.</param>
    public override void Init(int id, LORREDOR.Displayer.Items.Model.ItemModel itemModel)
    {
        base.Init(id, itemModel);

        // The cast gives null for any other model type, which the check below treats as fatal.
        m_internalModel = itemModel as LORREDOR.Displayer.Items.Model.InternalItemModel;

        // failed to cast model?
        if (m_internalModel == null)
        {
            Logger.LogError("Unable to init InternalItem " + id + " as data model is undefined!\n");
            // Disabling stops further Unity updates on an item left with a null internal model.
            DestroySelf(true);
            base.enabled = false;
        }
    }

    /// <summary>
    /// Gets or sets the asset local scale.
    /// </summary>
    public override Vector3 AssetLocalScale
    {
        get
        {
            return base.AssetLocalScale;
        }
        set
        {
            base.AssetLocalScale = value;
            // Mirrored into the model because CreateVisualRepresentationInternal rebuilds from
            // AssetScale. Needs a successful Init, since m_internalModel is dereferenced.
            m_internalModel.AssetScale = value;
        }
    }

    /// <summary>
    /// Clones the model.
    /// </summary>
    /// <param name="referenceModel">Reference model.</param>
    public override void CloneModel(LORREDOR.Displayer.Items.Model.ItemModel referenceModel)
    {
        LORREDOR.Displayer.Items.Model.InternalItemModel internalModel = null;
        // For any other model type both m_internalModel and Model end up null, and the Model
        // setter skips its bookkeeping.
        if (referenceModel is LORREDOR.Displayer.Items.Model.InternalItemModel)
        {
            internalModel = new LORREDOR.Displayer.Items.Model.InternalItemModel(referenceModel as LORREDOR.Displayer.Items.Model.InternalItemModel);
        }
        m_internalModel = internalModel;
        Model = internalModel;
    }

    /// <summary>
    /// Create a new internal prefab and place it in the bay or hook.
    /// </summary>
    private IVisualRepresentation CreateVisualRepresentationInternal()
    {
        // get internal item prefab
        GameObject item = AssetManager.GetInstance().GetInternalPrefab(m_internalModel.PrefabName);

        // worldPositionStays false keeps the prefab's local values relative to this item.
        item.transform.SetParent(transform, false);
        item.transform.localPosition = Vector3.zero;
        // Scale is applied before the bounds are measured, so the variant size includes it.
        item.transform.localScale = m_internalModel.AssetScale;

        // compute unrotated bounds of the item
        Bounds bounds = Utils.MiscUtils.GetHierarchicalBounds(item.transform);

        // Internal items are not colourable for now.
        List<IVariant> listIVariantInternal = new List<IVariant>();
        IVariant currentVariant = new Variant("0", "Laid", item.transform, bounds.size, false, true);
        listIVariantInternal.Add(currentVariant);

        return new VisualRepresentation(listIVariantInternal);
    }

    /// <summary>
    /// Create a new internal prefab and place it in the bay or hook.
    /// </summary>
    protected override void CreateVisualRepresentation(Action<IVisualRepresentation> onVisualRepresentationCreated)
    {
        IVisualRepresentation visualRepresentation = CreateVisualRepresentationInternal();
        // The callback runs synchronously, before this method returns.
        onVisualRepresentationCreated(visualRepresentation);
    }

    /// <summary>
    /// Create a new internal prefab and place it in the bay or hook.
    /// </summary>
    public void CreateAnticipatedVisualRepresentation()
    {
        IVisualRepresentation visualRepresentation = CreateVisualRepresentationInternal();
        VisualRepresentation = visualRepresentation;
        // Sets the flag directly instead of calling OnLoaded, so neither the scene manager nor
        // Loaded subscribers are notified.
        m_isLoaded = true;
    }
}

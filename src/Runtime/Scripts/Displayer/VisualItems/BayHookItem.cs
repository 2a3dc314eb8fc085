/*
 * Builds a hook as a thin cylinder whose length comes from the model, and returns it through the
 * callback at once. A model of the wrong type yields a null representation without any log.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

public class BayHookItem : VisibleItem
{
    private const float DIAMETER = 0.02f;

    protected override void CreateVisualRepresentation(Action<IVisualRepresentation> onVisualRepresentationCreated)
    {
        IVisualRepresentation visualRepresentation = null;
        if (Model is BayHookItemModel bayHook)
        {
            var cylinder = AssetManager.GetInstance().GetBayPartModelsProvider().CreateCylinder();
            cylinder.transform.SetParent(m_transform, false);
            // Only the z scale follows the model; x and y stay fixed at DIAMETER.
            cylinder.transform.localScale = new Vector3(DIAMETER, DIAMETER, bayHook.Length);
            var variant = new Variant("0", "Hook", cylinder.transform, cylinder.transform.localScale);
            visualRepresentation = new VisualRepresentation(new List<IVariant> { variant });
        }

        // The null-conditional call lets a null callback be passed without error.
        onVisualRepresentationCreated?.Invoke(visualRepresentation);
    }

    public override void CloneModel(ItemModel referenceModel)
    {
        if (referenceModel is BayHookItemModel bayHookItemModel)
            Model = new BayHookItemModel(bayHookItemModel);
        else
        {
            Logger.LogWarning($"Cloning model whose type is not {nameof(BayHookItemModel)}");
            Model = new BayHookItemModel(referenceModel);
        }
    }
}

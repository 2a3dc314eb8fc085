/*
 * Builds the box-shaped visual for a bay header from its model and hands it back through a
 * callback, possibly after an asynchronous texture fetch. CreateVisualRepresentation chooses the
 * path: with a texture id it goes through GetTexture, which uses the asset manager's cached
 * texture or else RequestTexture; without one it builds the box straight away. CreateLaidVariant
 * makes the cube under this item's transform and applies the size, colour and texture. A missing
 * or unusable texture still yields an untextured box, so the caller is always answered.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

public class BayHeaderItem : VisibleItem
{
    protected override void CreateVisualRepresentation(Action<IVisualRepresentation> onVisualRepresentationCreated)
    {
        if (Model is BayHeaderItemModel bayHeader)
        {
            if (!string.IsNullOrEmpty(bayHeader.TextureId))
            {
                // The callback may run later. A missing or failed texture arrives as null, and the
                // box is then built untextured.
                GetTexture(bayHeader.TextureId, (textureAsset, _) =>
                {
                    var texture = textureAsset != null ? textureAsset.texture : null;
                    // Repeat wrapping lets the texture tile when the fill mode is Repeated.
                    if (texture != null) texture.wrapMode = TextureWrapMode.Repeat;
                    var laid = CreateLaidVariant(bayHeader.Size, bayHeader.Color, texture,
                        bayHeader.TextureFillMode);
                    var visualRepresentation = new VisualRepresentation(new List<IVariant> { laid });
                    onVisualRepresentationCreated(visualRepresentation);
                });
            }
            else
            {
                var laid = CreateLaidVariant(bayHeader.Size, bayHeader.Color,
                    null, null);
                var visualRepresentation = new VisualRepresentation(new List<IVariant> { laid });
                onVisualRepresentationCreated(visualRepresentation);
            }
        }
        else
        {
            Logger.LogError(
                $"Cannot create visual representation for {nameof(BayHeaderItem)} from an item model of type " +
                Model.GetType()
                    .Name);
            // The caller is still answered, with null, so it is not left waiting on an unsupported
            // model.
            onVisualRepresentationCreated(null);
        }
    }

    private void GetTexture(string textureId, Action<Texture2DResource, string> onTexture2DReceived)
    {
        var texture = AssetManager.GetInstance().GetTexture(textureId);
        // A cached texture is handed on at once. Otherwise it must first be looked up and then
        // loaded.
        if (texture != null) onTexture2DReceived(texture, null);
        else RequestTexture(textureId, onTexture2DReceived);
    }

    private void RequestTexture(string textureId, Action<Texture2DResource, string> onTexture2DReceived)
    {
        var assetManager = AssetManager.GetInstance();
        assetManager.GetPlanogramTexturesRequester().RequestTexture(textureId, (textureAsset) =>
        {
            // An empty or missing asset reports null instead of loading, which lets the header
            // fall back to a plain box.
            if (textureAsset == null || string.IsNullOrEmpty(textureAsset.Id))
            {
                Logger.LogError("Undefined texture can't be requested");
                onTexture2DReceived(null, null);
                return;
            }

            assetManager.RequestTexture(textureAsset, onTexture2DReceived);
        });
    }

    /// <summary>
    /// Returns null if anything in building the cube throws, such as a missing Customizer
    /// component. The exception is logged.
    /// </summary>
    private Variant CreateLaidVariant(Vector3 size, Color color, Texture2D texture, FillMode? textureFillMode)
    {
        try
        {
            var cube = AssetManager.GetInstance().GetBayPartModelsProvider().CreateCube();
            cube.transform.SetParent(m_transform, false);
            cube.transform.localScale = size;
            var customizer = cube.GetComponent<Customizer>();
            customizer.SetColor(color);
            if (texture != null)
            {
                // Any fill mode other than Repeated, including null, stretches the texture over
                // the box.
                if (textureFillMode == FillMode.Repeated)
                    customizer.SetTextureRepeated(texture);
                else
                    customizer.SetTextureStretched(texture);
            }

            return new("0", "Header", cube.transform, size);
        }
        catch (Exception e)
        {
            Logger.LogError("Could not create variant for " + nameof(BayHeaderItem) + "\n" + e);
            return null;
        }
    }

    public override void CloneModel(ItemModel referenceModel)
    {
        if (referenceModel is BayHeaderItemModel bayHeaderItemModel)
            Model = new BayHeaderItemModel(bayHeaderItemModel);
        else
        {
            // A model of another type is still copied, through the base-model constructor.
            Logger.LogWarning($"Cloning model whose type is not {nameof(BayHeaderItemModel)}");
            Model = new BayHeaderItemModel(referenceModel);
        }
    }
}

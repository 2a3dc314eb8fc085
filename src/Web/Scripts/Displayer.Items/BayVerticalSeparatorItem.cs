/*
 * Creates the visual for a bay vertical separator as one coloured cube, scaled to the model's size
 * and optionally textured, and hands it to a callback. CreateVisualRepresentation casts the model.
 * If a texture id is set, it obtains the texture through GetTexture, which checks the asset
 * manager's loaded textures first and otherwise goes through RequestTexture. CreateLaidVariant
 * builds and parents the cube. The result is wrapped as a one-variant representation.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

public class BayVerticalSeparatorItem : VisibleItem
{
    protected override void CreateVisualRepresentation(Action<IVisualRepresentation> onVisualRepresentationCreated)
    {
        var itemModel = Model as BayVerticalSeparatorItemModel;

        if (itemModel != null)
        {
            if(!String.IsNullOrEmpty(itemModel.TextureId))
            {
                // This may be called immediately or after an asynchronous load. A failed load
                // gives null, and the separator is then drawn in its colour only.
                GetTexture(itemModel.TextureId, delegate(Texture2DResource textureAsset, string url) {
                    Texture2D texture = textureAsset != null ? textureAsset.texture : null;
                    if(texture != null)
                        texture.wrapMode = TextureWrapMode.Repeat;
                    var variant = CreateLaidVariant(itemModel.Size, itemModel.Color, texture, itemModel.TextureFillMode);
                    IVisualRepresentation visualRepresentation = new VisualRepresentation(new List<IVariant>{variant});
                    onVisualRepresentationCreated(visualRepresentation);
                });
            }
            else
            {
                // The fill mode is left at its null default; it is only read when a texture is
                // present.
                var variant = CreateLaidVariant(itemModel.Size, itemModel.Color, null);
                IVisualRepresentation visualRepresentation = new VisualRepresentation(new List<IVariant>{variant});
                onVisualRepresentationCreated(visualRepresentation);
            }
        }
        else
        {
            // A model of the wrong type is reported, and the callback is still invoked with null
            // so the caller does not wait forever.
            Logger.LogError("Cannot create visual representation for BayVerticalSeparatorItem from an item model of type " + Model.GetType().Name);
            onVisualRepresentationCreated(null);
        }
    }

    private void GetTexture(string textureId, Action<Texture2DResource, string> onTexture2DReceived)
    {
        Texture2DResource textureAsset = AssetManager.GetInstance().GetTexture(textureId);
        if(textureAsset != null)
            onTexture2DReceived(textureAsset, null);
        else
            RequestTexture(textureId, onTexture2DReceived);
    }

    private void RequestTexture(string textureId, Action<Texture2DResource, string> onTexture2DReceived)
    {
        var assetManager = AssetManager.GetInstance();
        // The requester first turns the id into an image location; only then does the asset
        // manager load the texture and call back.
        assetManager.GetPlanogramTexturesRequester().RequestTexture(textureId, delegate(IImageLocation textureAsset)
        {
            // A missing location or empty id short-circuits with a null texture so the callback
            // chain still completes.
            if(textureAsset == null || String.IsNullOrEmpty(textureAsset.Id))
            {
                Logger.LogError("Undefined texture can't be requested");
                onTexture2DReceived(null, null);
                return;
            }
            assetManager.RequestTexture(textureAsset, onTexture2DReceived);
        });
    }

    private Variant CreateLaidVariant(Vector3 size, Color color, Texture2D texture, FillMode? textureFillMode = null)
    {
        try
        {
            GameObject prefab = AssetManager.GetInstance().GetBayPartModelsProvider().CreateCube();
            // False keeps the local transform values, so the scale assigned next applies relative
            // to m_transform.
            prefab.transform.SetParent(m_transform, false);
            prefab.transform.localScale = size;

            var customizer = prefab.GetComponent<Customizer>();
            customizer.SetColor(color);
            if(texture != null)
            {
                // FillMode.Repeated tiles the texture; every other value, including null,
                // stretches it.
                if(textureFillMode == FillMode.Repeated)
                    customizer.SetTextureRepeated(texture);
                else
                    customizer.SetTextureStretched(texture);
            }
            return new Variant("0", "VerticalSeparator", prefab.transform, size);
        }
        catch(Exception exception)
        {
            Logger.LogError("Could not create variant for BayVerticalSeparatorItem\n" + exception);
        }

        return null;
    }

    public override void CloneModel(ItemModel referenceModel)
    {
        // A matching model is copied with its typed constructor; other ItemModel types fall back
        // to the base-model constructor after a warning.
        var typed = referenceModel as BayVerticalSeparatorItemModel;
        if(typed != null)
            Model = new BayVerticalSeparatorItemModel(typed);
        else
        {
            Logger.LogWarning("Cloning model whose type is not BayVerticalSeparatorItemModel");
            Model = new BayVerticalSeparatorItemModel(referenceModel);
        }
    }
}

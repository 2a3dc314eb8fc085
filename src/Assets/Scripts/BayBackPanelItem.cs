/*
 * Builds a back panel's look as one variant: a cube scaled to the model size and given the model
 * colour, with an optional texture. The texture comes from the asset manager cache or from a
 * two-step request, so the result goes through a callback that may fire later. A model of the
 * wrong type yields a null representation.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

public class BayBackPanelItem : VisibleItem
{
    protected override void CreateVisualRepresentation(Action<IVisualRepresentation> onVisualRepresentationCreated)
    {
        BayBackPanelItemModel model = Model as BayBackPanelItemModel;
        if (model != null)
        {
            // The textured path hands off to the texture callback and returns; the representation
            // is delivered when the texture arrives.
            if (!string.IsNullOrEmpty(model.TextureId))
            {
                GetTexture(model.TextureId, (textureAsset, url) =>
                {
                    // A failed fetch gives a null texture, and the panel is still built with
                    // colour only.
                    Texture2D texture = textureAsset != null ? textureAsset.texture : null;
                    if (texture != null)
                    {
                        // Repeat wrap is set on every received texture, whatever the fill mode.
                        texture.wrapMode = TextureWrapMode.Repeat;
                    }
                    Variant variant = CreateLaidVariant(model.Size, model.Color, texture, model.TextureFillMode);
                    IVisualRepresentation representation = new VisualRepresentation(new List<IVariant> { variant });
                    onVisualRepresentationCreated(representation);
                });
                return;
            }

            // Without a texture id, the callback runs synchronously.
            Variant laidVariant = CreateLaidVariant(model.Size, model.Color);
            IVisualRepresentation visualRepresentation = new VisualRepresentation(new List<IVariant> { laidVariant });
            onVisualRepresentationCreated(visualRepresentation);
            return;
        }

        Logger.LogError("Cannot create visual representation for BayBackPanelItem from an item model of type " + Model.GetType().Name);
        onVisualRepresentationCreated(null);
    }

    private void GetTexture(string textureId, Action<Texture2DResource, string> onTexture2DReceived)
    {
        // On a cache hit, the callback runs at once with a null second argument.
        Texture2DResource cachedTexture = AssetManager.GetInstance().GetTexture(textureId);              
        if (cachedTexture != null)
        {
            onTexture2DReceived(cachedTexture, null);
        }
        else
        {
            RequestTexture(textureId, onTexture2DReceived);
        }
    }

    private void RequestTexture(string textureId, Action<Texture2DResource, string> onTexture2DReceived)
    {
        AssetManager assetManager = AssetManager.GetInstance();
        // The id is first resolved to a texture asset, which the asset manager then loads; a
        // missing asset or empty id yields (null, null).
        assetManager.GetPlanogramTexturesRequester().RequestTexture(textureId, (textureAsset) =>
        {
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
    /// A null fill mode counts as stretched; only Repeated tiles. Any exception gives a null
    /// variant, which callers still wrap in a representation.
    /// </summary>
    private Variant CreateLaidVariant(Vector3 size, Color color, Texture2D texture = null, FillMode? textureFillMode = null)
    {
        try
        {
            GameObject laidGameObject = AssetManager.GetInstance().GetBayPartModelsProvider().CreateCube();
            // The cube keeps its local pose under this item and is scaled to the model size.
            laidGameObject.transform.SetParent(m_transform, false);
            laidGameObject.transform.localScale = size;
            Customizer customizer = laidGameObject.GetComponent<Customizer>();
            customizer.SetColor(color);
            if (texture != null)
            {
                if (textureFillMode == FillMode.Repeated)
                {
                    customizer.SetTextureRepeated(texture);
                }
                else
                {
                    customizer.SetTextureStretched(texture);
                }
            }
            return new Variant("0", "BackPanel", laidGameObject.transform, size, false, true);
        }
        catch (Exception e)
        {
            Logger.LogError("Could not create variant for BayBackPanelItem\n" + e);
            return null;
        }
    }

    public override void CloneModel(ItemModel referenceModel)
    {
        // A model of any other type is still converted through the base-model constructor, with a
        // warning.
        BayBackPanelItemModel model = referenceModel as BayBackPanelItemModel;
        if (model != null)
        {
            Model = new BayBackPanelItemModel(model);
        }
        else
        {
            Logger.LogWarning("Cloning model whose type is not BayBackPanelItemModel");
            Model = new BayBackPanelItemModel(referenceModel);
        }
    }
}

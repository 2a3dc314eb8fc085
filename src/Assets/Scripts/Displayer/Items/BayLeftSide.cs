/*
 * Builds the visible geometry for a bay's left-side panel from its model. A cube is scaled to the
 * model size and tinted with the model colour. When a texture id is set, the texture is taken from
 * the asset cache or requested and loaded first, and a missing texture still yields a colour-only
 * panel. The result is one variant wrapped in a representation and passed to the callback. A model
 * of the wrong type produces null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Items.Model;

public class BayLeftSideItem : VisibleItem
{
    protected override void CreateVisualRepresentation(Action<IVisualRepresentation> onVisualRepresentationCreated)
    {
        if (Model is BayLeftSideItemModel model)
        {
            if (!String.IsNullOrEmpty(model.TextureId))
            {
                GetTexture(model.TextureId, (textureAsset, url) =>
                {
                    // Any failure to get a texture falls through here as null, so the panel is
                    // still created without one.
                    Texture2D texture = textureAsset != null ? textureAsset.texture : null;
                    // Repeat wrapping lets the texture tile when Repeated fill mode scales the
                    // UVs.
                    if (texture != null)
                        texture.wrapMode = TextureWrapMode.Repeat;
                    Variant mainVariant = CreateLaidVariant(model.Size, model.Color, texture, model.TextureFillMode);
                    IVisualRepresentation visualRepresentation = new VisualRepresentation(new List<IVariant>() { mainVariant });
                    onVisualRepresentationCreated.Invoke(visualRepresentation);
                });
            }
            else
            {
                Variant mainVariant = CreateLaidVariant(model.Size, model.Color, null, null);
                IVisualRepresentation visualRepresentation = new VisualRepresentation(new List<IVariant>() { mainVariant });
                onVisualRepresentationCreated.Invoke(visualRepresentation);
            }
        }
        else
        {
            Logger.LogError("Cannot create visual representation for BayLeftSideItem from an item model of type " + Model.GetType().Name);
            onVisualRepresentationCreated.Invoke(null);
        }
    }

    private void GetTexture(string textureId, Action<Texture2DResource, string> onTexture2DReceived)
    {
        // A cached resource is delivered synchronously, with a null URL argument.
        var texture2DResource = AssetManager.GetInstance().GetTexture(textureId);
        if (texture2DResource != null)
        {
            onTexture2DReceived(texture2DResource, null);
        }
        else
        {
            RequestTexture(textureId, onTexture2DReceived);
        }
    }

    private void RequestTexture(string textureId, Action<Texture2DResource, string> onTexture2DReceived)
    {
        var assetManager = AssetManager.GetInstance();
        // Loading takes two steps: the requester resolves the id to an asset description, which
        // the asset manager then loads. A missing description, or one with an empty Id, reports
        // nulls to the caller.
        assetManager.GetPlanogramTexturesRequester().RequestTexture(textureId, (textureAsset) =>
        {
            if (textureAsset == null || string.IsNullOrEmpty(textureAsset.Id))
            {
                Logger.LogError("Undefined texture can't be requested");
                onTexture2DReceived(null, null);
                return;
            }
            assetManager.RequestTexture(textureAsset, onTexture2DReceived, true);
        });
    }

    /// <summary>
    /// Any exception is logged and null is returned, so the representation can end up holding a
    /// null variant.
    /// </summary>
    private Variant CreateLaidVariant(Vector3 size, Color color, Texture2D texture = null, FillMode? textureFillMode = null)
    {
        try
        {
            GameObject leftPanelModel = AssetManager.GetInstance().GetBayPartModelsProvider().CreateCube();
            // Passing false keeps the cube's local transform, and the cube is scaled directly to
            // the panel dimensions.
            leftPanelModel.transform.SetParent(m_transform, false);
            leftPanelModel.transform.localScale = size;

            Customizer customizer = leftPanelModel.GetComponent<Customizer>();
            customizer.SetColor(color);
            if (texture != null)
            {
                // Any fill mode other than Repeated, null included, stretches the texture.
                if (textureFillMode == FillMode.Repeated)
                {
                    customizer.SetTextureRepeated(texture);
                }
                else
                {
                    customizer.SetTextureStretched(texture);
                }
            }
            return new Variant("0", "LeftSide", leftPanelModel.transform, size);
        }
        catch (Exception ex)
        {
            Logger.LogError("Could not create variant for BayLeftSideItem\n" + ex);
            return null;
        }
    }

    /// <summary>
    /// A matching model is copied through its typed constructor; any other type logs a warning and
    /// is converted through the base-model constructor.
    /// </summary>
    public override void CloneModel(ItemModel referenceModel)
    {
        if (referenceModel is BayLeftSideItemModel model)
        {
            Model = new BayLeftSideItemModel(model);
        }
        else
        {
            Logger.LogWarning("Cloning model whose type is not BayLeftSideItemModel");
            Model = new BayLeftSideItemModel(referenceModel);
        }
    }
}

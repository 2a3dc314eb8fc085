/*
 * Turns a catalog item into an IVisualRepresentation made of hidden 3D variants grouped by shape
 * (laid, hanging, mannequin), and delivers it through a callback once the downloads it needs have
 * arrived. Create collects the unique asset bundles and textures the item needs, and
 * RequestAssetBundlesAndTextures waits for all of them. A builder chosen by variant type then
 * turns each download into a transform, either from a generated model (extruded image, two-sided,
 * visual, glorifier, floorplan) or from an asset bundle that may split into several shapes or
 * animation clips. Each builder runs a post-processing chain (shader and texture fixes, material
 * duplication, facing texture and color, shadows, layer, naming) and ends with
 * AddMissingComponents. That step walks the hierarchy and turns specially named children into snap
 * colliders, pickables or render-queue changes. Failures are logged and reported as a null
 * representation or a skipped variant.
 */
using LORREDOR.Displayer.Layers;
using LORREDOR.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Keeps per-call state in local dictionaries and closures rather than fields, so the only instance
/// state is the set of singleton references below.
/// </summary>
public class VisualRepresentationCreator
{
	/// <summary>
	/// Order matters: GetAllTexturesFromMaterial visits these slots in this order, so when one
	/// texture sits in two slots the earlier slot is kept unless the texture's name selects
	/// another.
	/// </summary>
	private static readonly string[] ShaderTexturePropertyNames = new string[5] { "_MainTex", "_SpecGlossMap", "_MetallicGlossMap", "_BumpMap", "_OcclusionMap" };

	/// <summary>
	/// Singleton services captured once in the constructor; an instance keeps whatever each
	/// GetInstance call returned at construction time.
	/// </summary>
	private readonly AssetManager _assetManager;

	private readonly DataLoadingManager _dataLoadingManager;

	private readonly GraphicsManager _graphicsManager;

	private readonly UserSettings _userSettings;

	/// <summary>
	/// Used only to compare the item type string with the Cloth type name, which decides whether a
	/// laid variant gets a box collider.
	/// </summary>
	private readonly ItemTypes _itemTypes;

	public VisualRepresentationCreator()
	{
		_assetManager = AssetManager.GetInstance();
		_dataLoadingManager = DataLoadingManager.Instance;
		_graphicsManager = GraphicsManager.GetInstance();
		_userSettings = UserSettings.GetInstance();
		_itemTypes = ItemTypes.GetInstance();
	}
	/// <summary>
	/// Chooses between the specific-model path and the variant-info path. Each early exit reports
	/// null through the callback rather than returning nothing, so the caller gets an answer even
	/// for a null item or an empty variant list.
	/// </summary>
	public void Create(ICatalogItem item, Action<IVisualRepresentation> onVisualRepresentationReady)
	{
		if (item == null)
		{
			Logger.LogError("Can't create a variant for a null catalogItem");
			onVisualRepresentationReady(null);
			return;
		}
		// SPECIFIC items ignore the variant info lists: their single model bundle and optional
		// facing texture are fetched, and the bundle itself decides how many variants and shapes
		// exist.
		if (item.Model3D?.ModelType == Model3DType.SPECIFIC)
		{
			Dictionary<string, IModel3D> assetBundleRequests = new Dictionary<string, IModel3D>();
			Dictionary<string, TextureRequest> textureRequests = new Dictionary<string, TextureRequest>();
			assetBundleRequests.Add(item.Model3D.Id, item.Model3D);
			if (item.TextureLocation != null)
			{
				textureRequests.Add(item.TextureLocation.Id, new TextureRequest(item.TextureLocation));
			}
			// Runs when the bundle and texture callbacks have all arrived, which may be
			// synchronous if everything fails early or comes from cache.
			RequestAssetBundlesAndTextures(assetBundleRequests, textureRequests, delegate(Dictionary<string, AssetBundle> assetBundles, Dictionary<string, Texture2DResource> textureResources)
			{
				try
				{
					// A missing key or a null resource throws here, and a null bundle makes
					// CreateVariantsForSpecific3DModel throw ArgumentNullException; the catch
					// below turns any of these into a logged null result.
					AssetBundle assetBundle = assetBundles[item.Model3D.Id];
					Texture2D facing = null;
					if (item.TextureLocation != null)
					{
						facing = textureResources[item.TextureLocation.Id].texture;
					}
					// Falls back to white when the item has no color. A null dictionary comes back
					// only when an all-in-one bundle yields no recognized part.
					Dictionary<ShapeType, List<IVariant>> variantsByShape = CreateVariantsForSpecific3DModel(item.Type, assetBundle, facing, item.Color ?? Color.white);
					if (variantsByShape != null)
					{
						IVisualRepresentation visualRepresentation = CreateVisualRepresentation(item, variantsByShape);
						onVisualRepresentationReady(visualRepresentation);
					}
					else
					{
						Logger.LogError("variant for item " + item.Id + " is null");
						onVisualRepresentationReady(null);
					}
				}
				catch (Exception ex)
				{
					Logger.LogError("Can't create any variants for this item 3D model : " + item.Id + ".\n" + ex);
					onVisualRepresentationReady(null);
				}
			});
			return;
		}
		// A null VariantInfoLists, a null All list and an empty list all count as zero here.
		if ((item.VariantInfoLists?.All?.Count ?? 0) == 0)
		{
			Logger.LogError("No variant to create for item " + item.Name + " with id " + item.Id);
			onVisualRepresentationReady(null);
			return;
		}
		// Mutates the item's own variant infos before any request. The predominant facing color
		// becomes each variant's color, and every non-3D-model variant takes the item's texture
		// location, so GetUniqueTextureRequests below produces one shared request for that
		// location.
		foreach (IVariantInfo variantInfo in item.VariantInfoLists.All)
		{
			variantInfo.Color = item.FacingPredominantColor ?? Color.white;
			if (variantInfo.Type != VariantType.SPECIFIC_3DMODEL)
			{
				variantInfo.TextureLocation = item.TextureLocation;
			}
		}
		Dictionary<string, IModel3D> uniqueAssetBundleRequests = GetUniqueAssetBundleRequests(item.VariantInfoLists.All);
		Dictionary<string, TextureRequest> uniqueTextureRequests = GetUniqueTextureRequests(item.VariantInfoLists.All, item.FacingHasTransparentEdges);
		// The representation is built even if every variant failed, because CreateVariants logs
		// each failure and returns whatever succeeded, possibly an empty dictionary.
		RequestAssetBundlesAndTextures(uniqueAssetBundleRequests, uniqueTextureRequests, delegate(Dictionary<string, AssetBundle> assetBundles, Dictionary<string, Texture2DResource> textureResources)
		{
			Dictionary<ShapeType, List<IVariant>> variantsByShape = CreateVariants(item, assetBundles, textureResources);
			IVisualRepresentation visualRepresentation = CreateVisualRepresentation(item, variantsByShape);
			onVisualRepresentationReady(visualRepresentation);
		});
	}

	/// <summary>
	/// Keyed by model Id, so variants sharing a model cause one bundle download; infos without a
	/// model are skipped. Example: infos with models A, A, B yield two requests, A and B.
	/// </summary>
	private Dictionary<string, IModel3D> GetUniqueAssetBundleRequests(List<IVariantInfo> variantInfos)
	{
		Dictionary<string, IModel3D> requests = new Dictionary<string, IModel3D>();
		foreach (IVariantInfo variantInfo in variantInfos)
		{
			if (variantInfo.Model3D != null && !requests.ContainsKey(variantInfo.Model3D.Id))
			{
				requests.Add(variantInfo.Model3D.Id, variantInfo.Model3D);
			}
		}
		return requests;
	}

	/// <summary>
	/// One TextureRequest per texture Id; infos with no texture location are skipped. A request is
	/// marked for contour extraction when any IMAGE variant using that texture needs one, which
	/// happens only when the facing has transparent edges.
	/// </summary>
	private Dictionary<string, TextureRequest> GetUniqueTextureRequests(List<IVariantInfo> variantInfos, bool facingHasTransparentEdges)
	{
		Dictionary<string, TextureRequest> requests = new Dictionary<string, TextureRequest>();
		foreach (IVariantInfo variantInfo in variantInfos)
		{
			if (variantInfo.TextureLocation != null)
			{
				if (!requests.TryGetValue(variantInfo.TextureLocation.Id, out var request))
				{
					request = new TextureRequest(variantInfo.TextureLocation);
					requests.Add(variantInfo.TextureLocation.Id, request);
				}
				if (variantInfo.Type == VariantType.IMAGE && facingHasTransparentEdges)
				{
					request.IncludeContour();
				}
			}
		}
		return requests;
	}

	/// <summary>
	/// Builds each variant on its own: the try/catch per info means a bad variant (missing texture
	/// key, failed validation) is logged and skipped while the rest are still created. Branch order
	/// matters: the glorifier test comes first and overrides the variant type, and IMAGE is split
	/// by whether the facing has transparent edges.
	/// </summary>
	private Dictionary<ShapeType, List<IVariant>> CreateVariants(ICatalogItem item, Dictionary<string, AssetBundle> assetBundles, Dictionary<string, Texture2DResource> textureResources)
	{
		Dictionary<ShapeType, List<IVariant>> variantsByShape = new Dictionary<ShapeType, List<IVariant>>();
		foreach (IVariantInfo variantInfo in item.VariantInfoLists.All)
		{
			try
			{
				// Glorifier accessories always go into the LAID list whatever the info's ShapeType
				// says, and they use the item color rather than the info color set in Create.
				if (item.Type == ItemTypes.GetInstance().Accessory.Name && item.IsGlorifier)
				{
					Texture2DResource textureResource = textureResources[variantInfo.TextureLocation.Id];
					AddVariantToDictionary(variantsByShape, ShapeType.LAID, CreateVariantForGlorifier(variantInfo, textureResource.texture, item.Color ?? Color.white));
				}
				else if (variantInfo.Type == VariantType.VISUAL)
				{
					Texture2DResource textureResource = textureResources[variantInfo.TextureLocation.Id];
					IVariant variant = CreateVariantForVariantTypeVisual(variantInfo, textureResource.texture, item.Color ?? Color.white);
					AddVariantToDictionary(variantsByShape, variantInfo.ShapeType, variant);
				}
				else if (variantInfo.Type == VariantType.FLOORPLAN)
				{
					Texture2DResource textureResource = textureResources[variantInfo.TextureLocation.Id];
					IVariant variant = CreateVariantForVariantTypeFloorplan(variantInfo, textureResource.texture);
					AddVariantToDictionary(variantsByShape, variantInfo.ShapeType, variant);
				}
				else if (variantInfo.Type == VariantType.SPECIFIC_3DMODEL)
				{
					AssetBundle assetBundle = assetBundles[variantInfo.Model3D.Id];
					// A null texture location or a null resource both fall back to building the
					// model without a facing texture instead of failing.
					IVariant variant = ((variantInfo.TextureLocation == null || textureResources[variantInfo.TextureLocation.Id] == null) ? CreateVariantForVariantTypeSpecific3DModel(variantInfo, item.Type, assetBundle, null) : CreateVariantForVariantTypeSpecific3DModel(variantInfo, item.Type, assetBundle, textureResources[variantInfo.TextureLocation.Id].texture));
					AddVariantToDictionary(variantsByShape, variantInfo.ShapeType, variant);
				}
				else if (variantInfo.Type == VariantType.TWO_SIDED)
				{
					Texture2DResource textureResource = textureResources[variantInfo.TextureLocation.Id];
					IVariant variant = CreateVariantForVariantTypeTwoSided(variantInfo, textureResource.texture);
					AddVariantToDictionary(variantsByShape, variantInfo.ShapeType, variant);
				}
				else if (variantInfo.Type == VariantType.IMAGE && !item.FacingHasTransparentEdges)
				{
					Texture2DResource textureResource = textureResources[variantInfo.TextureLocation.Id];
					List<Vector2> contour = GraphicUtils.GenerateRectangleContour(textureResource.texture);
					IVariant variant = CreateVariantForVariantTypeImage(variantInfo, item.Type, textureResource.texture, contour);
					AddVariantToDictionary(variantsByShape, variantInfo.ShapeType, variant);
				}
				else if (variantInfo.Type == VariantType.IMAGE)
				{
					Texture2DResource textureResource = textureResources[variantInfo.TextureLocation.Id];
					IVariant variant = CreateVariantForVariantTypeImage(variantInfo, item.Type, textureResource.texture, textureResource.contour);
					AddVariantToDictionary(variantsByShape, variantInfo.ShapeType, variant);
				}
				else
				{
					Logger.LogError("Unknown variant type " + variantInfo.Type.ToString() + ". Can't create the variant for item " + item.Id);
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("Can't create variant for variant info " + variantInfo?.ToString() + " of item : " + item.Id + ".\n" + ex);
			}
		}
		return variantsByShape;
	}

	/// <summary>
	/// Appends to the shape's list and creates the list on first use, so order within a shape
	/// follows creation order.
	/// </summary>
	private void AddVariantToDictionary(Dictionary<ShapeType, List<IVariant>> variantsByShapeType, ShapeType shapeType, IVariant variant)
	{
		if (variantsByShapeType.TryGetValue(shapeType, out var variants))
		{
			variants.Add(variant);
		}
		else
		{
			variantsByShapeType.Add(shapeType, new List<IVariant> { variant });
		}
	}

	/// <summary>
	/// Assembles the three shape lists and leaves a shape null when no variant was made for it. A
	/// list is reordered only when the item declares more than one info for that shape; with a null
	/// VariantInfoLists nothing is reordered and creation order is kept.
	/// </summary>
	private IVisualRepresentation CreateVisualRepresentation(ICatalogItem catalogItem, Dictionary<ShapeType, List<IVariant>> variantsByShape)
	{
		List<IVariant> laid = null;
		List<IVariant> hanging = null;
		List<IVariant> mannequin = null;
		bool reorderLaid = catalogItem.VariantInfoLists?.Laid?.Count > 1;
		bool reorderHanging = catalogItem.VariantInfoLists?.Hanging?.Count > 1;
		bool reorderMannequin = catalogItem.VariantInfoLists?.Mannequin?.Count > 1;
		if (variantsByShape.ContainsKey(ShapeType.LAID))
		{
			laid = (reorderLaid ? ReorderToMatchVariantInfoListOrder(variantsByShape[ShapeType.LAID], catalogItem.VariantInfoLists.Laid) : variantsByShape[ShapeType.LAID]);
		}
		if (variantsByShape.ContainsKey(ShapeType.HANGING))
		{
			hanging = (reorderHanging ? ReorderToMatchVariantInfoListOrder(variantsByShape[ShapeType.HANGING], catalogItem.VariantInfoLists.Hanging) : variantsByShape[ShapeType.HANGING]);
		}
		if (variantsByShape.ContainsKey(ShapeType.MANNEQUIN))
		{
			mannequin = (reorderMannequin ? ReorderToMatchVariantInfoListOrder(variantsByShape[ShapeType.MANNEQUIN], catalogItem.VariantInfoLists.Mannequin) : variantsByShape[ShapeType.MANNEQUIN]);
		}
		// A failing VisualRepresentation constructor is logged and yields null, which Create
		// passes on to the callback.
		IVisualRepresentation result = null;
		try
		{
			result = new VisualRepresentation(laid, hanging, mannequin);
		}
		catch (Exception ex)
		{
			Logger.LogError("Couldn't create a visual representation for item " + catalogItem.Id + "\n" + ex);
		}
		return result;
	}

	/// <summary>
	/// Swaps variants in place so their order follows the info list by Id, and returns the same
	/// list. missingCount moves the target position back once for each info whose variant is
	/// absent. Example: infos [A,B,C] and variants [B,A,C]: position 0 finds A at 1 and swaps,
	/// giving [A,B,C]; position 1 finds B already in place. With infos [A,X,B] and variants [B,A],
	/// A is swapped to the front and X only increments missingCount.
	/// </summary>
	private List<IVariant> ReorderToMatchVariantInfoListOrder(List<IVariant> variants, List<IVariantInfo> variantInfoList)
	{
		int missingCount = 0;
		foreach (int variantInfoIndex in Enumerable.Range(0, variantInfoList.Count - 1))
		{
			int foundIndex = variants.FindIndex((IVariant variant) => variant.Id == variantInfoList[variantInfoIndex].Id);
			if (foundIndex == -1)
			{
				missingCount++;
			}
			else if (foundIndex != variantInfoIndex - missingCount)
			{
				IVariant swapped = variants[variantInfoIndex - missingCount];
				variants[variantInfoIndex - missingCount] = variants[foundIndex];
				variants[foundIndex] = swapped;
			}
		}
		return variants;
	}

	/// <summary>
	/// Builds a flat variant by extruding the texture along its contour. All checks run before any
	/// GameObject exists, so a missing texture, Id, item type or contour throws without leaving
	/// objects behind; CreateVariants catches these. The mannequin shape is rejected for images.
	/// </summary>
	private IVariant CreateVariantForVariantTypeImage(IVariantInfo variantInfo, string itemType, Texture2D texture, List<Vector2> contour)
	{
		if (texture == null)
		{
			throw new ArgumentNullException("texture");
		}
		if (string.IsNullOrEmpty(variantInfo.Id))
		{
			throw new ArgumentException("Variant info id is null", "variantInfo");
		}
		if (variantInfo.ShapeType == ShapeType.MANNEQUIN)
		{
			throw new ArgumentException("Can't generate a variant for item variant type image with the mannequin shape", "variantInfo");
		}
		if (string.IsNullOrEmpty(itemType))
		{
			throw new ArgumentNullException("itemType");
		}
		if (contour == null)
		{
			throw new ArgumentNullException("contour");
		}
		// The provider receives every geometry setting of the info (crop, size, edge rounding,
		// pivot, up axis, Y offset) plus the color that Create copied from the facing.
		Transform transform = _assetManager.GetExtrudedImageModelProvider().CreateModel(texture, contour, variantInfo.CropData, variantInfo.Size, variantInfo.EdgeRoundingLevel, variantInfo.ModelPivot, variantInfo.ModelUp, variantInfo.YOffset, variantInfo.Color, variantInfo.Id).transform;
		// Size is the generated mesh's own bounds, so the model root must carry a MeshFilter; no
		// ScaleToSize call happens on this path.
		Vector3 size = transform.GetComponent<MeshFilter>().sharedMesh.bounds.size;
		SetRenderersVisibility(transform, visible: false);
		transform.name = PrefixByShapeType(transform.name, variantInfo.ShapeType);
		DisableShadows(transform);
		SetDefaultLayer(transform);
		// Laid clothes get a box collider built from the mesh bounds instead of the exact extruded
		// mesh.
		bool forceBoxCollider = itemType == _itemTypes.Cloth.Name && variantInfo.ShapeType == ShapeType.LAID;
		AddMissingComponents(transform, forceBoxCollider);
		bool isMannequin = false;
		return new Variant(variantInfo.Id, variantInfo.Name, transform, size, isMannequin, variantInfo.IsDefault);
	}

	/// <summary>
	/// Creates a new material for each variant and always forces a box collider, whatever the item
	/// type; the mannequin shape is rejected.
	/// </summary>
	private IVariant CreateVariantForVariantTypeTwoSided(IVariantInfo variantInfo, Texture2D texture)
	{
		if (variantInfo.ShapeType == ShapeType.MANNEQUIN)
		{
			throw new ArgumentException("Can't generate a variant from two sided model 3D for the mannequin shape", "variantInfo");
		}
		if (texture == null)
		{
			throw new ArgumentNullException("texture");
		}
		if (string.IsNullOrEmpty(variantInfo.Id))
		{
			throw new ArgumentException("Variant info id is null", "variantInfo");
		}
		// The material uses the transparent-cutout shader with the texture as main texture and the
		// environment cube map in _Cube.
		Material material = new Material(_graphicsManager.m_transparentCutoutShader);
		material.mainTexture = texture;
		material.SetTexture("_Cube", _graphicsManager.m_envDiffuseCubeMap);
		Transform transform = _assetManager.GenerateTwoSided(variantInfo, material);
		Vector3 size = transform.GetComponent<MeshFilter>().sharedMesh.bounds.size;
		SetRenderersVisibility(transform, visible: false);
		transform.name = PrefixByShapeType(transform.name, variantInfo.ShapeType);
		DisableShadows(transform);
		SetDefaultLayer(transform);
		AddMissingComponents(transform, forceBoxCollider: true);
		bool isMannequin = false;
		return new Variant(variantInfo.Id, variantInfo.Name, transform, size, isMannequin, variantInfo.IsDefault);
	}

	/// <summary>
	/// Accepts only the LAID shape. The model comes from the provider at its own size and is then
	/// scaled to the info's 2D size laid flat.
	/// </summary>
	private IVariant CreateVariantForVariantTypeVisual(IVariantInfo variantInfo, Texture2D texture, Color color)
	{
		if (variantInfo.ShapeType != ShapeType.LAID)
		{
			throw new ArgumentException("Can't generate a variant for visual item type that is not laid shape", "variantInfo");
		}
		if (texture == null)
		{
			throw new ArgumentNullException("texture");
		}
		if (string.IsNullOrEmpty(variantInfo.Id))
		{
			throw new ArgumentException("Variant info id is null", "variantInfo");
		}
		Transform transform = _assetManager.GetVisualModelProvider().CreateModel().transform;
		// Maps the 2D size onto the ground plane: x stays, y moves to z, and y becomes 0.001
		// thick. Example: Size (0.4, 0.3, 0) becomes target (0.4, 0.001, 0.3).
		Vector3 size = variantInfo.Size;
		size.z = size.y;
		size.y = 0.001f;
		Vector3 sizeToReach = ScaleToSize(transform, size);
		transform.name = PrefixByShapeType(transform.name, variantInfo.ShapeType);
		SetRenderersVisibility(transform, visible: false);
		// Must run before ReplaceFacingTexture and PlugColor so those edits land on per-renderer
		// material copies rather than the provider's shared materials.
		HackDuplicateMaterials(transform);
		ReplaceFacingTexture(transform, texture);
		PlugColor(transform, color, hasFacingTexture: true);
		DisableShadows(transform);
		SetDefaultLayer(transform);
		AddMissingComponents(transform, forceBoxCollider: false);
		// The returned size is what ScaleToSize reports, which is the measured size when the model
		// was already within 5% of the target.
		return new Variant(variantInfo.Id, variantInfo.Name, transform, sizeToReach, isMannequin: false, variantInfo.IsDefault);
	}

	private IVariant CreateVariantForGlorifier(IVariantInfo variantInfo, Texture2D texture, Color color)
	{
		if (variantInfo.ShapeType != ShapeType.LAID)
		{
			throw new ArgumentException("Can't generate a variant for visual item type that is not laid shape", "variantInfo");
		}
		if (texture == null)
		{
			throw new ArgumentNullException("texture");
		}
		if (string.IsNullOrEmpty(variantInfo.Id))
		{
			throw new ArgumentException("Variant info id is null", "variantInfo");
		}
		// The glorifier model is created directly at variantInfo.Size, so there is no ScaleToSize
		// call and the info size is returned unchanged.
		Transform transform = _assetManager.GetGlorifierModelProvider().Create(variantInfo.Size).transform;
		transform.name = PrefixByShapeType(transform.name, variantInfo.ShapeType);
		SetRenderersVisibility(transform, visible: false);
		HackDuplicateMaterials(transform);
		ReplaceFacingTexture(transform, texture);
		PlugColor(transform, color, hasFacingTexture: true);
		DisableShadows(transform);
		SetDefaultLayer(transform);
		AddMissingComponents(transform, forceBoxCollider: false);
		return new Variant(variantInfo.Id, variantInfo.Name, transform, variantInfo.Size, isMannequin: false, variantInfo.IsDefault);
	}

	private IVariant CreateVariantForVariantTypeFloorplan(IVariantInfo variantInfo, Texture2D texture)
	{
		if (variantInfo.ShapeType != ShapeType.LAID)
		{
			throw new ArgumentException("Can't generate a variant for floorplan item type that is not laid shape", "variantInfo");
		}
		if (texture == null)
		{
			throw new ArgumentNullException("texture");
		}
		if (string.IsNullOrEmpty(variantInfo.Id))
		{
			throw new ArgumentException("Variant info id is null", "variantInfo");
		}
		Transform transform = _assetManager.GetFloorplanModelProvider().CreateModel().transform;
		// Floorplans lie flat with target height 0. ScaleToSize keeps scale 1 on any axis whose
		// measured size is 0.0001 or less, so a flat plane keeps its y scale. Unlike the visual
		// variant, no color is applied.
		Vector3 size = variantInfo.Size;
		size.z = size.y;
		size.y = 0f;
		Vector3 sizeToReach = ScaleToSize(transform, size);
		transform.name = PrefixByShapeType(transform.name, variantInfo.ShapeType);
		SetRenderersVisibility(transform, visible: false);
		HackDuplicateMaterials(transform);
		ReplaceFacingTexture(transform, texture);
		DisableShadows(transform);
		SetDefaultLayer(transform);
		AddMissingComponents(transform, forceBoxCollider: false);
		return new Variant(variantInfo.Id, variantInfo.Name, transform, sizeToReach, isMannequin: false, variantInfo.IsDefault);
	}

	/// <summary>
	/// Interprets a whole bundle. All-in-one bundles split into one variant per shape part and
	/// animated bundles into one variant per clip; anything else becomes a single default LAID
	/// variant with Id "0". The all-in-one test runs first, so it wins when a bundle is both.
	/// </summary>
	private Dictionary<ShapeType, List<IVariant>> CreateVariantsForSpecific3DModel(string itemType, AssetBundle ab, Texture2D texture, Color color)
	{
		if (ab == null)
		{
			throw new ArgumentNullException("ab");
		}
		if (string.IsNullOrEmpty(itemType))
		{
			throw new ArgumentNullException("itemType");
		}
		Model3DAssetbundleContent model3DAssetbundleContent = new Model3DAssetbundleContent(ab);
		if (IsAllInOne3DModel(model3DAssetbundleContent))
		{
			return BreakAllInOne3DModel(model3DAssetbundleContent, itemType, texture, color);
		}
		if (model3DAssetbundleContent.AnimationClips?.Length > 0)
		{
			return BreakAnimated3DModel(model3DAssetbundleContent, itemType, texture, color);
		}
		string id = "0";
		string name = id;
		bool isDefault = true;
		ShapeType shapeType = ShapeType.LAID;
		// Works on a clone of the bundle root; the clone still references the bundle's meshes and
		// materials until HackDuplicateMaterials runs.
		IVariant variant = CreateVariantFromAssetBundle(id, name, itemType, shapeType, UnityEngine.Object.Instantiate(model3DAssetbundleContent.Root), model3DAssetbundleContent, texture, color, isDefault);
		Dictionary<ShapeType, List<IVariant>> variantsByShape = new Dictionary<ShapeType, List<IVariant>>();
		variantsByShape.Add(shapeType, new List<IVariant> { variant });
		return variantsByShape;
	}

	/// <summary>
	/// Per-info counterpart: one info maps to one variant, so bundles that would expand into
	/// several variants or clips are rejected. A bundle with a single shape part passes this check
	/// and is built from its root.
	/// </summary>
	private IVariant CreateVariantForVariantTypeSpecific3DModel(IVariantInfo variantInfo, string itemType, AssetBundle assetBundle, Texture2D texture)
	{
		if (assetBundle == null)
		{
			throw new ArgumentNullException("assetBundle");
		}
		if (string.IsNullOrEmpty(itemType))
		{
			throw new ArgumentNullException("itemType");
		}
		Model3DAssetbundleContent assetbundleContent = new Model3DAssetbundleContent(assetBundle);
		if (IsAllInOne3DModelWithSeveralVariants(assetbundleContent))
		{
			throw new ArgumentException("Cannot make one variant with an all-in-one model 3D with several variants.", "assetBundle");
		}
		if (assetbundleContent.AnimationClips?.Length > 0)
		{
			throw new ArgumentException("Cannot make one variant with animated 3D model.", "assetBundle");
		}
		return CreateVariantFromAssetBundle(variantInfo.Id, variantInfo.Name, itemType, variantInfo.ShapeType, UnityEngine.Object.Instantiate(assetbundleContent.Root), assetbundleContent, texture, variantInfo.Color, variantInfo.IsDefault);
	}

	/// <summary>
	/// Makes one variant for each mesh named shape_f (laid), shape_h (hanging) or shape_m
	/// (mannequin), in any case. Ids restart at "0" for each shape and the first part of each shape
	/// is the default. Example: parts f, h, f give LAID "0" (default) and "1", and HANGING "0"
	/// (default). Other meshes are ignored, and null is returned when nothing matched.
	/// </summary>
	private Dictionary<ShapeType, List<IVariant>> BreakAllInOne3DModel(Model3DAssetbundleContent assetbundleContent, string itemType, Texture2D texture, Color color)
	{
		Dictionary<ShapeType, List<IVariant>> variantsByShape = new Dictionary<ShapeType, List<IVariant>>();
		MeshFilter[] meshFilters = assetbundleContent.Root.GetComponentsInChildren<MeshFilter>();
		int laidCount = 0;
		int hangingCount = 0;
		int mannequinCount = 0;
		foreach (MeshFilter meshFilter in meshFilters)
		{
			if (!(meshFilter.sharedMesh == null))
			{
				string meshName = meshFilter.sharedMesh.name.ToLower();
				if (meshName.Equals("shape_f"))
				{
					string id = laidCount.ToString();
					string name = id;
					bool isDefault = laidCount == 0;
					// Instantiating the part's transform clones only that subtree, so each variant
					// is an independent object outside the bundle root's hierarchy.
					IVariant variant = CreateVariantFromAssetBundle(id, name, itemType, ShapeType.LAID, UnityEngine.Object.Instantiate(meshFilter.transform), assetbundleContent, texture, color, isDefault);
					if (variantsByShape.TryGetValue(ShapeType.LAID, out var variants))
					{
						variants.Add(variant);
					}
					else
					{
						variantsByShape.Add(ShapeType.LAID, new List<IVariant> { variant });
					}
					laidCount++;
				}
				else if (meshName.Equals("shape_h"))
				{
					string id = hangingCount.ToString();
					string name = id;
					bool isDefault = hangingCount == 0;
					IVariant variant = CreateVariantFromAssetBundle(id, name, itemType, ShapeType.HANGING, UnityEngine.Object.Instantiate(meshFilter.transform), assetbundleContent, texture, color, isDefault);
					if (variantsByShape.TryGetValue(ShapeType.HANGING, out var variants))
					{
						variants.Add(variant);
					}
					else
					{
						variantsByShape.Add(ShapeType.HANGING, new List<IVariant> { variant });
					}
					hangingCount++;
				}
				else if (meshName.Equals("shape_m"))
				{
					string id = mannequinCount.ToString();
					string name = id;
					bool isDefault = mannequinCount == 0;
					IVariant variant = CreateVariantFromAssetBundle(id, name, itemType, ShapeType.MANNEQUIN, UnityEngine.Object.Instantiate(meshFilter.transform), assetbundleContent, texture, color, isDefault);
					if (variantsByShape.TryGetValue(ShapeType.MANNEQUIN, out var variants))
					{
						variants.Add(variant);
					}
					else
					{
						variantsByShape.Add(ShapeType.MANNEQUIN, new List<IVariant> { variant });
					}
					mannequinCount++;
				}
			}
		}
		if (variantsByShape.Count != 0)
		{
			return variantsByShape;
		}
		return null;
	}

	/// <summary>
	/// Builds one base variant from a single instance and wraps it in an AnimatedVariant for each
	/// clip, so every wrapper shares that instance. The base is not the default; the first clip is.
	/// Ids are clip indices "0", "1", ..., and everything goes under LAID.
	/// </summary>
	private Dictionary<ShapeType, List<IVariant>> BreakAnimated3DModel(Model3DAssetbundleContent assetbundleContent, string itemType, Texture2D texture, Color color)
	{
		Dictionary<ShapeType, List<IVariant>> variantsByShape = new Dictionary<ShapeType, List<IVariant>>();
		Transform instance = UnityEngine.Object.Instantiate(assetbundleContent.Root);
		string id = "0";
		string name = id;
		IVariant nonAnimated3DModelVariant = CreateVariantFromAssetBundle(id, name, itemType, ShapeType.LAID, instance, assetbundleContent, texture, color, isDefault: false);
		int animationIndex = 0;
		AnimationClip[] animationClips = assetbundleContent.AnimationClips;
		foreach (AnimationClip clip in animationClips)
		{
			bool isDefaultAnimation = animationIndex == 0;
			IAnimatedVariant animatedVariant = new AnimatedVariant(animationIndex.ToString(), nonAnimated3DModelVariant, clip, isDefaultAnimation);
			if (variantsByShape.TryGetValue(ShapeType.LAID, out var variants))
			{
				variants.Add(animatedVariant);
			}
			else
			{
				variantsByShape.Add(ShapeType.LAID, new List<IVariant> { animatedVariant });
			}
			animationIndex++;
		}
		return variantsByShape;
	}

	/// <summary>
	/// Shared pipeline for bundle content. ScaleToSize with a zero target only measures, returning
	/// the hierarchy's bounds size without scaling. Shaders are swapped and normal and uniform
	/// textures fixed on the bundle's shared materials. Only then are materials duplicated, so the
	/// facing texture and color apply to this instance alone.
	/// </summary>
	private IVariant CreateVariantFromAssetBundle(string id, string name, string itemType, ShapeType shape, Transform transform, Model3DAssetbundleContent assetbundleContent, Texture2D texture, Color color, bool isDefault)
	{
		if (string.IsNullOrEmpty(id))
		{
			throw new ArgumentNullException("id");
		}
		ShaderDictionary shaderDictionary = null;
		if (assetbundleContent.ShaderDictionaryJson != null)
		{
			// The shader dictionary is optional; without it ReplaceLDShaders logs each material
			// and passes a null shader name.
			shaderDictionary = JsonUtility.FromJson<ShaderDictionary>(assetbundleContent.ShaderDictionaryJson.text);
		}
		// Bundles without a version asset count as made with 5.4.3, which sorts below 2017.2.0, so
		// their normal maps are reswizzled.
		Version version = Version.Parse("5.4.3");
		if (assetbundleContent.AssetVersion != null)
		{
			version = ParseUnityVersion(assetbundleContent.AssetVersion.text, version);
		}
		Vector3 sizeToReach = ScaleToSize(transform, Vector3.zero);
		SetRenderersVisibility(transform, visible: false);
		ReplaceShaders(transform, shaderDictionary);
		// Example: "2017.1.0f3" parses to 2017.1.0, below 2017.2.0, so normals are converted;
		// "2018.4.2f1" is left alone.
		if (version.CompareTo(Version.Parse("2017.2.0")) < 0)
		{
			ReswizzleAllNormals(transform);
		}
		FixMeshTangents(transform);
		DownsizeUniformTextures(transform);
		HackDuplicateMaterials(transform);
		ReplaceFacingTexture(transform, texture);
		// _DecalMask is switched on only when a facing texture was supplied.
		PlugColor(transform, color, texture != null);
		transform.name = PrefixByShapeType(transform.name, shape);
		DisableShadows(transform);
		SetDefaultLayer(transform);
		bool forceBoxCollider = itemType == _itemTypes.Cloth.Name && shape == ShapeType.LAID;
		AddMissingComponents(transform, forceBoxCollider);
		// Mannequin status comes from the mesh name, independent of the shape list the variant is
		// filed under.
		bool isMannequin = CheckIsMannequin(transform);
		return new Variant(id, name, transform, sizeToReach, isMannequin, isDefault);
	}

	/// <summary>
	/// Sends one request per bundle and per texture and gathers the results into two dictionaries;
	/// verifyDone calls onReceived when both counts equal the request counts. Results are stored
	/// even when null, so failed downloads still count toward completion and show up later as
	/// missing resources. The first verifyDone call covers empty input: with zero bundles and zero
	/// textures the callback runs at once.
	/// </summary>
	private void RequestAssetBundlesAndTextures(Dictionary<string, IModel3D> assetBundleRequests, Dictionary<string, TextureRequest> textureRequests, Action<Dictionary<string, AssetBundle>, Dictionary<string, Texture2DResource>> onReceived)
	{
		Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();
		Dictionary<string, Texture2DResource> textures = new Dictionary<string, Texture2DResource>();
		void verifyDone()
		{
			if (assetBundles.Count == assetBundleRequests.Count && textures.Count == textureRequests.Count)
			{
				onReceived(assetBundles, textures);
			}
		}
		verifyDone();
		foreach (KeyValuePair<string, IModel3D> assetBundleRequest in assetBundleRequests)
		{
			// Copied into locals so each closure captures the Id it was created for.
			string assetBundleId = assetBundleRequest.Key;
			IModel3D model3D = assetBundleRequest.Value;
			RequestAssetBundle(model3D, delegate(AssetBundle assetBundle, string url)
			{
				// Dictionary.Add throws if the same Id were reported twice; the keys come from the
				// already unique request dictionaries.
				assetBundles.Add(assetBundleId, assetBundle);
				verifyDone();
			});
		}
		foreach (KeyValuePair<string, TextureRequest> textureRequest in textureRequests)
		{
			string textureId = textureRequest.Key;
			TextureRequest request = textureRequest.Value;
			// Textures are always requested compressed; contour extraction follows the request's
			// flag.
			bool compress = true;
			bool contour = request.Contour;
			RequestTexture(request.TextureLocation, delegate(Texture2DResource textureResource, string url)
			{
				textures.Add(textureId, textureResource);
				verifyDone();
			}, compress, contour);
		}
	}

	/// <summary>
	/// Each failed precondition calls back at once with a null bundle, so the counter in
	/// RequestAssetBundlesAndTextures still advances. Only a model with a resource location, a UUID
	/// and a checksum reaches DataLoadingManager.
	/// </summary>
	private void RequestAssetBundle(IModel3D model3D, Action<AssetBundle, string> onAssetBundleReceived)
	{
		if (model3D.AssetBundleResourceLocation == null)
		{
			onAssetBundleReceived(null, null);
		}
		else if (string.IsNullOrEmpty(model3D.UUID))
		{
			Logger.LogError("Model3D Id is null or empty and assetbundle can't be requested from " + model3D.AssetBundleResourceLocation.Url);
			onAssetBundleReceived(null, model3D.AssetBundleResourceLocation.Url);
		}
		else if (string.IsNullOrEmpty(model3D.AssetBundleResourceLocation.Checksum))
		{
			Logger.LogError("Assetbundle checksum is null or empty and assetbundle can't be requested from " + model3D.AssetBundleResourceLocation.Url);
			onAssetBundleReceived(null, model3D.AssetBundleResourceLocation.Url);
		}
		else
		{
			_dataLoadingManager.GetAssetBundle(model3D.UUID, model3D.AssetBundleResourceLocation.Url, model3D.AssetBundleResourceLocation.Checksum, onAssetBundleReceived);
		}
	}

	/// <summary>
	/// Checks the asset manager's cache first. A cached texture is returned synchronously, its
	/// contour computed when needed and stored on the cached resource for later calls. A failed
	/// contour is logged but the texture is still delivered with a null contour, which makes
	/// CreateVariantForVariantTypeImage throw for that variant. Uncached textures go through the
	/// asset manager's own request.
	/// </summary>
	private void RequestTexture(IImageLocation textureLocation, Action<Texture2DResource, string> onTexture2DReceived, bool compress, bool extractContour)
	{
		if (textureLocation == null)
		{
			onTexture2DReceived(null, null);
			return;
		}
		if (string.IsNullOrEmpty(textureLocation.Id))
		{
			Logger.LogError("Texture id is null or empty and texture can't be requested");
			onTexture2DReceived(null, null);
			return;
		}
		Texture2DResource texture = _assetManager.GetTexture(textureLocation.Id);
		if (texture != null)
		{
			if (extractContour && texture.contour == null)
			{
				try
				{
					List<Vector2> contour = _assetManager.GetContour(texture.texture);
					texture.contour = contour;
				}
				catch (Exception ex)
				{
					Logger.LogError("Couldn't get contour from texture " + textureLocation.Id + "\n" + ex);
				}
			}
			onTexture2DReceived(texture, null);
		}
		else
		{
			_assetManager.RequestTexture(textureLocation, onTexture2DReceived, compress, extractContour);
		}
	}

	/// <summary>
	/// Replaces the main texture of each material whose current main texture name starts with
	/// "facing" in any case; a null facing leaves the model unchanged.
	/// </summary>
	private void ReplaceFacingTexture(Transform transform, Texture2D facing)
	{
		if (!(facing == null))
		{
			List<Material> facingMaterials = GetMaterialsByMainTextureNamePrefix(transform, "Facing");
			if (facingMaterials.Count <= 0)
			{
				return;
			}
			foreach (Material material in facingMaterials)
			{
				if (material != null)
				{
					material.mainTexture = facing;
				}
			}
		}
	}

	/// <summary>
	/// Case-insensitive prefix match on the main texture name across every renderer in the
	/// hierarchy; a material shared by several renderers is added once per renderer.
	/// </summary>
	private List<Material> GetMaterialsByMainTextureNamePrefix(Transform transform, string textureNamePrefix)
	{
		textureNamePrefix = textureNamePrefix.ToLower();
		Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
		List<Material> materials = new List<Material>();
		if (renderers != null && renderers.Length != 0)
		{
			for (int i = 0; i < renderers.Length; i++)
			{
				Material[] sharedMaterials = renderers[i].sharedMaterials;
				if (sharedMaterials == null || sharedMaterials.Length == 0)
				{
					continue;
				}
				for (int j = 0; j < sharedMaterials.Length; j++)
				{
					Material material = sharedMaterials[j];
					if (!(material == null) && material.HasProperty("_MainTex") && !(material.mainTexture == null) && material.mainTexture.name.ToLower().StartsWith(textureNamePrefix))
					{
						materials.Add(material);
					}
				}
			}
		}
		return materials;
	}

	/// <summary>
	/// Matches by material name prefix. Front materials take the whole color, alpha included, and
	/// get _DecalMask 1 with a facing texture, 0 without. Side materials take only RGB and keep
	/// their own alpha: color (1, 0, 0, 1) on a Side material with alpha 0.5 gives (1, 0, 0, 0.5).
	/// </summary>
	private void PlugColor(Transform transform, Color color, bool hasFacingTexture)
	{
		List<Material> materials = FindMaterialsByNamePrefix(transform, "Front");
		for (int i = 0; i < materials.Count; i++)
		{
			Material material = materials[i];
			material.color = color;
			material.SetFloat("_DecalMask", hasFacingTexture ? 1 : 0);
		}
		materials = FindMaterialsByNamePrefix(transform, "Side");
		for (int j = 0; j < materials.Count; j++)
		{
			Material material = materials[j];
			float alpha = material.color.a;
			material.color = new Color(color.r, color.g, color.b, alpha);
		}
	}

	private List<Material> FindMaterialsByNamePrefix(Transform root, string prefix)
	{
		List<Material> materials = new List<Material>();
		AppendMaterialsWithNameStartingByPrefix(materials, root, prefix);
		return materials;
	}

	/// <summary>
	/// Depth-first walk over the root and every descendant, testing each renderer's shared
	/// materials by lowercase name prefix.
	/// </summary>
	private void AppendMaterialsWithNameStartingByPrefix(List<Material> materials, Transform root, string prefix)
	{
		prefix = prefix.ToLower();
		Renderer renderer = root.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material[] sharedMaterials = renderer.sharedMaterials;
			foreach (Material material in sharedMaterials)
			{
				if (!(material == null) && material.name.ToLower().StartsWith(prefix))
				{
					materials.Add(material);
				}
			}
		}
		foreach (Transform child in root)
		{
			AppendMaterialsWithNameStartingByPrefix(materials, child, prefix);
		}
	}

	private void ReplaceShaders(Transform transform, ShaderDictionary shaderDictionary)
	{
		bool isInHDMode = ScreenshoterManager.GetInstance() != null;
		if (!isInHDMode)
		{
			try
			{
				_userSettings.GetSetting(Setting.ModelHDMode, ref isInHDMode);
			}
			catch (Exception ex)
			{
				Logger.LogError("Could not get HD setting: " + ex.Message);
			}
		}
		ReplaceLDShaders(transform, shaderDictionary);
	}

	/// <summary>
	/// Each distinct material is handled once even when several renderers share it. The shader name
	/// comes from the bundle's dictionary, keyed by material name; a missing dictionary or entry is
	/// logged, and null is still passed to GraphicsManager.
	/// </summary>
	private void ReplaceLDShaders(Transform transform, ShaderDictionary shaderDictionary)
	{
		Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
		List<Material> processedMaterials = new List<Material>();
		if (renderers == null || renderers.Length == 0)
		{
			return;
		}
		for (int i = 0; i < renderers.Length; i++)
		{
			Renderer renderer = renderers[i];
			Material[] sharedMaterials = renderer.sharedMaterials;
			if (sharedMaterials == null || sharedMaterials.Length == 0)
			{
				continue;
			}
			for (int j = 0; j < sharedMaterials.Length; j++)
			{
				Material material = sharedMaterials[j];
				if (material == null)
				{
					Logger.LogWarning(j + "th material is null in  item " + renderer.name);
				}
				else if (!processedMaterials.Contains(material))
				{
					string shader = shaderDictionary?.GetShader(material.name);
					if (shader == null)
					{
						Debug.LogError("Empty or null shader dictionary for material " + material.name + " on object " + transform.name, transform);
					}
					processedMaterials.Add(material);
					_graphicsManager.SetLegacyLDShader(material, shader, false);
				}
			}
		}
	}

	/// <summary>
	/// Groups materials by normal map first so each texture is converted once and all its materials
	/// get the same replacement. Textures whose name already ends in "Reswizzled" are skipped, so a
	/// second pass does not convert them again. The original is destroyed, assets included, before
	/// the materials are repointed, and only when conversion produced a texture.
	/// </summary>
	private void ReswizzleAllNormals(Transform transform)
	{
		Renderer[] renderers = transform.GetComponentsInChildren<Renderer>(includeInactive: true);
		List<Material> processedMaterials = new List<Material>();
		Dictionary<Texture2D, List<Material>> materialsByNormal = new Dictionary<Texture2D, List<Material>>();
		foreach (Renderer renderer in renderers)
		{
			Material[] sharedMaterials = renderer.sharedMaterials;
			foreach (Material material in sharedMaterials)
			{
				if (!(material == null) && !processedMaterials.Contains(material) && material.HasProperty("_BumpMap"))
				{
					processedMaterials.Add(material);
					if (material.GetTexture("_BumpMap") is Texture2D normalMap && !(normalMap == null) && !normalMap.name.EndsWith("Reswizzled"))
					{
						if (!materialsByNormal.TryGetValue(normalMap, out var materials))
						{
							materialsByNormal.Add(normalMap, new List<Material> { material });
						}
						else if (!materials.Contains(material))
						{
							materials.Add(material);
						}
					}
				}
			}
		}
		foreach (Texture2D originalNormal in materialsByNormal.Keys)
		{
			Texture2D reswizzled = ReswizzleNormal(originalNormal);
			if (!(reswizzled == null))
			{
				List<Material> normalMaterials = materialsByNormal[originalNormal];
				UnityEngine.Object.DestroyImmediate(originalNormal, allowDestroyingAssets: true);
				foreach (Material normalMaterial in normalMaterials)
				{
					normalMaterial.SetTexture("_BumpMap", reswizzled);
				}
			}
		}
	}

	/// <summary>
	/// Renders the normal map through the reswizzle material into a temporary linear ARGB32 render
	/// texture and reads it back into a new texture with the original's size, mipmap presence,
	/// filter, wrap and anisotropy settings. Graphics.Blit leaves its destination as the active
	/// render target, which is what ReadPixels reads from. Exceptions are logged, not rethrown.
	/// </summary>
	private Texture2D ReswizzleNormal(Texture2D normal)
	{
		if (normal == null)
		{
			Debug.LogWarning("Normal is null and can't be reswizzled");
			return null;
		}
		Texture2D reswizzled = null;
		try
		{
			RenderTexture renderTexture = RenderTexture.GetTemporary(normal.width, normal.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
			Graphics.Blit(normal, renderTexture, _graphicsManager._reswizzleNormalsMaterial);
			reswizzled = new Texture2D(normal.width, normal.height, TextureFormat.ARGB32, normal.mipmapCount > 1, linear: true);
			reswizzled.name = normal.name + "Reswizzled";
			reswizzled.filterMode = normal.filterMode;
			reswizzled.wrapMode = normal.wrapMode;
			reswizzled.anisoLevel = normal.anisoLevel;
			reswizzled.ReadPixels(new Rect(0f, 0f, normal.width, normal.height), 0, 0, recalculateMipMaps: false);
			reswizzled.Apply();
			// Block compression works on 4×4 blocks, so only sizes that are multiples of 4 in both
			// directions are compressed. Example: 512×256 is compressed, 500×256 stays ARGB32.
			if (reswizzled.width % 4 == 0 && reswizzled.height % 4 == 0)
			{
				reswizzled.Compress(highQuality: false);
			}
			RenderTexture.ReleaseTemporary(renderTexture);
		}
		catch (Exception ex)
		{
			Debug.LogError("Could not reswizzle normal: " + ex.Message);
		}
		return reswizzled;
	}

	/// <summary>
	/// The presence of a ScreenshoterManager selects the screenshot pass, which only strips helper
	/// renderers and colliders instead of adding snapping and picking behaviour.
	/// </summary>
	private void AddMissingComponents(Transform transform, bool forceBoxCollider)
	{
		if (ScreenshoterManager.GetInstance() == null)
		{
			AddMissingComponentsDisplayContext(transform, forceBoxCollider);
		}
		else
		{
			AddMissingComponentsScreenshoterContext(transform);
		}
	}

	/// <summary>
	/// Recursive pass keyed on the lowercase object name up to its first space, so "PivotSnap (2)"
	/// is handled as "pivotsnap". Every builder renames the root with a "[SHAPE]" prefix first, so
	/// in practice the special names match on descendants. A tag object ends the recursion for its
	/// whole subtree, and a contour object is destroyed and its children skipped.
	/// </summary>
	private void AddMissingComponentsDisplayContext(Transform transform, bool forceBoxCollider)
	{
		GameObject gameObject = transform.gameObject;
		MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
		SkinnedMeshRenderer skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
		string objectName = transform.name.ToLower();
		string[] nameParts = objectName.Split(' ');
		if (nameParts != null && nameParts.Length > 1)
		{
			objectName = nameParts[0];
		}
		if (objectName.StartsWith("tag_g2dmapping") || objectName.StartsWith("tag_modularpointofsale") || objectName.StartsWith("tag_modularobject"))
		{
			return;
		}
		if (objectName.StartsWith("pivotsnap") || objectName.StartsWith("hangerpivotsnap"))
		{
			// A pivot snap with no mesh of its own becomes a snap point on a PivotSnapCollider on
			// the parent, or a HangerPivotSnapCollider for hanger names. That collider is created
			// once and reused for later snap points under the same parent. The parent's layer is
			// saved before AddComponent and written back after it, and a newly created collider is
			// shared with the parent's pickable.
			if (meshFilter == null)
			{
				Transform parent = transform.parent;
				if (parent != null)
				{
					PivotSnapCollider pivotSnapCollider = parent.GetComponent<PivotSnapCollider>();
					if (pivotSnapCollider == null)
					{
						int layer = parent.gameObject.layer;
						pivotSnapCollider = ((!objectName.StartsWith("hangerpivotsnap")) ? parent.gameObject.AddComponent<PivotSnapCollider>() : parent.gameObject.AddComponent<HangerPivotSnapCollider>());
						pivotSnapCollider.AddSnapTransform(transform);
						parent.gameObject.layer = layer;
						PickableBase pickable = parent.GetComponent<PickableBase>();
						if (pickable != null)
						{
							pickable.ShareColliderWithSnapCollider(pivotSnapCollider);
						}
						else
						{
							Logger.LogError("Unable to find any parent Pickable or PickableCollider for this pivot snap!\n");
						}
					}
					else
					{
						pivotSnapCollider.AddSnapTransform(transform);
					}
				}
				else
				{
					Logger.LogError("Unable to find pivot snap parent!\n");
				}
			}
			else
			{
				// A pivot snap with its own mesh becomes collision only: the mesh goes to a
				// CustomMeshCollider before the MeshFilter is destroyed, the renderer is removed,
				// and the new snap collider is registered with the parent's pickable.
				Renderer renderer = gameObject.GetComponent<Renderer>();
				if (renderer != null)
				{
					UnityEngine.Object.DestroyImmediate(renderer);
				}
				gameObject.AddComponent<CustomMeshCollider>().SetMesh(meshFilter.sharedMesh, true);
				UnityEngine.Object.DestroyImmediate(meshFilter);
				if (objectName.StartsWith("hangerpivotsnap"))
				{
					RegisterSnapColliderWithCollider(gameObject.AddComponent<HangerPivotSnapCollider>());
				}
				else
				{
					RegisterSnapColliderWithCollider(gameObject.AddComponent<PivotSnapCollider>());
				}
			}
		}
		else if (objectName.Equals("axissnap"))
		{
			// Axis snaps keep their MeshFilter and renderer and only gain a mesh collider plus a
			// registered snap collider. These three names must match exactly, while pivot,
			// top-edge and vertex snaps match by prefix.
			if (meshFilter != null)
			{
				gameObject.AddComponent<CustomMeshCollider>().SetMesh(meshFilter.sharedMesh, true);
				RegisterSnapColliderWithCollider(gameObject.AddComponent<AxisSnapCollider>());
			}
			else
			{
				Logger.LogError("Unable to find axis snap mesh!\n");
			}
		}
		else if (objectName.Equals("baseaxissnap"))
		{
			if (meshFilter != null)
			{
				gameObject.AddComponent<CustomMeshCollider>().SetMesh(meshFilter.sharedMesh, true);
				RegisterSnapColliderWithCollider(gameObject.AddComponent<BaseAxisSnapCollider>());
			}
			else
			{
				Logger.LogError("Unable to find Base axis snap mesh!\n");
			}
		}
		else if (objectName.Equals("sideaxissnap"))
		{
			if (meshFilter != null)
			{
				gameObject.AddComponent<CustomMeshCollider>().SetMesh(meshFilter.sharedMesh, true);
				RegisterSnapColliderWithCollider(gameObject.AddComponent<SideAxisSnapCollider>());
			}
			else
			{
				Logger.LogError("Unable to find Base axis snap mesh!\n");
			}
		}
		else if (objectName.StartsWith("topedgesnap"))
		{
			// Edge and vertex snaps lose their renderer even when no mesh is found, and their
			// MeshFilter is destroyed only after SetMesh has taken the mesh.
			Renderer renderer = gameObject.GetComponent<Renderer>();
			if (renderer != null)
			{
				UnityEngine.Object.DestroyImmediate(renderer);
			}
			if (meshFilter != null)
			{
				gameObject.AddComponent<CustomMeshCollider>().SetMesh(meshFilter.sharedMesh, true);
				RegisterSnapColliderWithCollider(gameObject.AddComponent<TopEdgeSnapCollider>());
				UnityEngine.Object.DestroyImmediate(meshFilter);
			}
			else
			{
				Logger.LogError("Unable to top edge snap mesh!\n");
			}
		}
		else if (objectName.StartsWith("vertexsnap"))
		{
			Renderer renderer = gameObject.GetComponent<Renderer>();
			if (renderer != null)
			{
				UnityEngine.Object.DestroyImmediate(renderer);
			}
			if (meshFilter != null)
			{
				gameObject.AddComponent<CustomMeshCollider>().SetMesh(meshFilter.sharedMesh, true);
				RegisterSnapColliderWithCollider(gameObject.AddComponent<VertexSnapCollider>());
				UnityEngine.Object.DestroyImmediate(meshFilter);
			}
			else
			{
				Logger.LogError("Unable to find vertex snap mesh filter on vertex snap\n", transform);
			}
		}
		else if (objectName.StartsWith("contour_nc") || objectName.StartsWith("contours_nc"))
		{
			// Object.Destroy is deferred to the end of the frame, so the object still exists now;
			// clearing the local stops the recursion into its children below.
			UnityEngine.Object.Destroy(gameObject);
			gameObject = null;
		}
		else if (objectName.EndsWith("_mc"))
		{
			// A name ending in "_mc" marks a pure collision object: the MeshFilter's mesh, or else
			// an existing MeshCollider's mesh, moves into a CustomMeshCollider, the renderer is
			// removed, and the object becomes pickable and snapable. The suffix test sees the
			// whole name, so "body_mc" matches and "body_mc_2" does not.
			CustomMeshCollider customMeshCollider = gameObject.AddComponent<CustomMeshCollider>();
			if (meshFilter != null)
			{
				customMeshCollider.SetMesh(meshFilter.sharedMesh, true);
				UnityEngine.Object.DestroyImmediate(meshFilter);
			}
			else
			{
				MeshCollider meshCollider = gameObject.GetComponent<MeshCollider>();
				if (meshCollider != null)
				{
					customMeshCollider.SetMesh(meshCollider.sharedMesh, true);
					UnityEngine.Object.DestroyImmediate(meshCollider);
				}
				else
				{
					Logger.LogError("Unable to add MeshCollider to object : " + gameObject.name + "\n", gameObject);
				}
			}
			MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
			if (meshRenderer != null)
			{
				UnityEngine.Object.DestroyImmediate(meshRenderer);
			}
			gameObject.AddComponent<PickableCollider>();
			gameObject.AddComponent<Snapable>();
		}
		else
		{
			// Example: "glass_rp12_a" gives the text after the last "_rp" ("12_a"), cut at the
			// next underscore ("12"), then its first run of digits ("12"). Each transparent
			// material (render queue 3000 or above) on this object gets queue 4000 - 12 = 3988, so
			// a larger number means an earlier place in the draw order. The change applies to the
			// material itself, so other renderers using it are affected too.
			if (objectName.Contains("_rp"))
			{
				int index = objectName.LastIndexOf("_rp");
				if (index >= 0)
				{
					string renderQueueText = objectName.Substring(index + 3);
					index = renderQueueText.IndexOf('_');
					if (index >= 0)
					{
						renderQueueText = renderQueueText.Substring(0, index);
					}
					renderQueueText = new Regex("\\d+").Match(renderQueueText).Value;
					if (!string.IsNullOrEmpty(renderQueueText))
					{
						int renderQueueOffset = 0;
						if (int.TryParse(renderQueueText, out renderQueueOffset))
						{
							Renderer renderer = gameObject.GetComponent<Renderer>();
							if (renderer != null)
							{
								Material[] sharedMaterials = renderer.sharedMaterials;
								if (sharedMaterials != null && sharedMaterials.Length != 0)
								{
									for (int i = 0; i < sharedMaterials.Length; i++)
									{
										Material material = sharedMaterials[i];
										if (!(material == null) && material.renderQueue >= 3000)
										{
											material.renderQueue = 4000 - renderQueueOffset;
										}
									}
								}
							}
						}
					}
				}
			}
			// Each object with a mesh or skinned mesh becomes pickable; it also gets a collider
			// and Snapable unless its name contains "_nc" or ends with "shadow". With a forced box
			// collider the collider receives a box built from the mesh bounds; otherwise SetMesh
			// is not called here.
			if (meshFilter != null || skinnedMeshRenderer != null)
			{
				if (objectName.IndexOf("_nc") == -1 && !objectName.EndsWith("shadow"))
				{
					CustomMeshCollider customMeshCollider = gameObject.AddComponent<CustomMeshCollider>();
					if (forceBoxCollider && meshFilter != null)
					{
						Bounds bounds = meshFilter.sharedMesh.bounds;
						customMeshCollider.SetMesh(CreateBoxMesh(bounds.size, bounds.center), false);
					}
					gameObject.AddComponent<Snapable>();
				}
				gameObject.AddComponent<Pickable>();
			}
		}
		// childCount is read once; children removed with Destroy stay in place until the frame
		// ends, so the indices stay valid during the loop.
		if (gameObject != null)
		{
			int childCount = transform.childCount;
			if (childCount > 0)
			{
				for (int k = 0; k < childCount; k++)
				{
					AddMissingComponentsDisplayContext(transform.GetChild(k), forceBoxCollider);
				}
			}
		}
	}

	/// <summary>
	/// Mirrors the display pass's naming rules, but only removes helper renderers, collision meshes
	/// and contour objects, and makes mesh objects pickable without colliders or snapping.
	/// </summary>
	private void AddMissingComponentsScreenshoterContext(Transform transform)
	{
		GameObject gameObject = transform.gameObject;
		MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
		SkinnedMeshRenderer skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
		string objectName = transform.name.ToLower();
		string[] nameParts = objectName.Split(' ');
		if (nameParts != null && nameParts.Length > 1)
		{
			objectName = nameParts[0];
		}
		if (objectName.StartsWith("tag_g2dmapping") || objectName.StartsWith("tag_modularpointofsale") || objectName.StartsWith("tag_modularobject"))
		{
			return;
		}

		// Here every snap name, axis snaps included, is matched by prefix, and only the
		// MeshRenderer is removed.
		if (objectName.StartsWith("pivotsnap") || objectName.StartsWith("hangerpivotsnap") || objectName.StartsWith("axissnap") || objectName.StartsWith("baseaxissnap") || objectName.StartsWith("sideaxissnap") || objectName.StartsWith("topedgesnap") || objectName.StartsWith("vertexsnap"))
		{
			MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
			if (meshRenderer != null)
			{
				UnityEngine.Object.DestroyImmediate(meshRenderer);
			}
		}
		else if (objectName.StartsWith("contour_nc") || objectName.StartsWith("contours_nc"))
		{
			UnityEngine.Object.Destroy(gameObject);
			gameObject = null;
		}
		else if (objectName.EndsWith("_mc"))
		{
			// The MeshFilter (or else a MeshCollider) is removed here and the MeshRenderer
			// separately below, leaving an "_mc" object with neither.
			if (meshFilter != null)
			{
				UnityEngine.Object.DestroyImmediate(meshFilter);
			}
			else
			{
				MeshCollider meshCollider = gameObject.GetComponent<MeshCollider>();
				if (meshCollider != null)
				{
					UnityEngine.Object.DestroyImmediate(meshCollider);
				}
			}
			MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
			if (meshRenderer != null)
			{
				UnityEngine.Object.DestroyImmediate(meshRenderer);
			}
		}
		else
		{
			if (objectName.Contains("_rp"))
			{
				int index = objectName.LastIndexOf("_rp");
				if (index >= 0)
				{
					string renderQueueText = objectName.Substring(index + 3);
					index = renderQueueText.IndexOf('_');
					if (index >= 0)
					{
						renderQueueText = renderQueueText.Substring(0, index);
					}
					renderQueueText = new Regex("\\d+").Match(renderQueueText).Value;
					if (!string.IsNullOrEmpty(renderQueueText))
					{
						int renderQueueOffset = 0;
						if (int.TryParse(renderQueueText, out renderQueueOffset))
						{
							Renderer renderer = gameObject.GetComponent<Renderer>();
							if (renderer != null)
							{
								Material[] sharedMaterials = renderer.sharedMaterials;
								if (sharedMaterials != null && sharedMaterials.Length != 0)
								{
									for (int i = 0; i < sharedMaterials.Length; i++)
									{
										Material material = sharedMaterials[i];
										if (!(material == null) && material.renderQueue >= 3000)
										{
											material.renderQueue = 4000 - renderQueueOffset;
										}
									}
								}
							}
						}
					}
				}
			}
			if (meshFilter != null || skinnedMeshRenderer != null)
			{
				gameObject.AddComponent<Pickable>();
			}
		}
		if (gameObject != null)
		{
			int childCount = transform.childCount;
			if (childCount > 0)
			{
				for (int j = 0; j < childCount; j++)
				{
					AddMissingComponentsScreenshoterContext(transform.GetChild(j));
				}
			}
		}
	}

	/// <summary>
	/// Links a snap collider to the PickableBase on its direct parent; a snap at the hierarchy root
	/// or under a parent without one is only logged.
	/// </summary>
	private void RegisterSnapColliderWithCollider(SnapCollider snapCollider)
	{
		Transform parent = snapCollider.transform.parent;
		if (parent != null)
		{
			PickableBase pickable = parent.GetComponent<PickableBase>();
			if (pickable != null)
			{
				pickable.RegisterSnapColliderWithCollider(snapCollider);
			}
			else
			{
				Logger.LogError("Unable to find any parent Pickable or PickableCollider for this snap collider!\n");
			}
		}
		else
		{
			Logger.LogError("unable to find parent transform!\n");
		}
	}

	/// <summary>
	/// Copies the template mesh so the template stays unchanged, then scales each vertex
	/// componentwise by size and offsets it by center. Example: vertex (0.5, -0.5, 0.5), size (2,
	/// 1, 4) and center (0, 0.5, 0) give (1, 0, 2).
	/// </summary>
	private Mesh CreateBoxMesh(Vector3 size, Vector3 center)
	{
		Mesh mesh = UnityEngine.Object.Instantiate(_assetManager.m_g2dTemplate.GetComponent<MeshFilter>().sharedMesh);
		Vector3[] vertices = mesh.vertices;
		for (int i = 0; i < vertices.Length; i++)
		{
			vertices[i].Scale(size);
			vertices[i] += center;
		}
		mesh.vertices = vertices;
		mesh.RecalculateBounds();
		return mesh;
	}

	/// <summary>
	/// Swaps each texture for which UniformTextureProcessor returns a resized uniform version,
	/// caching by original so a texture shared by several materials is resized once and reused.
	/// Originals are destroyed only after every material has been repointed. If the processor
	/// cannot be created, the step is skipped with an error.
	/// </summary>
	private void DownsizeUniformTextures(Transform transform)
	{
		UniformTextureProcessor uniformTextureProcessor = null;
		try
		{
			uniformTextureProcessor = new UniformTextureProcessor(_graphicsManager.UniformTexComputeShader);
		}
		catch (Exception ex)
		{
			Logger.LogError("Could not create UniformTextureChecker, will not replace uniform textures\n" + ex);
			return;
		}
		List<Material> processedMaterials = new List<Material>();
		Dictionary<Texture2D, Texture2D> resizedTextures = new Dictionary<Texture2D, Texture2D>();
		Renderer[] renderers = transform.GetComponentsInChildren<Renderer>(includeInactive: true);
		foreach (Renderer renderer in renderers)
		{
			Material[] sharedMaterials = renderer.sharedMaterials;
			foreach (Material material in sharedMaterials)
			{
				if (!(material == null) && !processedMaterials.Contains(material))
				{
					processedMaterials.Add(material);
					foreach (KeyValuePair<Texture2D, string> textureSlot in GetAllTexturesFromMaterial(material))
					{
						Texture2D original = textureSlot.Key;
						if (resizedTextures.TryGetValue(original, out var resized))
						{
							material.SetTexture(textureSlot.Value, resized);
							continue;
						}
						string slot = textureSlot.Value;
						// The slot name alone decides whether the texture is passed as a normal
						// map.
						bool isNormalMap = slot.Equals("_BumpMap");
						if (uniformTextureProcessor.TryGetResizedUniform(original, ref resized, isNormalMap))
						{
							resizedTextures.Add(original, resized);
							material.SetTexture(slot, resized);
						}
					}
				}
			}
		}
		foreach (Texture2D original in resizedTextures.Keys)
		{
			UnityEngine.Object.DestroyImmediate(original, allowDestroyingAssets: true);
		}
	}

	/// <summary>
	/// Maps each texture found in the five known slots to a single slot name. When a texture turns
	/// up in a second slot, its name picks the slot if TryGetTargetSlotByTextureName recognizes it;
	/// otherwise the first slot stays. Either way the clash is logged.
	/// </summary>
	private Dictionary<Texture2D, string> GetAllTexturesFromMaterial(Material material)
	{
		Dictionary<Texture2D, string> slotsByTexture = new Dictionary<Texture2D, string>();
		foreach (string propertyName in ShaderTexturePropertyNames)
		{
			Texture2D texture = GetMaterialTextureByName(material, propertyName);
			if (texture != null)
			{
				if (slotsByTexture.ContainsKey(texture))
				{
					if (TryGetTargetSlotByTextureName(texture.name, out var slot))
					{
						slotsByTexture[texture] = slot;
					}
					Logger.LogError(texture.name + " already is used at slots " + slotsByTexture[texture] + " and " + propertyName + ". Will be assigned to " + slot);
				}
				else
				{
					slotsByTexture.Add(texture, propertyName);
				}
			}
		}
		return slotsByTexture;
	}

	private Texture2D GetMaterialTextureByName(Material material, string textureName)
	{
		if (material.HasProperty(textureName))
		{
			return material.GetTexture(textureName) as Texture2D;
		}
		return null;
	}

	/// <summary>
	/// Checks run in this order, so the first match wins. Example: "Chair_Normal" gives _BumpMap,
	/// "Seat_MetallicSmoothness" gives _MetallicGlossMap, "Seat_AO" gives _OcclusionMap, and
	/// "metallic_normal" gives _BumpMap. Names that match nothing return false.
	/// </summary>
	private bool TryGetTargetSlotByTextureName(string textureName, out string slot)
	{
		slot = null;
		if (textureName.ToLower().EndsWith("normal"))
		{
			slot = "_BumpMap";
		}
		else if (textureName.ToLower().EndsWith("albedotransparency"))
		{
			slot = "_MainTex";
		}
		else if (textureName.ToLower().Contains("metallic"))
		{
			slot = "_MetallicGlossMap";
		}
		else if (textureName.ToLower().Contains("specular"))
		{
			slot = "_SpecGlossMap";
		}
		else if (textureName.ToLower().EndsWith("ao"))
		{
			slot = "_OcclusionMap";
		}
		return slot != null;
	}

	/// <summary>
	/// A bundle is all-in-one when the root has no mesh of its own, at least one descendant has a
	/// mesh, and every non-null mesh is named shape_f, shape_h or shape_m. One mesh with any other
	/// name makes the whole bundle an ordinary model.
	/// </summary>
	private bool IsAllInOne3DModel(Model3DAssetbundleContent assetbundleContent)
	{
		if (assetbundleContent.Root.gameObject.GetComponent<MeshFilter>() != null)
		{
			return false;
		}
		MeshFilter[] meshFilters = assetbundleContent.Root.GetComponentsInChildren<MeshFilter>();
		if (meshFilters == null || meshFilters.Length == 0)
		{
			return false;
		}
		if (meshFilters.All((MeshFilter mf) => mf.sharedMesh == null))
		{
			return false;
		}
		foreach (MeshFilter meshFilter in meshFilters)
		{
			if (!(meshFilter.sharedMesh == null) && !IsValidMultishapePart(meshFilter))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Unlike IsAllInOne3DModel, this ignores meshes with other names and only asks whether at
	/// least two shape parts exist. Example: parts shape_f, door, shape_h return true here but
	/// false there.
	/// </summary>
	private bool IsAllInOne3DModelWithSeveralVariants(Model3DAssetbundleContent assetbundleContent)
	{
		if (assetbundleContent.Root.gameObject.GetComponent<MeshFilter>() != null)
		{
			return false;
		}
		MeshFilter[] meshFilters = assetbundleContent.Root.GetComponentsInChildren<MeshFilter>();
		if (meshFilters == null || meshFilters.Length == 0)
		{
			return false;
		}
		if (meshFilters.All((MeshFilter mf) => mf.sharedMesh == null))
		{
			return false;
		}
		int partCount = 0;
		foreach (MeshFilter meshFilter in meshFilters)
		{
			if (!(meshFilter.sharedMesh == null))
			{
				if (IsValidMultishapePart(meshFilter))
				{
					partCount++;
				}
				if (partCount > 1)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Case-insensitive exact match against the three shape part names.
	/// </summary>
	private bool IsValidMultishapePart(MeshFilter mf)
	{
		string meshName = mf.sharedMesh.name.ToLower();
		if (!meshName.Equals("shape_f") && !meshName.Equals("shape_m"))
		{
			return meshName.Equals("shape_h");
		}
		return true;
	}

	/// <summary>
	/// Reads the root's own mesh, or the first skinned mesh in the hierarchy when the root has no
	/// MeshFilter. A MeshFilter with a null mesh, or no mesh at all, gives false.
	/// </summary>
	private bool CheckIsMannequin(Transform transform)
	{
		Mesh mesh = null;
		MeshFilter meshFilter = transform.GetComponent<MeshFilter>();
		if (meshFilter == null)
		{
			SkinnedMeshRenderer skinnedMeshRenderer = transform.GetComponentInChildren<SkinnedMeshRenderer>();
			if (skinnedMeshRenderer != null)
			{
				mesh = skinnedMeshRenderer.sharedMesh;
			}
		}
		else
		{
			mesh = meshFilter.sharedMesh;
		}
		if (mesh != null && mesh.name != null && mesh.name.ToLower().Contains("_mannequin"))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Keeps the text before the first letter so suffixes such as "f1" drop out: "2017.4.1f1"
	/// becomes "2017.4.1". Text that still does not parse falls back to defaultValue with a logged
	/// error.
	/// </summary>
	private Version ParseUnityVersion(string unityVersion, Version defaultValue)
	{
		System.Text.RegularExpressions.Match match = new System.Text.RegularExpressions.Regex("[A-Za-z]").Match(unityVersion);
		Version result;
		string input = (match.Success ? unityVersion.Substring(0, match.Index) : unityVersion);
		try
		{
			result = Version.Parse(input);
		}
		catch (Exception ex)
		{
			Logger.LogError("Could not parse version " + unityVersion + ". Returning " + defaultValue + "\n" + ex);
			result = defaultValue;
		}
		return result;
	}

	/// <summary>
	/// Measures the hierarchy's bounds with renderers enabled and helpers hidden, then scales each
	/// axis to reach sizeToReach; an all-zero target only measures. Axes measured at 0.0001 or less
	/// keep scale 1. If all scales fall between 0.95 and 1.05, nothing changes and the measured
	/// size is returned; otherwise localScale is multiplied and the target returned. Example:
	/// measured (2, 0.01, 1.5), target (0.4, 0.001, 0.3) gives scale (0.2, 0.1, 0.2). Callers
	/// disable the renderers right after.
	/// </summary>
	private Vector3 ScaleToSize(Transform transform, Vector3 sizeToReach)
	{
		SetRenderersVisibility(transform, visible: true);
		HideNonPickableRenderers(transform);
		Vector3 size = MiscUtils.GetHierarchicalBounds(transform).size;
		if (sizeToReach.x < Mathf.Epsilon && sizeToReach.y < Mathf.Epsilon && sizeToReach.z < Mathf.Epsilon)
		{
			return size;
		}
		Vector3 scale = Vector3.one;
		if (size.x > 0.0001f)
		{
			scale = new Vector3(sizeToReach.x / size.x, scale.y, scale.z);
		}
		if (size.y > 0.0001f)
		{
			scale = new Vector3(scale.x, sizeToReach.y / size.y, scale.z);
		}
		if (size.z > 0.0001f)
		{
			scale = new Vector3(scale.x, scale.y, sizeToReach.z / size.z);
		}
		if (scale.x >= 0.95f && scale.x <= 1.05f && scale.y >= 0.95f && scale.y <= 1.05f && scale.z >= 0.95f && scale.z <= 1.05f)
		{
			return size;
		}
		Vector3 localScale = transform.localScale;
		localScale.Scale(scale);
		transform.localScale = localScale;
		return sizeToReach;
	}

	private void SetRenderersVisibility(Transform root, bool visible)
	{
		Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
		if (renderers != null && renderers.Length != 0)
		{
			for (int i = 0; i < renderers.Length; i++)
			{
				renderers[i].enabled = visible;
			}
		}
	}

	/// <summary>
	/// Hides the renderer of each snap, contour or "_mc" helper, and every renderer under a "tag_"
	/// object, so they are off while the bounds are measured. Names are compared whole here,
	/// without the split at the first space used by AddMissingComponents.
	/// </summary>
	private void HideNonPickableRenderers(Transform root)
	{
		string objectName = root.name.ToLower();
		if (objectName.StartsWith("pivotsnap") || objectName.StartsWith("hangerpivotsnap") || objectName.Equals("axissnap") || objectName.Equals("baseaxissnap") || objectName.Equals("sideaxissnap") || objectName.StartsWith("topedgesnap") || objectName.StartsWith("vertexsnap") || objectName.StartsWith("contour_nc") || objectName.StartsWith("contours_nc") || objectName.EndsWith("_mc"))
		{
			Renderer renderer = root.GetComponent<Renderer>();
			if (renderer != null)
			{
				renderer.enabled = false;
			}
		}
		if (objectName.StartsWith("tag_"))
		{
			SetRenderersVisibility(root, visible: false);
		}
		foreach (Transform child in root)
		{
			HideNonPickableRenderers(child);
		}
	}

	/// <summary>
	/// Example: LAID and "Chair" give "[LAID]Chair".
	/// </summary>
	private string PrefixByShapeType(string name, ShapeType shapeType)
	{
		return "[" + shapeType.ToString().ToUpper() + "]" + name;
	}

	/// <summary>
	/// Checks only meshes whose submesh count is not one. A tangent's w holds its handedness and
	/// should be ±1, so any tangent with |w| below 1 triggers a full recalculation on the shared
	/// mesh. Meshes with no tangents have an empty array and are left alone.
	/// </summary>
	private void FixMeshTangents(Transform transform)
	{
		MeshFilter[] meshFilters = transform.GetComponentsInChildren<MeshFilter>();
		foreach (MeshFilter meshFilter in meshFilters)
		{
			Mesh sharedMesh = meshFilter.sharedMesh;
			if (!(sharedMesh == null) && sharedMesh.subMeshCount != 1)
			{
				bool hasInvalidTangents = false;
				Vector4[] tangents = sharedMesh.tangents;
				for (int j = 0; j < tangents.Length; j++)
				{
					if (Mathf.Abs(tangents[j].w) < 1f)
					{
						hasInvalidTangents = true;
						break;
					}
				}
				if (hasInvalidTangents)
				{
					sharedMesh.RecalculateTangents();
				}
			}
		}
	}

	/// <summary>
	/// Each renderer in the variant has both shadow casting and shadow receiving turned off.
	/// </summary>
	private void DisableShadows(Transform transform)
	{
		Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
		if (renderers == null || renderers.Length == 0)
		{
			return;
		}
		for (int i = 0; i < renderers.Length; i++)
		{
			Renderer renderer = renderers[i];
			renderer.shadowCastingMode = ShadowCastingMode.Off;
			renderer.receiveShadows = false;
		}
	}

	/// <summary>
	/// Covers the whole hierarchy and runs before AddMissingComponents, which writes back the
	/// parent's layer after adding a pivot snap collider.
	/// </summary>
	private void SetDefaultLayer(Transform transform)
	{
		LayerVisibility.SetLayerRecursively(transform, LayerDefines.defaultLayer);
	}

	/// <summary>
	/// Reading Renderer.materials makes Unity give each renderer its own copies of its materials;
	/// the returned array is not used. Afterwards sharedMaterials on these renderers returns the
	/// copies, so later material edits stay with this variant.
	/// </summary>
	private void HackDuplicateMaterials(Transform transform)
	{
		Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
		if (renderers == null || renderers.Length == 0)
		{
			return;
		}
		for (int i = 0; i < renderers.Length; i++)
		{
			Material[] materials = renderers[i].materials;
		}
	}

	/// <summary>
	/// Per-texture request record. The contour flag starts false and can only be switched on, so
	/// one IMAGE variant needing a contour makes the shared download extract it for every variant
	/// using that texture.
	/// </summary>
	private class TextureRequest
	{
		public IImageLocation TextureLocation { get; private set; }

		public bool Contour { get; private set; }

		public TextureRequest(IImageLocation textureLocation)
		{
			TextureLocation = textureLocation;
			Contour = false;
		}

		public void IncludeContour()
		{
			Contour = true;
		}
	}
}

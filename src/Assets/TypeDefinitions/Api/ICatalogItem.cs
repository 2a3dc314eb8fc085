/*
 * Read-only view of a catalog item: codes, kind flags, folder, 3D model, texture, colours, stock,
 * zone, behaviour, markets, source and optional variant lists.
 */
using System.Collections.Generic;

using UnityEngine;

public interface ICatalogItem : IElementWithThumbnail
{
    string Code1 { get; }

	string Code3 { get; }

	bool IsBlister { get; }

	bool IsShelfTalker { get; }

	bool IsGlorifier { get; }

	bool IsEnabled { get; }

	bool IsArchived { get; }
    
    bool Is2DFixture { get; }

    string FolderId { get; }

	IModel3D Model3D { get; }

	IImageLocation TextureLocation { get; }

    /// <summary>
    /// Nullable, so an item may have no colour of this kind at all.
    /// </summary>
    Color? Color { get; }

    Color? FacingPredominantColor { get; }

    bool FacingHasTransparentEdges { get; }

	Color? CustomColor { get; }

	int Stock{ get; }

	string Zone { get; }

	string Behaviour { get; }

	List<string> MarketIdList { get; }

	string SourceUrl { get; }
    
    /// <summary>
    /// The only member of this interface with a setter.
    /// </summary>
    string Source { get; set; }

	bool HasVariantInfo { get; }

	IVariantInfoLists VariantInfoLists { get; }
}

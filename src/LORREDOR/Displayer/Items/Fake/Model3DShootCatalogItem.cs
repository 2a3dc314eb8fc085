/*
 * Minimal ICatalogItem that wraps an external id and an IModel3D, which are the only values taken
 * from the constructor. Type is the Object3D item type's name, Color and CustomColor are white,
 * IsEnabled is true and FolderId is empty. Every other property keeps its type's default (null,
 * false or zero). Source and VariantInfoLists are the only settable properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Items.Fake
{
	public class Model3DShootCatalogItem : ICatalogItem
	{
		public Model3DShootCatalogItem(string externalId, IModel3D model3D)
		{
			this.Id = externalId;
			this.Model3D = model3D;
		}

		public string Id { get; }
		public string Name { get; }
		public string CreatorId { get; }
		public DateTime? CreationDate { get; }
		public DateTime? LastUpdateDate { get; }
		public IImageLocation ThumbnailLocation { get; }
		public string Code1 { get; }
		public string Code3 { get; }
		public bool IsBlister { get; }
		public bool IsShelfTalker { get; }
		public bool IsGlorifier { get; }
		public bool IsArchived { get; }
		public bool Is2DFixture { get; }
		public IModel3D Model3D { get; }
		public IImageLocation TextureLocation { get; }
		public Color? FacingPredominantColor { get; }
		public int Stock { get; }
		public string Zone { get; }
		public string Behaviour { get; }
		public List<string> MarketIdList { get; }
		public string SourceUrl { get; }
		public string Source { get; set; }
		public bool HasVariantInfo { get; }
		public bool ShouldRequestVariants { get; }
		public IVariantInfoLists VariantInfoLists { get; set; }
		/// <summary>
		/// Read from the ItemTypes singleton when each instance is constructed.
		/// </summary>
		public string Type { get; } = ItemTypes.GetInstance().Object3D.Name;
		public bool FacingHasTransparentEdges { get; }
		public Color? Color { get; } = UnityEngine.Color.white;
		public Color? CustomColor { get; } = UnityEngine.Color.white;
		public bool IsEnabled { get; } = true;
		public string FolderId { get; } = string.Empty;
	}
}

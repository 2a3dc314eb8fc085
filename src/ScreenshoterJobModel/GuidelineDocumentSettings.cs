/*
 * Settings for guideline document jobs, read from JSON. The single item is read from the "Item"
 * key into a private field, and callers reach it only through CurrentItem. ShootSettings pairs a
 * node id with an output file name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ScreenshoterJobModel
{
	public class GuidelineDocumentSettings : IJobSettings
	{
		public enum GuidelineDocumentItemType
		{
			Preview,
			Fixtures
		}

		[JsonProperty("Item")]
		private Item _item;

		public IItemModel CurrentItem => _item;

		public class Item : IItemModel
		{
			public enum ViewOrientation
			{
				Perspective,
				Front,
				Back,
				Left,
				Right,
				Top,
				Bottom,
				Oblique
			}

			public string Id { get; set; }
			public string ImageSize { get; set; }
			public string ImagePpi { get; set; }
			public GuidelineDocumentItemType Type { get; set; }
			public ViewOrientation Orientation { get; set; }

			/// <summary>
			/// JSON does not fill this list, and it starts empty. Because the property is
			/// getter-only, the list can be filled but never replaced.
			/// </summary>
			[JsonIgnore]
			public List<ICamSettings> CamSettings { get; } = new List<ICamSettings>();
		}

		public class ShootSettings : ICamSettings
		{
			public int NodeId;

			public string FileName { get; set; }
		}
	}
}

/*
 * Settings for composite thumbnail jobs, read from JSON. The private Shoots setter receives the
 * "CamSettings" array as ShootProperties and stores it in CamSettings as ICamSettings. If the
 * array is missing or null, CamSettings stays null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ScreenshoterJobModel
{
	public class ThumbnailSettings : IJobSettings
	{
		public bool Telreno { get; set; }

		[JsonProperty("Item")]
		private Item _item;

		public IItemModel CurrentItem => _item;

		public class Item : IItemModel
		{
			public string Id { get; set; }
			public string ImageSize { get; set; }
			public string ImagePpi { get; set; }

			[JsonIgnore]
			public List<ICamSettings> CamSettings { get; private set; }

			[JsonProperty("CamSettings")]
			private List<ShootProperties> Shoots
			{
				set { CamSettings = value?.ConvertAll<ICamSettings>(shoot => shoot); }
			}
		}

		public class ShootProperties : ICamSettings
		{
			public string FileName { get; set; }
		}
	}
}

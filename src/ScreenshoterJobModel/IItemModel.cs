/*
 * The item a job shoots: its id, image size and ppi, and its shots.
 */
using System.Collections.Generic;

namespace ScreenshoterJobModel
{
	public interface IItemModel
	{
		string Id { get; }
		string ImageSize { get; }
		string ImagePpi { get; }
		List<ICamSettings> CamSettings { get; }
	}
}

/*
 * Settings for one kind of job, each exposing the item to shoot.
 */
namespace ScreenshoterJobModel
{
	public interface IJobSettings
	{
		IItemModel CurrentItem { get; }
	}
}

/*
 * Camera settings for one shot, exposing only the output file name.
 */
namespace ScreenshoterJobModel
{
	public interface ICamSettings
	{
		string FileName { get; }
	}
}

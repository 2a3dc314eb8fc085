/*
 * Display toggles for a job. Default builds a fresh instance on each call, with only notes shown.
 */
namespace ScreenshoterJobModel
{
	public class JobUISettings
	{
		public static JobUISettings Default => new JobUISettings();

		public bool ShowNotes { get; set; } = true;
		public bool ShowBackground { get; set; }
		public bool ShowRulers { get; set; }
		public bool ShowGrid { get; set; }
	}
}

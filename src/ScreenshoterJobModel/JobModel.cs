/*
 * A job description deserialized by Newtonsoft.Json. Both settings objects may be present in the
 * data, but CurrentSettings returns only the one matching Type, and null for any other job type.
 * CurrentSettings is excluded from JSON, so it is always computed from Type and never stored.
 */
using Newtonsoft.Json;

namespace ScreenshoterJobModel
{
	/// <summary>
	/// A screenshoter job as its job file gives it (JSON).
	/// </summary>
	public class JobModel : IJobModel
	{
		public string ApiVersion { get; set; }
		public string ApiUrl { get; set; }
		public string InstanceName { get; set; }
		public string ClientBaseUrl { get; set; }
		public string UserEmail { get; set; }
		public string Pwd { get; set; }
		public JobType Type { get; set; }
		public ThumbnailSettings ThumbnailSettings { get; set; }
		public GuidelineDocumentSettings GuidelineDocumentSettings { get; set; }

		[JsonIgnore]
		public IJobSettings CurrentSettings
		{
			get
			{
				switch (Type)
				{
					case JobType.CompositeThumbnails:
						return ThumbnailSettings;
					case JobType.GuidelineDocument:
						return GuidelineDocumentSettings;
					default:
						return null;
				}
			}
		}
	}
}

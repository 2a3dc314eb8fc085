/*
 * A read-only view of a job: its service endpoints, user, type and settings.
 */
namespace ScreenshoterJobModel
{
	public interface IJobModel
	{
		string ApiVersion { get; }
		string ApiUrl { get; }
		string InstanceName { get; }
		string ClientBaseUrl { get; }
		string UserEmail { get; }
		JobType Type { get; }
		IJobSettings CurrentSettings { get; }
	}
}

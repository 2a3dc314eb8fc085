/*
 * Builds a SCREENSHOTER session from a job model and a password, copying the job's connection
 * values and then validating them. ElementId is read live from the job's current settings, so it
 * follows whichever item those settings point at.
 */
using System;
using ScreenshoterJobModel;

public sealed class SessionInfoScreenshoter : SessionInfo
{
	public override string ElementId => _jobSettings.CurrentItem.Id;

	private readonly IJobSettings _jobSettings;

	public SessionInfoScreenshoter(IJobModel job, string pwd)
		: base(Project.SCREENSHOTER)
	{
		if (job == null)
		{
			throw new ArgumentNullException("job");
		}
		Pwd = pwd;
		_apiVersion = job.ApiVersion;
		ApiUrl = job.ApiUrl;
		InstanceName = job.InstanceName;
		ClientBaseUrl = job.ClientBaseUrl;
		// This check comes before Split, which would fail on a null email.
		if (string.IsNullOrEmpty(job.UserEmail))
		{
			throw new ArgumentNullException("UserEmail");
		}
		// Exactly two colon-separated parts keep the second, e.g. "x:user@host" gives "user@host";
		// otherwise the whole string is kept.
		string[] emailParts = job.UserEmail.Split(':');
		if (emailParts.Length == 2)
		{
			UserEmail = emailParts[1];
		}
		else
		{
			UserEmail = job.UserEmail;
		}
		// This must precede CheckValidity, whose base check reads ElementId through these
		// settings.
		_jobSettings = job.CurrentSettings;
		GuidelineContext = job.Type != JobType.CompositeThumbnails;
		CheckValidity();
	}

	protected override void CheckValidity()
	{
		base.CheckValidity();
		if (string.IsNullOrEmpty(ClientBaseUrl))
		{
			throw new ArgumentNullException("ClientBaseUrl");
		}
		if (string.IsNullOrEmpty(UserEmail))
		{
			throw new ArgumentNullException("UserEmail");
		}
		if (string.IsNullOrEmpty(Pwd))
		{
			throw new ArgumentNullException("Pwd");
		}
	}
}

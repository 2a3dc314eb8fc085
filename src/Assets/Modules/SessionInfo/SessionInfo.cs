/*
 * Holds the settings of one editing session and exposes the most recently constructed one through
 * the static Instance. Subclass constructors fill the protected setters and then call
 * CheckValidity, which throws on the first required value that is missing. Environment is derived
 * lazily from ApiUrl and cached once it resolves.
 */
using System;

public abstract class SessionInfo : ISessionInfo
{
	public static SessionInfo Instance { get; private set; }

	public string ClientBaseUrl { get; protected set; }

	public string InstanceName { get; protected set; }

	public string UserEmail { get; protected set; }

	public string Pwd { get; protected set; }

	public string UsurpedUserEmail { get; protected set; }

	public bool ForceReadOnly { get; protected set; }

	public bool AutoSaveSourceV5 { get; protected set; }

	public string ApiUrl { get; protected set; }

	public virtual string ElementId { get; protected set; }

	public bool GuidelineContext { get; protected set; }

	public Project Project { get; protected set; }

	private LORREDORUrlParser.EnvironmentType? _environment;

	public LORREDORUrlParser.EnvironmentType? Environment
	{
		get
		{
			// Only a non-null result is cached, so a null from GetEnvironment is recomputed on
			// every read until CheckValidity turns it into an exception.
			if (!_environment.HasValue)
			{
				_environment = LORREDORUrlParser.GetEnvironment(ApiUrl);
			}
			return _environment;
		}
	}

	protected string _apiVersion;

	public string UserLanguageString { get; protected set; } = string.Empty;


	protected SessionInfo(Project project)
	{
		// This runs before the subclass constructor parses and validates, so a new session
		// replaces the earlier one even if its constructor later throws.
		Instance = this;
		Project = project;
	}

	protected virtual void CheckValidity()
	{
		if (string.IsNullOrEmpty(ElementId))
		{
			throw new ArgumentNullException("ElementId");
		}
		if (string.IsNullOrEmpty(ApiUrl))
		{
			throw new ArgumentNullException("ApiUrl");
		}
		if (string.IsNullOrEmpty(InstanceName))
		{
			throw new ArgumentNullException("InstanceName");
		}
		if (!Environment.HasValue)
		{
			throw new ArgumentNullException("Environment");
		}
	}

	public override string ToString()
	{
		return "\nelementId : " + ElementId + "\nisGuideline : " + GuidelineContext + "\nclientBaseUrl : " + ClientBaseUrl + "\ninstanceName : " + InstanceName + "\nForceReadOnly : " + ForceReadOnly;
	}
}

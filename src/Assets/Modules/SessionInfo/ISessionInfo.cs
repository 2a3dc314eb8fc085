/*
 * Read-only view of the session settings. Both SessionInfo subclasses implement it through the
 * abstract base, and both factories return it.
 */
using System;

public interface ISessionInfo
{
	string ClientBaseUrl { get; }

	string InstanceName { get; }

	string UserLanguageString { get; }

	string UserEmail { get; }

	string Pwd { get; }

	string UsurpedUserEmail { get; }

	string ApiUrl { get; }

	bool ForceReadOnly { get; }

	bool AutoSaveSourceV5 { get; }

	string ElementId { get; }

	bool GuidelineContext { get; }

	Project Project { get; }

	LORREDORUrlParser.EnvironmentType? Environment { get; }
}

using UnityEngine;

/// <summary>
/// The application's version, as the build sets it.
/// </summary>
public class AppVersion : IAppVersion
{
	public static AppVersion Instance { get; } = new AppVersion();

	public bool IsReleaseBuild()
	{
		// Development builds count as non-release, so any build without the development flag is
		// treated as a release.
		return !Debug.isDebugBuild;
	}

	public override string ToString()
	{
		return Application.version;
	}
}

using System;

/// <summary>
/// Tells the backend environment from the API URL's host.
/// </summary>
public static class LORREDORUrlParser
{
	public enum EnvironmentType
	{
		DEV,
		ITEST,
		PROD
	}

	/// <summary>
	/// Returns null when the URL is not absolute. "itest" is tested before "dev", so a host
	/// containing both is ITEST. Loopback hosts count as DEV, and every other host is PROD.
	/// </summary>
	public static EnvironmentType? GetEnvironment(string apiUrl)
	{
		if (!Uri.TryCreate(apiUrl, UriKind.Absolute, out Uri uri))
		{
			return null;
		}
		string host = uri.Host.ToLowerInvariant();
		if (host.Contains("itest"))
		{
			return EnvironmentType.ITEST;
		}
		if (host.Contains("dev") || uri.IsLoopback)
		{
			return EnvironmentType.DEV;
		}
		return EnvironmentType.PROD;
	}
}

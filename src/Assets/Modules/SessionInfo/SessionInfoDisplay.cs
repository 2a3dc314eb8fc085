/*
 * Builds a DISPLAY session from one string of name=value pairs joined by "|_|". Each recognised
 * name is assigned to its property, and the result is validated at the end. All parsing happens in
 * the constructor, so an incomplete or conflicting string throws there.
 */
using System;

public sealed class SessionInfoDisplay : SessionInfo
{
	public string StartupAuthKeyContent { get; private set; } = string.Empty;


	public SessionInfoDisplay(string formattedSessionInfo)
		: base(Project.DISPLAY)
	{
		if (string.IsNullOrEmpty(formattedSessionInfo))
		{
			throw new ArgumentNullException("formattedSessionInfo");
		}
		// Trailing slashes come off the last pair's value, e.g. "locale=fr//" becomes "locale=fr".
		formattedSessionInfo = formattedSessionInfo.TrimEnd('/');
		string[] parameters = formattedSessionInfo.Split(new[] { "|_|" }, StringSplitOptions.None);
		for (int i = 0; i < parameters.Length; i++)
		{
			// The split happens at the first '=' only, so values may contain '='; pieces without
			// one are skipped silently.
			int separatorIndex = parameters[i].IndexOf('=');
			if (separatorIndex < 0)
			{
				continue;
			}
			string paramName = parameters[i].Substring(0, separatorIndex);
			string value = parameters[i].Substring(separatorIndex + 1);
			Logger.Log("paramName = " + paramName + "    paramValue = " + (paramName == "token" ? "***" : value) + "\n");
			switch (paramName)
			{
			default:
				// Unknown names are only logged, not rejected; a repeated known name keeps its
				// last value.
				Logger.LogError("Unknown Session info param : " + paramName + "\n");
				break;
			case "token":
				StartupAuthKeyContent = value;
				break;
			case "ClientBaseUrl":
				ClientBaseUrl = FixUrl(value);
				break;
			case "instanceName":
				InstanceName = value;
				break;
			case "GuidelineId":
				// Once either id key has set ElementId, any later id key throws, including a
				// repeat of the same key.
				if (!string.IsNullOrEmpty(ElementId))
				{
					throw new ArgumentException("Both ItemId and GuidelineId found in parameters!");
				}
				ElementId = value;
				GuidelineContext = true;
				break;
			case "ItemId":
				if (!string.IsNullOrEmpty(ElementId))
				{
					throw new ArgumentException("Both ItemId and GuidelineId found in parameters!");
				}
				ElementId = value;
				break;
			case "ReadOnly":
				// The match ignores case, so any value other than "true", including an empty one,
				// gives false.
				ForceReadOnly = value.ToLower().Equals("true");
				break;
			case "apiVersion":
				_apiVersion = value;
				break;
			case "apiUrl":
				ApiUrl = FixUrl(value);
				break;
			case "locale":
				UserLanguageString = value;
				break;
			case "autoSaveSourceV5":
				AutoSaveSourceV5 = value.ToLower().Equals("true");
				break;
			}
		}
		CheckValidity();
	}

	private string FixUrl(string param)
	{
		return param.Replace("https//", "https://");
	}

	/// <summary>
	/// Adds to the base checks a required client URL and token; apiVersion, locale and the flags
	/// may be absent.
	/// </summary>
	protected override void CheckValidity()
	{
		base.CheckValidity();
		if (string.IsNullOrEmpty(ClientBaseUrl))
		{
			throw new ArgumentNullException("ClientBaseUrl");
		}
		if (string.IsNullOrEmpty(StartupAuthKeyContent))
		{
			throw new ArgumentNullException("StartupAuthKeyContent");
		}
	}
}

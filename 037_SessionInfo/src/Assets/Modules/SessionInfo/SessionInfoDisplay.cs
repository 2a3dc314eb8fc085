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
		formattedSessionInfo = formattedSessionInfo.TrimEnd('/');
		string[] array = formattedSessionInfo.Split(new string[1] { "|_|" }, StringSplitOptions.None);
		for (int i = 0; i < array.Length; i++)
		{
			int num = array[i].IndexOf('=');
			if (num < 0)
			{
				continue;
			}
			string text = array[i].Substring(0, num);
			string value = array[i].Substring(num + 1);
			Logger.Log("paramName = " + text + "    paramValue = " + (text == "token" ? "***" : value) + "\n");
			switch (text)
			{
			default:
				Logger.LogError("Unknown Session info param : " + text + "\n");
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

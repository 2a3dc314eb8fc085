/*
 * Builds a map from each locale string to its named file entries, taken from a serialized list.
 * Populate needs the serializer injected through Init first. It keeps only entries that have both
 * a locale and an application file, and adds an instance file when one is given.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Zenject;

public class Locales : ILocales
{
	public Dictionary<string, Dictionary<string, string>> Dictionary { get; private set; } = new Dictionary<string, Dictionary<string, string>>();

	private List<ILocaleInfo> _localeInfos;
	private ISerializer _serializer;

	[Inject, UsedImplicitly]
	private void Init(ISerializer serializer)
	{
		_serializer = serializer;
	}

	public void Populate(string serializedSource)
	{
		_localeInfos = _serializer.DeserializeList<ILocaleInfo, LocaleInfo>(serializedSource);

		foreach (var localeInfo in _localeInfos)
		{
			if(string.IsNullOrEmpty(localeInfo.Locale))
			{
				Logger.LogError("Locale is null or empty");
				continue;
			}

			if(string.IsNullOrEmpty(localeInfo.ApplicationFile))
			{
				Logger.LogError("Application uri is null or empty for locale "+localeInfo.Locale);
				continue;
			}

			// For {"locale":"fr","applicationFile":"a.json"} this yields Dictionary["fr"] =
			// {"application": "a.json"}.
			var uris = new Dictionary<string, string> {{"application", localeInfo.ApplicationFile}};
			if(!string.IsNullOrEmpty(localeInfo.InstanceFile))
			{
				uris.Add("instance", localeInfo.InstanceFile);
			}
			// Add throws on a locale that is already present, whether from the same list or an
			// earlier Populate call.
			Dictionary.Add(localeInfo.Locale, uris);
		}
	}

	public class LocaleInfo : ILocaleInfo
	{
		[JsonProperty(PropertyName = "locale")]
		public string Locale { get; private set; }

		[JsonProperty(PropertyName = "applicationFile")]
		public string ApplicationFile { get; private set; }

		[JsonProperty(PropertyName = "instanceFile")]
		public string InstanceFile { get; private set; }
	}
}

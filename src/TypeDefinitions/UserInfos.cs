/*
 * Holds the user's profile fields, filled in place by Populate. The private settings object is
 * read too because it carries JsonProperty.
 */
using Newtonsoft.Json;

public class UserInfos : IUserInfos
{
	[JsonProperty(PropertyName = "id")]
	public string Id { get; private set; }

	[JsonProperty(PropertyName = "email")]
	public string Email { get; private set; }

	[JsonProperty(PropertyName = "firstName")]
	public string Firstname { get; private set; }

	[JsonProperty(PropertyName = "lastName")]
	public string Lastname { get; private set; }

	[JsonProperty(PropertyName = "settings")]
	private Settings _settings;

	public string MeasureUnit
	{
		get
		{
			// A missing or null "settings" key leaves _settings null, so the getter logs and
			// returns null; {"settings":{"unitOfLength":"mm"}} gives "mm".
			if(_settings == null)
			{
				Logger.LogError("UserInfos settings could not be deserialized! MeasureUnit is not available");
				return null;
			}

			return _settings.MeasureUnit;
		}
	}

	public void Populate(string serializedSource)
	{
		JsonConvert.PopulateObject(serializedSource, this);
	}

	private class Settings
	{
		[JsonProperty(PropertyName = "unitOfLength")]
		public string MeasureUnit { get; private set; }
	}
}

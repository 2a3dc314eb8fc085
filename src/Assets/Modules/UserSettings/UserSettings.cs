/*
 * Loads user settings once from a JSON file into a map from setting to JSON token, and rewrites
 * the whole file on every SetSetting. Reads convert the stored token to the requested type and
 * fall back to a default when the key is absent; a missing or unreadable file leaves the map
 * empty.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The user's settings, kept in {persistentDataPath}/userSettings.json.
/// </summary>
public class UserSettings : IUserSettings
{
    private static UserSettings _instance;

    private readonly string _filePath = Path.Combine(Application.persistentDataPath, "userSettings.json");
    private readonly Dictionary<Setting, JToken> _settings = new Dictionary<Setting, JToken>();

    public static UserSettings GetInstance()
    {
        // Creates the single instance on first call; the constructor is private, so other code
        // gets it only here.
        return _instance ?? (_instance = new UserSettings());
    }

    private UserSettings()
    {
        if (!File.Exists(_filePath))
        {
            return;
        }

        try
        {
            // A file holding JSON null deserializes to null, so the empty map is kept.
            _settings = JsonConvert.DeserializeObject<Dictionary<Setting, JToken>>(File.ReadAllText(_filePath)) ?? _settings;
        }
        catch (System.Exception e)
        {
            Logger.LogError("Could not read user settings " + _filePath + "\n" + e);
        }
    }

    public bool HasSetting(Setting setting)
    {
        return _settings.ContainsKey(setting);
    }

    public bool GetSetting(Setting setting)
    {
        return GetSetting(setting, false);
    }

    public void GetSetting(Setting setting, ref bool value)
    {
        // The incoming value serves as the default and stays unchanged when the setting is absent.
        value = GetSetting(setting, value);
    }

    public bool GetSetting<T>(Setting setting, out T value)
    {
        value = default(T);
        if (!_settings.TryGetValue(setting, out var token))
        {
            return false;
        }

        value = token.ToObject<T>();
        return true;
    }

    public T GetSetting<T>(Setting setting, T defaultValue)
    {
        return GetSetting(setting, out T value) ? value : defaultValue;
    }

    public void SetSetting(Setting setting, bool value)
    {
        // Aliased keys such as UseHD and HD share one entry, since they are the same enum value.
        _settings[setting] = new JValue(value);
        try
        {
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(_settings));
        }
        catch (IOException e)
        {
            Logger.LogError("Could not save user settings " + _filePath + "\n" + e);
        }
    }
}

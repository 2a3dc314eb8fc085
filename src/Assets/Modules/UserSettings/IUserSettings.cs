/// <summary>
/// Boolean and typed user settings, read with defaults and written as booleans.
/// </summary>
public interface IUserSettings
{
    bool HasSetting(Setting setting);

    bool GetSetting(Setting setting);

    bool GetSetting<T>(Setting setting, out T value);

    T GetSetting<T>(Setting setting, T defaultValue);

    void SetSetting(Setting setting, bool value);
}

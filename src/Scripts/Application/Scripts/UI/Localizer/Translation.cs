/*
 * Holds one locale's key-to-text table and exposes lookups on it. Keys are matched exactly as
 * stored, so callers must use the casing the loader produced, which is lowercase.
 */
using System.Collections.Generic;

public class Translation
{
    private LocaleCode _localeCode;
    private readonly Dictionary<string, string> _translatedTextsByKey;

    public LocaleCode LocaleCode
    {
        get => _localeCode;
        private set => _localeCode = value;
    }

    public bool ContainsKey(string key)
    {
        return _translatedTextsByKey.ContainsKey(key);
    }
    public bool TryGetTranslatedText(string key, out string translatedText)
    {
        return _translatedTextsByKey.TryGetValue(key, out translatedText);
    }
    public Translation(LocaleCode localeCode, Dictionary<string, string> translatedTextsByKey)
    { 
        // Keeps the caller's dictionary itself rather than a copy.
        _translatedTextsByKey = translatedTextsByKey;
        _localeCode = localeCode;
    }
}

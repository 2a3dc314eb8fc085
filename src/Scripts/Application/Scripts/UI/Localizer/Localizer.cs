/*
 * Turns translation keys and dates into display text using one Translation, handed to Init once.
 * Key lookup substitutes the user's measure unit placeholder, lowercases the key and prefers a
 * macOS-specific variant on macOS, falling back to the raw key when nothing matches. Date
 * formatting depends only on the Translation's locale code: day-first for fr_FR, month-first
 * otherwise.
 */
using System;
using DateUtils = ObsaVo.DateUtils;

public class Localizer : ILocalizer
{
    private LocaleCode _localeCode;
    private string _userMeasureUnit;
    private Translation _translation;
    /// <summary>
    /// Set by every constructor call, so GetInstance returns the most recently constructed
    /// Localizer, or null before any exists.
    /// </summary>
    private static Localizer _instance;

    public bool IsInitialized { get; private set; }

    private const string REQUIRE_UNIT_PLACEHOLDER = "#requireUnit";

    public Localizer()
    {
        _instance = this;
    }
    public static Localizer GetInstance()
    {
        return _instance; 
    }

    public void Init(Translation translation, string userMeasureUnit)
    {
        // A second Init throws, so the translation and unit cannot be swapped later.
        if (IsInitialized)
        {
            throw new Exception("Localizer already initialized");
        }
        _userMeasureUnit = userMeasureUnit ?? throw new ArgumentNullException(nameof(userMeasureUnit));
        _translation = translation ?? throw new ArgumentNullException(nameof(translation));
        _localeCode = _translation.LocaleCode;
        IsInitialized = true;
    }
    public string Localize(string key)
    {
        // Before Init, or for a null key, the key comes back unchanged.
        if (_translation == null || key == null)
        {
            return key;
        }
        var keyToFind = key;

        //Rarely used, handle it first to optimize code for more common case.
        if (key.Contains(REQUIRE_UNIT_PLACEHOLDER))
        {
            // Replacement happens before lowercasing, so the unit is lowercased too:
            // "Speed#requireUnit" with unit "Km" is looked up as "speedkm".
            keyToFind = ReplaceRequireUnit(key);
        }
        
        keyToFind = keyToFind.ToLower();
        var macOSSpecificKey = keyToFind + ".macos";

        if (IsPlatformOSX() && _translation.ContainsKey(macOSSpecificKey))
        {
            keyToFind = macOSSpecificKey;
        }

        if (_translation.TryGetTranslatedText(keyToFind, out string translatedText))
        {
            return translatedText;
        }
        else
        {
            // The fallback is the original key, not the lowercased or unit-substituted one.
            return key;
        }
    }

    public string Localize(DateTime date, bool includeTime = false)
    {
        var format = "MM/dd/yyyy";

        if (_localeCode == LocaleCode.fr_FR)
        {
            format = "dd/MM/yyyy";
        }

        if (includeTime)
        {
            format += " hh:mm tt";
        }
        return date.ToString(format);
    }

    public string UnixTimeStampToLocalizedDate(double timestamp)
    {
        //Sorry this one is a little bit hard coded.
        var date = DateUtils.TimestampToDateTime(timestamp);
        if (_localeCode == LocaleCode.fr_FR)
        {
            return date.ToString("dd/MM/yyyy");
        }
        return date.ToString("MM/dd/yyyy");
    }

    private string ReplaceRequireUnit(string key)
    {
        return key.Replace(REQUIRE_UNIT_PLACEHOLDER, _userMeasureUnit);
    }

    private bool IsPlatformOSX()
    {
        return UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXPlayer ||
               UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor;
    }
}

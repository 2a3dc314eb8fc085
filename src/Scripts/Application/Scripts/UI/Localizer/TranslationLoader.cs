/*
 * Resolves a requested locale string to a supported LocaleCode, loads that locale's text asset
 * from Unity Resources and parses it line by line into a Translation. Unrecognized or empty locale
 * strings fall back to en_US with an error log, while a missing path, missing asset or empty asset
 * throws. Each line holds a key and its text separated by the first semicolon.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TranslationLoader : ITranslationLoader
{
    private const LocaleCode DEFAULT_LOCALECODE = LocaleCode.en_US;

    private readonly Dictionary<LocaleCode, string> _TranslationFilePathsByLocaleCode;
    public Translation LoadRequestedOrDefault(string requestedLocaleCodeString) 
    {
        LocaleCode localeCodeToLoad;
        if (!TryConvertToLocaleCodeEnum(requestedLocaleCodeString, out LocaleCode? nullableLocaleCode))
        {
            localeCodeToLoad = DEFAULT_LOCALECODE;
            Logger.LogError("Requested locale code : " + requestedLocaleCodeString + " not recognized, returning default locale code : " + DEFAULT_LOCALECODE.ToString());
        }
        else
        {
            localeCodeToLoad = nullableLocaleCode.Value;
        }

        //Sanity check
        if (!_TranslationFilePathsByLocaleCode.ContainsKey(localeCodeToLoad))
        {
            throw new Exception("Locale code " + localeCodeToLoad.ToString() + " not found in the dictionary _TranslationFilePathsByLocaleCode. Can't load translation.");
        }

        var translationFile = Resources.Load<TextAsset>(_TranslationFilePathsByLocaleCode[localeCodeToLoad]);
        
        //Another sanity check
        if(translationFile == null)
        {
            throw new Exception("Translation file not found for locale code " + localeCodeToLoad.ToString());
        }

        var fileContent = translationFile.text;
        // ...More sanity checks
        if (string.IsNullOrEmpty(fileContent))
        {
            throw new Exception("Translation file content " + translationFile.name + " is null or empty");
        }
        
        var translatedTextsByKey = new Dictionary<string, string>();

        //Parcours a line and parse it to a translation
        var stringReader = new StringReader(fileContent);
        string line = stringReader.ReadLine();
        while (line != null)
        {
            // Splitting into at most two parts lets the text itself contain semicolons:
            // "Hello";"Bonjour; salut" gives key "hello" and text "Bonjour; salut".
            var keyAndTranslation = line.Split(new[] { ';' }, 2);
            if (keyAndTranslation.Length > 1  && !string.IsNullOrEmpty(keyAndTranslation[0])  && !string.IsNullOrEmpty(keyAndTranslation[1]))
            {
                var keyString = keyAndTranslation[0].ToLower();
                // Quotes and spaces are trimmed only at the ends, and doubled quotes inside the
                // text are collapsed to one, as in CSV quoting.
                keyString = keyString.Trim(new[] { '"', ' ' });
                var translationString = keyAndTranslation[1].Trim(new[] { '"', ' ' });
                translationString = translationString.Replace("\"\"", "\"");

                // Indexer assignment means a repeated key keeps the last line's text instead of
                // throwing.
                translatedTextsByKey[keyString] = translationString;
                
            }
            else
            {
                // Blank lines and lines lacking a semicolon or a non-empty side land here and are
                // skipped.
                Logger.LogWarning("Invalid translation line : " + line);
            }

            line = stringReader.ReadLine();
        }


        return new Translation(localeCodeToLoad, translatedTextsByKey);
    }

    private bool TryConvertToLocaleCodeEnum(string localeCodeString, out LocaleCode? localeCode)
    {
        localeCode = null;

        if (string.IsNullOrEmpty(localeCodeString))
        {
            Logger.LogError("localeCodeString is null.");
            return false;
        }

        // Parsing ignores case, so "EN_us" matches en_US; otherwise a case-sensitive prefix check
        // maps, for example, "fr-CA" to fr_FR and "en-GB" to en_US.
        if (!Enum.TryParse(localeCodeString, true, out LocaleCode code))
        {
            if (localeCodeString.StartsWith("fr"))
            {
                localeCode = LocaleCode.fr_FR;
                return true;
            }
            if (localeCodeString.StartsWith("en"))
            {
                localeCode = LocaleCode.en_US;
                return true;
            }
            return false;
        }

        localeCode = code;
        return true;
    }
    public TranslationLoader()
    {
        // Values are asset paths under a Resources folder, passed to Resources.Load.
        _TranslationFilePathsByLocaleCode = new Dictionary<LocaleCode, string>() {
            { LocaleCode.en_US, "en_US" },
            { LocaleCode.fr_FR , "fr_FR" },
        };
    }


}

/// <summary>
/// Member names are what requested locale strings are parsed against.
/// </summary>
public enum LocaleCode
{
    en_US,
    fr_FR,
}

/*
 * Loads every language's strings from one generated text resource into per-language dictionaries,
 * picks one as current and substitutes {name} placeholders at lookup. Load must run before
 * SetLanguage or GetTranslation can return text; until then lookups return null. SetLanguage swaps
 * the active dictionary and raises OnLanguageChanged, which LocalizedText instances listen to in
 * order to refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Main class to manage localized strings.
/// </summary>
public static class Localization
{
    /// <summary>
    /// Maps a language name to that language's key-to-text dictionary; it stays null until Load
    /// runs, and SetLanguage and GetLanguages treat null as not loaded.
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> allTranslations = null;
    private static Dictionary<string, string> translations;
    /// <summary>
    /// Language names in file order; this order decides which line of each key block belongs to
    /// which language.
    /// </summary>
    private static string[] languages;
    
    public static string CurrentLanguage { get; private set; }


    public static void Load()
    {
        TextAsset translationAsset = Resources.Load<TextAsset>("Generated/Localization");
        allTranslations = new Dictionary<string, Dictionary<string, string>>();

        StringReader stringReader = new StringReader(translationAsset.text);

        // File layout: a count line, then that many language-name lines, then repeated blocks of
        // one key line followed by one text line per language in the same order. Example: with 2
        // languages the body reads key, text1, text2, key, text1, text2 and so on.
        int languageCount = int.Parse(stringReader.ReadLine());
        languages = new string[languageCount];

        for (int i = 0; i < languageCount; i++)
        {
            string language = stringReader.ReadLine();
            languages[i] = language;

            allTranslations.Add(language, new Dictionary<string, string>());
        }

        string localizationKey;
        // If the file ends partway through a block, ReadLine returns null and those languages
        // store null for that key; a key that appears twice makes Dictionary.Add throw.
        while ((localizationKey = stringReader.ReadLine()) != null)
        {
            for (int i = 0; i < languageCount; ++i)
            {
                Dictionary<string, string> dict = allTranslations[languages[i]];
                string text = stringReader.ReadLine();

                if (!String.IsNullOrEmpty(text))
                {
                    // Replace escaped new line string with real one
                    text = text.Replace("\\n", "\n");
                }

                allTranslations[languages[i]].Add(localizationKey, text);
            }
        }

        // System languages missing from the mapping fall back to English; if the mapped name is
        // not in the file, SetLanguage logs an error and no language becomes current.
        string initialLanguage = GetLanguageKeyFromSystemLanguage();
        SetLanguage(initialLanguage);
    }
    private static string GetLanguageKeyFromSystemLanguage()
    {
        switch (Application.systemLanguage)
        {
            case SystemLanguage.English:
                return "English";

            case SystemLanguage.Dutch:
                return "Dutch";

            case SystemLanguage.French:
                return "French";

            case SystemLanguage.Italian:
                return "Italian";

            case SystemLanguage.Spanish:
                return "Spanish";

            case SystemLanguage.German:
                return "German";

            case SystemLanguage.Turkish:
                return "Turkish";

            case SystemLanguage.Portuguese:
                // Every Portuguese system language maps to the Brazilian Portuguese entry.
                return "Brazilian Portuguese";

            case SystemLanguage.Russian:
                return "Russian";

            default:
                return "English";
        }
    }

    public static void SetLanguage(string language)
    {
        if (allTranslations == null)
        {
            Debug.LogError("Can't set language as the dictionary has not loaded yet.");
            return;
        }

        if (!allTranslations.ContainsKey(language))
        {
            Debug.LogError("No '" + language + "' language support.");
            return;
        }
        translations = allTranslations[language];
        CurrentLanguage = language;

        // The event fires on every successful call, even when the language is the same as before.
        if (OnLanguageChanged != null)
        {
            OnLanguageChanged();
        }
    }

    public static string GetTranslation(string key, params object[] dynamicKeyValuePairs)
    {
        if (key == null)
        {
            return null;
        }

        if (translations == null)
        {
            return null;
        }

        string translation;
        if (translations.TryGetValue(key, out translation))
        {
            if (translation == null)
            {
                return null;
            }

            // Arguments are read as alternating names and values, and each {name} is replaced with
            // the value's ToString. Example: "Reach {target}" with ("target", 5) gives "Reach 5".
            // A null name skips the pair; a missing or null value logs an error and leaves that
            // placeholder in the text.
            for (int i = 0; i < dynamicKeyValuePairs.Length; i += 2)
            {
                if (dynamicKeyValuePairs[i] == null)
                {
                    continue;
                }

                if (i + 1 >= dynamicKeyValuePairs.Length || dynamicKeyValuePairs[i + 1] == null)
                {
                    Debug.LogError("Can't set key value pair '" + dynamicKeyValuePairs[i].ToString() + "' of translation '" + key + "' as no value is set.");
                    continue;
                }

                string wordKey = '{' + dynamicKeyValuePairs[i].ToString() + '}';
                string wordValue = dynamicKeyValuePairs[i + 1].ToString();

                translation = translation.Replace(wordKey, wordValue);
            }

            return translation;
        }

        // An unknown key returns null, which LocalizedText turns into an empty string with a
        // warning during play.
        return null;
    }
    public static IEnumerable<string> GetLanguages()
    {
        if (allTranslations == null)
        {
            Debug.LogError("Can't get language as the dictionary has not loaded yet.");
            return null;
        }

        return null;
    }

    public static event Action OnLanguageChanged;

    /// <summary>
    /// Exposes the loaded dictionaries directly; this is null before Load.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, Dictionary<string, string>>> AllTranslations { get { return allTranslations; } }
}

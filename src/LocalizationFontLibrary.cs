/*
 * Maps a TextMeshPro font asset to replacement assets for each language, loaded once as a resource
 * singleton. GetFontAssetForLanguage finds the first entry whose default asset matches, then the
 * first replacement with that language key. If either is missing it returns the asset it was
 * given, so fonts and languages without an entry keep their font.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityToolbag;

[CreateAssetMenu]
public class LocalizationFontLibrary : ScriptableObject
{
    private const string RESOURCE_PATH = "Other/LocalizationFontLibrary";


    private static LocalizationFontLibrary instance;


    [SerializeField]
    [Reorderable]
    public List<Font> fonts;


    public static LocalizationFontLibrary Instance
    {
        get
        {
            if (instance == null)
            {
                // If no asset exists at that path the field stays null, so every access tries the
                // load again.
                instance = Resources.Load<LocalizationFontLibrary>(RESOURCE_PATH);
            }

            return instance;
        }
    }


    public TMP_FontAsset GetFontAssetForLanguage(TMP_FontAsset originalFontAsset, string language)
    {
        Font font = fonts.FirstOrDefault((f) => f.DefaultFontAsset == originalFontAsset);

        if (font != null)
        {
            Replacement replacement = font.Replacements.FirstOrDefault((r) => r.LanguageKey == language);
            if (replacement != null)
            {
                return replacement.FontAsset;
            }
        }

        return originalFontAsset;
    }

    [System.Serializable]
    public class Font
    {
        public TMP_FontAsset DefaultFontAsset;
        [Reorderable]
        public List<Replacement> Replacements;
    }

    [System.Serializable]
    public class Replacement
    {
        /// <summary>
        /// Matched against the requested language by exact, case-sensitive string equality.
        /// </summary>
        public string LanguageKey;
        public TMP_FontAsset FontAsset;
    }
}

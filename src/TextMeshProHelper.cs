using System.Runtime.CompilerServices;
using TMPro;

/// <summary>
/// Writes already translated text into TextMeshPro labels in a font that has the current
/// language's letters.
/// </summary>
public static class TextMeshProHelper
{
    /// <summary>
    /// The font each label was designed with, so switching languages back and forth always picks
    /// the replacement for that font rather than for an earlier replacement.
    /// </summary>
    private static readonly ConditionalWeakTable<TMP_Text, TMP_FontAsset> originalFonts = new ConditionalWeakTable<TMP_Text, TMP_FontAsset>();

    /// <summary>
    /// Sets the text, and the font LocalizationFontLibrary gives the label's own font for the
    /// current language.
    /// </summary>
    public static void SetLocalizedText(this TMP_Text textComponent, string text)
    {
        if (textComponent == null)
        {
            return;
        }

        TMP_FontAsset originalFont;
        if (!originalFonts.TryGetValue(textComponent, out originalFont))
        {
            originalFont = textComponent.font;
            originalFonts.Add(textComponent, originalFont);
        }

        LocalizationFontLibrary library = LocalizationFontLibrary.Instance;
        if (library != null && originalFont != null)
        {
            TMP_FontAsset font = library.GetFontAssetForLanguage(originalFont, Localization.CurrentLanguage);
            if (textComponent.font != font)
            {
                textComponent.font = font;
            }
        }

        textComponent.text = text;
    }
}

/*
 * Holds either a translation key set in the inspector or a provider delegate set from code, and
 * raises OnChange when the key, the provider or the current language changes, so owning UI
 * components can redraw. When a provider is set, it wins over the key. Each instance subscribes to
 * Localization.OnLanguageChanged in its constructor and stays subscribed until Dispose is called.
 */
using System;
using UnityEngine;

/// <summary>
/// Localized UI text which allow us to configure the localized strings directly in Unity inspector.
/// Also allow us to specify dynamic keys
/// </summary>
[Serializable]
public class LocalizedText
{
    public delegate string DynamicTranslationProvider();


    [SerializeField]
    private string keyword;
    private DynamicTranslationProvider dynamicTranslationProvider;


    public LocalizedText()
    {
        // The static event keeps a reference to this instance, so Dispose is needed before it can
        // be released.
        Localization.OnLanguageChanged += OnLanguageChanged;
    }


    public event Action OnChange;

    public string Keyword
    {
        get
        {
            return keyword;
        }
        set
        {
            // A null or empty value leaves any provider in place, so the provider keeps winning.
            if (!string.IsNullOrEmpty(value))
            {
                // Dynamic Translation Provider is mutually exclusive with Keyword
                dynamicTranslationProvider = null;
            }

            keyword = value;
            DispatchChange();
        }
    }
    public string Translation
    {
        get
        {
            if (dynamicTranslationProvider != null)
            {
                return dynamicTranslationProvider();
            }
            
            var t = Localization.GetTranslation(keyword);
            // Outside play mode a missing key returns the raw null or empty result with no
            // warning.
            if (string.IsNullOrEmpty(t) && Application.isPlaying)
            {
                Debug.LogWarning("Translation of '" + keyword + "' was not found.");
                return string.Empty;
            }

            return t;
        }
    }
    public bool HasTranslation
    {
        get
        {
            // A provider always counts as a translation, even when it returns empty text.
            if (dynamicTranslationProvider != null)
            {
                return true;
            }

            var t = Localization.GetTranslation(keyword);
            return !string.IsNullOrEmpty(t);
        }
    }


    public void Dispose()
    {
        Localization.OnLanguageChanged -= OnLanguageChanged;
    }
    public void SetDynamicTranslation(DynamicTranslationProvider dynamicTranslationProvider)
    {
        this.dynamicTranslationProvider = dynamicTranslationProvider;
        DispatchChange();
    }


    private void OnLanguageChanged()
    {
        DispatchChange();
    }
    private void DispatchChange()
    {
        if (OnChange != null)
        {
            OnChange();
        }
    }
}

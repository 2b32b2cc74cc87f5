/*
 * Keeps a TextMeshPro text component showing the translation of its serialized LocalizedText.
 * Awake fetches the component, Start draws the text once and then redraws it on every OnChange,
 * and OnDestroy unsubscribes and disposes the LocalizedText so it leaves the language event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizedTextProUI : MonoBehaviour
{
    [SerializeField]
    private LocalizedText text;
    private TextMeshProUGUI textComponent;


    public LocalizedText LocalizedText { get { return text; } }


    private void Awake()
    {
        textComponent = GetComponent<TextMeshProUGUI>();
    }
    private void Start()
    {
        UpdateText();

        if (text != null)
        {
            text.OnChange += OnLocalizedTextChanged;
        }
    }
    private void OnDestroy()
    {
        if (text != null)
        {
            text.OnChange -= OnLocalizedTextChanged;
            text.Dispose();
        }
    }


    private void OnLocalizedTextChanged()
    {
        UpdateText();
    }
    private void UpdateText()
    {
        TextMeshProHelper.SetLocalizedText(textComponent, text.Translation);
    }
}

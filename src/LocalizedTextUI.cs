/*
 * Follows the same flow as the TextMeshPro variant, but for a legacy UI Text: Awake fetches the
 * component, Start assigns the translation and each OnChange assigns it again, and OnDestroy
 * disposes the LocalizedText.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LocalizedTextUI : MonoBehaviour
{
    [SerializeField]
    private LocalizedText text;
    private Text textComponent;


    public LocalizedText LocalizedText { get { return text; } }


    private void Awake()
    {
        textComponent = GetComponent<Text>();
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
        textComponent.text = text.Translation;
    }
}

/*
 * Shows a label and, when its button is clicked, copies a separately stored string to the
 * clipboard, so the shown text and the copied text can differ.
 */
using TMPro;
using UnityEngine;

public class SettingsCopyLabel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI labelText;
    [SerializeField] private AnimatedButton button;

    private string clipboardText;

    private void Start()
    {
        button.OnClick += OnClicked;
    }

    public void SetLabelText(string label, string clipboardText)
    {
        // Stored apart from the label so the click copies only this value, without any prefix the
        // label adds.
        this.clipboardText = clipboardText;
        labelText.text = label;
    }

    private void OnClicked()
    {
        UniClipboard.SetText(clipboardText);
    }
}

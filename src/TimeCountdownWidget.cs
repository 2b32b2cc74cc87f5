using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the time left as countdown text and keeps it current, reading the seconds from the given
/// source every frame; it stops at zero.
/// </summary>
public class TimeCountdownWidget : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI countdownText;

    private Func<float> secondsLeft;
    private string shownText;

    public void Initialize(Func<float> secondsLeft)
    {
        this.secondsLeft = secondsLeft;
        shownText = null;

        UpdateText();
    }

    private void Update()
    {
        UpdateText();
    }

    /// <summary>
    /// The text is only set when it changes.
    /// </summary>
    private void UpdateText()
    {
        if (secondsLeft == null)
        {
            return;
        }

        string text = StringHelper.GetCountdownText(Mathf.Max(0f, secondsLeft()));

        if (text == shownText)
        {
            return;
        }

        shownText = text;
        TextMeshProHelper.SetLocalizedText(countdownText, text);
    }
}

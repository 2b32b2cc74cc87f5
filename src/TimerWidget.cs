/*
 * Formats a time in seconds once and writes the same text into every assigned text field.
 */
using TMPro;
using UnityEngine;

public class TimerWidget : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI[] timerTexts;

    public void SetTime(float seconds)
    {
        var text = StringHelper.GetTimerText(seconds);

        foreach (var timerText in timerTexts)
        {
            TextMeshProHelper.SetLocalizedText(timerText, text);
        }
    }
}

/*
 * Fills one results row with icon, localized title and value, and staggers its entrance by the
 * delay it is given; the new-highscore badge appears only when flagged and shows 0.3 seconds after
 * the row. ChangeStatisticValue replaces just the value text, as the rank row does once its result
 * arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelScoreStatisticWidget : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private Image iconImage = null;
    [SerializeField]
    private TextMeshProUGUI titleText = null;
    [SerializeField]
    private TextMeshProUGUI valueText = null;
    [SerializeField]
    private AnimatedWidget animatedWidget = null;
    [SerializeField]
    private AnimatedWidget newHighscoreWidget = null;

    public void Initialize(Sprite iconSprite, string title, string value, float delay, bool isHighscore)
    {
        iconImage.sprite = iconSprite;
        TextMeshProHelper.SetLocalizedText(titleText, title);
        TextMeshProHelper.SetLocalizedText(valueText, value);

        animatedWidget.ShowDelay = delay;
        newHighscoreWidget.ShowDelay = delay + 0.3f;

        newHighscoreWidget.gameObject.SetActive(isHighscore);
    }

    public void ChangeStatisticValue(string value)
    {
        TextMeshProHelper.SetLocalizedText(valueText, value);
    }
}

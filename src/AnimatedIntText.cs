using DG.Tweening;
using DG.Tweening.Core;
using TMPro;
using UnityEngine;

/// <summary>
/// Number text that counts to each new Value over TweenDuration, in unscaled time. While it counts,
/// the optional delta text shows the change, e.g. "+50". AnimatedNumber is the older cousin that
/// drives a UI.Text from a coroutine.
/// </summary>
public class AnimatedIntText : MonoBehaviour
{
    #region Inspector

    [Header("References")]
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private TextMeshProUGUI deltaText;

    [Header("Settings")]
    [SerializeField] private float tweenDuration = 1f;
    [SerializeField] private bool deltaTextEnabled = true;
    [SerializeField] private string prefix = string.Empty;
    [SerializeField] private string postfix = string.Empty;

    #endregion

    #region Private Fields

    private int value;
    private float displayedValue;

    #endregion

    #region Public Properties

    /// <summary>
    /// The value counted to; reading it during a count gives the end value, not the one shown.
    /// </summary>
    public int Value
    {
        get { return value; }
        set { SetValue(value); }
    }

    public float TweenDuration => tweenDuration;

    public bool DeltaTextEnabled
    {
        get { return deltaTextEnabled; }
        set { deltaTextEnabled = value; }
    }

    public string Prefix
    {
        get { return prefix; }
        set
        {
            prefix = value;
            UpdateText();
        }
    }

    public string Postfix
    {
        get { return postfix; }
        set
        {
            postfix = value;
            UpdateText();
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Shows the value at once, stopping a running count.
    /// </summary>
    public void HardSetValue(int value)
    {
        DOTween.Kill(this);

        this.value = value;
        displayedValue = value;

        UpdateText();
        HideDelta();
    }

    #endregion

    #region Unity Callbacks

    private void OnDestroy()
    {
        DOTween.Kill(this);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Setting the value it already counts to changes nothing, so callers may set it every frame.
    /// A new value during a count continues from the number shown.
    /// </summary>
    private void SetValue(int newValue)
    {
        if (newValue == value)
        {
            return;
        }

        int delta = newValue - value;
        value = newValue;

        DOTween.Kill(this);

        if (tweenDuration <= 0f)
        {
            HardSetValue(newValue);
            return;
        }

        ShowDelta(delta);

        DOTween.To(new DOGetter<float>(() => displayedValue), new DOSetter<float>(SetDisplayedValue), newValue, tweenDuration)
            .SetEase(Ease.OutSine)
            .SetUpdate(true)
            .SetTarget(this)
            .OnComplete(HideDelta);
    }

    private void SetDisplayedValue(float displayedValue)
    {
        this.displayedValue = displayedValue;
        UpdateText();
    }

    private void UpdateText()
    {
        if (text == null)
        {
            text = GetComponent<TextMeshProUGUI>();
        }

        TextMeshProHelper.SetLocalizedText(text, prefix + Mathf.RoundToInt(displayedValue) + postfix);
    }

    private void ShowDelta(int delta)
    {
        if (deltaText == null || !deltaTextEnabled)
        {
            return;
        }

        deltaText.gameObject.SetActive(true);
        TextMeshProHelper.SetLocalizedText(deltaText, (delta > 0 ? "+" : string.Empty) + delta);
    }

    private void HideDelta()
    {
        if (deltaText == null)
        {
            return;
        }

        deltaText.gameObject.SetActive(false);
    }

    #endregion
}

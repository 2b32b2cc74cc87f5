/*
 * Two-state switch: a click flips IsOn, animates a shifter widget, swaps the on and off visuals
 * and raises OnToggled with the new value. Calling SetOn from code changes the state without
 * raising the event.
 */
using System;
using UnityEngine;

public class SettingsToggle : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private LocalizedTextProUI titleText;
    [SerializeField] private AnimatedButton animatedButton;
    [SerializeField] private AnimatedWidget animatedShifter;
    [SerializeField] private GameObject enabledShifterVisual;
    [SerializeField] private GameObject disabledShifterVisual;

    private Coroutine delayedVisualSwitch;
    private bool isSet;

    public bool IsOn { get; private set; }

    public event Action<bool> OnToggled;

    public void SetOn(bool isOn, bool instant = false, bool forceUpdate = false)
    {
        // forceUpdate reapplies visuals even when the value is unchanged, as in Awake, where IsOn
        // already starts false.
        if (isOn == IsOn && !forceUpdate)
        {
            return;
        }

        isSet = true;
        IsOn = isOn;

        if (isOn)
        {
            animatedShifter.Show(instant);
        }
        else
        {
            animatedShifter.Hide(instant);
        }

        if (delayedVisualSwitch != null)
        {
            CoroutineHelper.Stop(delayedVisualSwitch);
        }

        // The visuals swap halfway through the shifter animation, or at once when instant; a
        // pending swap is stopped first so a quick second change cannot apply an outdated state.
        var delay = instant ? 0.0f : animatedShifter.ShowDuration * 0.5f;
        delayedVisualSwitch = CoroutineHelper.Delay(delay, () =>
        {
            enabledShifterVisual.SetActive(isOn);
            disabledShifterVisual.SetActive(!isOn);
        }, true, false);
    }

    public void SetTitleKey(string titleKey)
    {
        titleText.LocalizedText.Keyword = titleKey;
    }

    private void Awake()
    {
        animatedButton.OnClick += OnButtonClicked;

        // isSet is true only if SetOn ran before Awake, which can happen while the object is
        // inactive; that value is then kept instead of reset to off.
        if (!isSet)
        {
            SetOn(false, true, true);
        }
    }

    private void OnButtonClicked()
    {
        // State changes before the event fires, so handlers receive the new value.
        SetOn(!IsOn);

        if (OnToggled != null)
        {
            OnToggled(IsOn);
        }
    }
}

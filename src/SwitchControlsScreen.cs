/*
 * Lets the player switch between default and inverted steering or keep the current setting, then
 * continue. Button handlers are attached on show and detached on hide. The visuals matching the
 * stored steering setting are picked on each show.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SwitchControlsScreen : AbstractScreen<SwitchControlsScreen>
{
    public event Action OnContinue;

    [Header("References")]
    [SerializeField] private AnimatedButton switchButton;
    [SerializeField] private AnimatedButton keepButton;
    [SerializeField] private AnimatedButton continueButton;

    [SerializeField] private List<GameObject> defaultVisuals;
    [SerializeField] private List<GameObject> inverseVisuals;
    
    [SerializeField] private Animation controlsAnimation;

    [Space]
    [SerializeField] private VisualStateMachine visualStateMachine;
    
    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);
        
        switchButton.OnClick += OnSwitchButtonClicked;
        keepButton.OnClick += OnKeepButtonClicked;
        continueButton.OnClick += OnContinueButtonClicked;

        // Every show starts in the "Switch" state; both choice buttons then move on to "Settings".
        visualStateMachine.SetState("Switch", true);

        var isInversed = Persistence.InverseSteeringEnabled;
        defaultVisuals.ForEach(x => x.SetActive(!isInversed));
        inverseVisuals.ForEach(x => x.SetActive(isInversed));
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);
        
        switchButton.OnClick -= OnSwitchButtonClicked;
        keepButton.OnClick -= OnKeepButtonClicked;
        continueButton.OnClick -= OnContinueButtonClicked;
    }

    /// <summary>
    /// Drives the controls animation by hand: each frame its clip time is set to how long the
    /// screen has been shown, instead of letting the clip play on its own.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        controlsAnimation[controlsAnimation.clip.name].time = timeShown;
    }

    private void OnSwitchButtonClicked()
    {
        // Flips the stored setting, reports the new value to analytics and marks the
        // switch-controls quest complete.
        Persistence.InverseSteeringEnabled = !Persistence.InverseSteeringEnabled;
        Analytics.Service.DispatchUISettingChanged(Analytics.SettingName.INVERSE, Persistence.InverseSteeringEnabled);
        Persistence.CompleteQuest(Quest.SeenSwitchControls);

        visualStateMachine.SetState("Settings");
    }

    private void OnKeepButtonClicked()
    {
        visualStateMachine.SetState("Settings");
    }

    private void OnContinueButtonClicked()
    {
        OnContinue?.Invoke();
    }
}

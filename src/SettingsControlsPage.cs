/*
 * Adds an inverse steering toggle, which logs the change, saves it and completes the
 * SeenSwitchControls quest. Also adds a button that moves the state machine to the controls
 * settings state.
 */
using UnityEngine;

public class SettingsControlsPage : SettingsPage {
    protected override void OnInitialize() {
        AddSteeringToggle("settings-steering-toggle", () => Persistence.InverseSteeringEnabled, isOn => {
            Analytics.Service.DispatchUISettingChanged(Analytics.SettingName.INVERSE, Analytics.GetToggleValue(isOn));
            Persistence.InverseSteeringEnabled = isOn;
            Persistence.CompleteQuest(Quest.SeenSwitchControls);
            });

        AddButton("settings-controls-settings-button",
            () => fsm.GotoState<ControlsSettingsState>());
    }
}

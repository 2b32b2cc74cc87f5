/// <summary>
/// Adds a ghost toggle that logs and saves its value, and a tutorial button that enters the
/// gameplay introduction state with neither the cinematic nor the retry flag set. Also adds an
/// about button that logs the outbound click and then opens a fixed web address in the browser.
/// </summary>
public class SettingsGeneralPage : SettingsPage {
    protected override void OnInitialize() {
        AddToggle("settings-ghost-toggle", () => Persistence.GhostsEnabled, isOn => {
            Analytics.Service.DispatchUISettingChanged(Analytics.SettingName.GHOST, Analytics.GetToggleValue(isOn));
            Persistence.GhostsEnabled = isOn;
        });

        AddButton("settings-tutorial-button",
            () => fsm.GotoState<IntroductionGameplayState, IntroductionGameplayState.StateData>(new IntroductionGameplayState.StateData(isCinematicShowed: false, isRetry: false), true));

        AddButton("settings-about-button", () => {
            var url = "http://studio.example/";
            Analytics.Service.DispatchUIClickedOutOfGame(Analytics.ScreenName.SETTINGS, url);
            UnityEngine.Application.OpenURL(url);
        });
    }
}

/// <summary>
/// Adds music and sound-effect toggles to the settings page. Each reads its current value from
/// Persistence, and on change logs the new value to analytics before saving it.
/// </summary>
public class SettingsAudioPage : SettingsPage
{
    protected override void OnInitialize()
    {
        AddToggle("settings-music-toggle", () => Persistence.MusicEnabled, isOn =>
        { 
            Analytics.Service.DispatchUISettingChanged(Analytics.SettingName.MUSIC, Analytics.GetToggleValue(isOn));
            Persistence.MusicEnabled = isOn;
        });

        AddToggle("settings-sfx-toggle", () => Persistence.SFXEnabled, isOn => 
        {
            Analytics.Service.DispatchUISettingChanged(Analytics.SettingName.SFX, Analytics.GetToggleValue(isOn));
            Persistence.SFXEnabled = isOn;
        });
    }
}

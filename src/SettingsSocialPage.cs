/// <summary>
/// Social settings page with a toggle that shows whether cloud save is enabled and connects or
/// disconnects Facebook when flipped, plus a button that opens the register screen.
/// </summary>
public class SettingsSocialPage : SettingsPage
{
    protected override void OnInitialize()
    {
        AddToggle(
            "settings-login-facebook-button",
            () => Authentication.Service.IsCloudSaveEnabled,
            (wantsConnection) =>
            {
                if (wantsConnection)
                {
                    // UpdateState is passed as the callback, so the toggle re-reads
                    // IsCloudSaveEnabled afterwards instead of keeping the clicked value.
                    StateHelper.ConnectToFacebook(() => UpdateState());
                }
                else
                {
                    StateHelper.DisconnectFromFacebook(() => UpdateState());
                }
            }
        );

        AddButton(
            "settings-display-name-button",
            () => RegisterScreen.Show(true, null, null)
        );
    }
}

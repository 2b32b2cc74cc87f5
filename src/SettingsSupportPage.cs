/// <summary>
/// Support settings page with three buttons that open request creation, the FAQ and the inbox, plus
/// a copy label showing the local user ID that copies the ID without its "ID: " prefix.
/// </summary>
public class SettingsSupportPage : SettingsPage
{
    protected override void OnInitialize()
    {
        AddButton(
            "support-new-message-button",
            () => Support.Service.ShowRequestCreation()
        );

        AddButton(
            "support-show-faq-button",
            () => Support.Service.ShowFAQ()
        );

        AddButton(
            "support-inbox-button",
            () => Support.Service.ShowInbox()
        );

        AddCopyLabel("support-copy-label", "ID: " + Authentication.Service.LocalUserId, Authentication.Service.LocalUserId);
    }
}

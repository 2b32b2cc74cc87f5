/// <summary>
/// Builds the notifications settings page as four toggles, one per notification kind. Each toggle
/// reads its state from Persistence and, when flipped, stores the new value and then reschedules
/// local notifications.
/// </summary>
public class SettingsNotificationsPage : SettingsPage
{
    protected override void OnInitialize()
    {
        // The title key also becomes the widget key in the base page's dictionary, so every key on
        // a page must differ or Dictionary.Add throws.
        AddToggle(
            "settings-notifications-refueled",
            () => Persistence.GetNotificationEnabled(LocalNotificationManager.Notification.Refueled),
            (enabled) =>
            {
                Persistence.SetNotificationEnabled(LocalNotificationManager.Notification.Refueled, enabled);
                // Rescheduling comes after the save so it runs with the updated setting; the same
                // order repeats for every toggle below.
                LocalNotificationManager.Reschedule();
            }
        );

        AddToggle(
            "settings-notifications-report",
            () => Persistence.GetNotificationEnabled(LocalNotificationManager.Notification.Report),
            (enabled) =>
            {
                Persistence.SetNotificationEnabled(LocalNotificationManager.Notification.Report, enabled);
                LocalNotificationManager.Reschedule();
            }
        );

        AddToggle(
            "settings-notifications-mission-spawn",
            () => Persistence.GetNotificationEnabled(LocalNotificationManager.Notification.MissionSpawn),
            (enabled) =>
            {
                Persistence.SetNotificationEnabled(LocalNotificationManager.Notification.MissionSpawn, enabled);
                LocalNotificationManager.Reschedule();
            }
        );

        AddToggle(
            "settings-notifications-competitive",
            () => Persistence.GetNotificationEnabled(LocalNotificationManager.Notification.Competitive),
            (enabled) =>
            {
                Persistence.SetNotificationEnabled(LocalNotificationManager.Notification.Competitive, enabled);
                LocalNotificationManager.Reschedule();
            }
        );
    }
}

using System;
using UnityEngine;

/// <summary>
/// Local notification service implementation of Android.
/// </summary>
public class AndroidLocalNotificationService : ILocalNotificationService
{
	public AndroidLocalNotificationService()
	{
	}

	public void AskPermission()
	{
    } 

    /// <summary>
    /// Remove all pending local notifications
    /// </summary>
    public void Clear()
    {
        // Cancels every pending notification of the plugin, which is why rescheduling re-adds all
        // types after clearing.
        Assets.SimpleAndroidNotifications.NotificationManager.CancelAll();
    }

    /// <summary>
    /// Plans a new notification to be sent at the specific time.
    /// </summary>
    /// <param name="dateTime">Time to send the notification</param>
    public void Plan(DateTime dateTime, string title, string body)
    {
        // Converts the absolute time to a delay, because the Android plugin schedules relative to
        // now. Callers filter out times less than five minutes ahead.
        TimeSpan timeUntilNotification = dateTime.Subtract(DateTime.Now);
        Assets.SimpleAndroidNotifications.NotificationManager.SendWithAppIcon(timeUntilNotification, title, body, Color.white, Assets.SimpleAndroidNotifications.NotificationIcon.Flame);
    }
}

using System;
using UnityEngine;

/// <summary>
/// Local notification service implementation of the Unity Editor.
/// Shows basic debug logs to let the developer know what the game attempted to do.
/// </summary>
public class EditorLocalNotificationService : ILocalNotificationService
{
	public EditorLocalNotificationService()
	{
	}

    public void AskPermission()
    {
        Debug.Log(FFLogger.Get("Asking permission for Notifications", FFLogType.LocalNotifications));
    }

    public void Clear()
    {
        Debug.Log(FFLogger.Get("Clearing Notifications", FFLogType.LocalNotifications));
    }

	/// <summary>
	/// Only logs the request; nothing is scheduled in the editor or on other platforms.
	/// </summary>
	public void Plan(DateTime dateTime, string title, string body)
	{
        Debug.Log(FFLogger.Get("Planning Notification at '" + dateTime.ToString() + "' with title '" + title + "' and body '" + body + "'", FFLogType.LocalNotifications));
	}
}

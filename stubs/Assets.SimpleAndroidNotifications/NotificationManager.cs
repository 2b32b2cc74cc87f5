// Stand-in for Simple Android Notifications (Assets.SimpleAndroidNotifications.NotificationManager),
// the device's local notifications. There is no device: calls are accepted and logged, and the
// notifications sent wait in NotificationManager.Pending until CancelAll.
// NotificationIcon is not here: src/Assets/SimpleAndroidNotifications/NotificationIcon.cs holds it,
// and src builds on these stand-ins, so the icon parameter takes the enum as a type argument.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public sealed class PendingNotification
    {
        internal PendingNotification(int id, TimeSpan delay, string title, string message, string icon)
        {
            Id = id;
            Delay = delay;
            Title = title;
            Message = message;
            Icon = icon;
        }

        public int Id { get; }
        public TimeSpan Delay { get; }
        public string Title { get; }
        public string Message { get; }
        public string Icon { get; }
    }

    public static class NotificationManager
    {
        static int nextId;
        static readonly List<PendingNotification> pending = new List<PendingNotification>();

        public static IReadOnlyList<PendingNotification> Pending => pending;

        public static int SendWithAppIcon<TIcon>(TimeSpan delay, string title, string message, Color smallIconColor, TIcon smallIcon, bool silent = false) where TIcon : Enum
        {
            Debug.Log("Notification (" + smallIcon + ") in " + delay + ": " + title + " - " + message);
            pending.Add(new PendingNotification(++nextId, delay, title, message, smallIcon.ToString()));
            return nextId;
        }

        public static void CancelAll()
        {
            Debug.Log("Notifications cancelled");
            pending.Clear();
        }
    }
}

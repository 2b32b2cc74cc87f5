using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotificationManager
{
    public enum Notification
    {
        Refueled,
        Report,
        MissionSpawn,
        Competitive
    }

    private const float REFUELED_NOTIFICATION_HOURS_OFFSET = 1.5f;
    private static ILocalNotificationService service = null;

	public static void Initialize()
	{
#if UNITY_IOS
		service = new iOSLocalNotificationService();
#elif UNITY_ANDROID
        service = new AndroidLocalNotificationService();
#else
        service = new EditorLocalNotificationService();
#endif
    }

	public static void AskPermission()
	{
        service.AskPermission();

	}

    /// <summary>
    /// Whenever we have scheduled new stuff or app hasn't been opened in a while,
    /// deschedule all current notifications and add the new ones on top.
    /// </summary>
    public static void Reschedule()
    {
        if (service == null)
        {
            return;
        }
        service.Clear();

        // Add each specific notification type 
        AddReportRewardNotification();
        AddRefueledNotification();
        AddMissionRespawnNotifications();
        AddCompetitiveNotifications();
    }

    #region Adding specific notifications before rescheduling

    private static void AddReportRewardNotification()
    {
        if (!Persistence.GetNotificationEnabled(Notification.Report))
        {
            return;
        }
        int reportFiresFlushed = Persistence.ReportRewardFiresFlushed;
        if (reportFiresFlushed <= 1)
        {
            return;
        }

        DateTime reportRewardTime;
        if (Persistence.IsReportRewardPlanned())
        {
            // Use previously calculated time
            reportRewardTime = Persistence.GetReportRewardNotificationTime();
        }
        else
        {
            // Schedule new time
            reportRewardTime = DateTime.Now.AddHours(Monetization.Instance.ReportRewardNotificationTimeOffset);
            Persistence.SetReportRewardNotificationTime(reportRewardTime);
        }

        if (!IsNotificationTimeFarEnoughAhead(reportRewardTime))
        {
            return;
        }

        // Plan time
        string title = Localization.GetTranslation("local-notification-report-reward-fires-flushed-title");
        string body = Localization.GetTranslation("local-notification-report-reward-fires-flushed-body", "fires", reportFiresFlushed);
        service.Plan(reportRewardTime, title, body);
    }

    private static void AddCompetitiveNotifications()
    {
        if (!Persistence.GetNotificationEnabled(Notification.Competitive))
        {
            return;
        }

        // We must be competitive for this notification
        if (Persistence.CompetitiveLeagueStars < 1)
        {
            return;
        }

        DateTime now = DateTime.Now;
        DateTime seasonEnd = new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-3).AddHours(-12);
        if (seasonEnd < now)
        {
            // Can't plan this notification
            return;
        }

        if (!IsNotificationTimeFarEnoughAhead(seasonEnd))
        {
            return;
        }

        // Plan time
        string title = Localization.GetTranslation("local-notification-competitive-season-ending-title");
        string body = Localization.GetTranslation("local-notification-competitive-season-ending-body");
        service.Plan(seasonEnd, title, body);
    }

    private static void AddRefueledNotification()
    {
        if (!Persistence.GetNotificationEnabled(Notification.Refueled)) 
        {
            return;
        }

        // + 1.5 HOUR FROM NOW
        DateTime refueledTime = DateTime.Now.AddHours(REFUELED_NOTIFICATION_HOURS_OFFSET);
        if (!IsNotificationTimeFarEnoughAhead(refueledTime))
        {
            return;
        }

        string title = Localization.GetTranslation("local-notification-refueled-title");
        string body = Localization.GetTranslation("local-notification-refueled-body");
        service.Plan(refueledTime, title, body);
    }

    private static void AddMissionRespawnNotifications()
    {
        if (!Persistence.GetNotificationEnabled(Notification.MissionSpawn))
        {
            return;
        }

        List<MissionSlot> missionsByRespawnTime = new List<MissionSlot>(MissionSlot.Slots);
        missionsByRespawnTime.Sort((MissionSlot x, MissionSlot y) => x.GetRespawnTime().CompareTo(y.GetRespawnTime()));

        int queuedMissionIndex = 0;
        foreach (MissionSlot slot in missionsByRespawnTime)
        {
            // Don't plan notification if the slot is already active
            if (slot.IsActive)
            {
                continue;
            }

            // As the mission will be generated this tile
            MissionType queuedMission = MissionsLibrary.GetQueuedMission(queuedMissionIndex);

            // Add a configurable delay, so it hopefully has bubbled up till the UI
            DateTime respawnTime = slot.GetRespawnTime().AddSeconds(Monetization.Instance.MissionRespawnNotificationDelaySeconds);
            string missionRespawnTitle = Localization.GetTranslation("local-notification-mission-respawn-title");
            string missionRespawnInfo = queuedMission.GetTranslatedInfo();

            // Verify the notification is not near instantly
            if (!IsNotificationTimeFarEnoughAhead(respawnTime))
            {
                continue;
            }

            service.Plan(respawnTime, missionRespawnTitle, missionRespawnInfo);
            queuedMissionIndex++;
        }
    }

    /// <summary>
    /// Returns whether the notification is still far enough ahead in the future to be valid.
    /// It's best to always check this before passing it onto the notification manager as
    /// no one wants to have push notifications right away (when planning something this close)
    /// </summary>
    private static bool IsNotificationTimeFarEnoughAhead(DateTime time)
    {
        TimeSpan timeOffset = time - DateTime.Now;
        return timeOffset > new TimeSpan(0, 5, 0);
    }

    #endregion
}

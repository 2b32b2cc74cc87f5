/*
 * Each slot is one persisted mission position addressed by index. The instance holds only the
 * index and the cached MissionType, and reads activity, visit, progress and respawn state from
 * Persistence on every access. Initialize builds one slot per
 * Monetization.Instance.MissionSlotCount and must run before the static members are used. An
 * inactive slot takes the next mission from MissionsLibrary's queue once its respawn time has
 * passed, and ProcessAll passes run results to slots that are active, visited and unfinished.
 * Reset, Initialize and StartAnyIfNeeded call RescheduleMissions, which gives each inactive slot
 * its own respawn day.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Active mission progress slot. Every slot has a random mission assigned which can be rolled.
/// Also keeps track of progress and is used to process run data.
/// </summary>
public class MissionSlot
{
    /// <summary>
    /// Slot i sits at list index i; RescheduleMissions relies on this when it stores respawn times
    /// by list position.
    /// </summary>
    private static readonly List<MissionSlot> slots = new List<MissionSlot>();


    public event Action OnMissionChanged;

    public readonly int SlotIndex;

    private MissionType nextMissionType;


    public MissionSlot(int slotIndex)
    {
        SlotIndex = slotIndex;

        MissionType = Persistence.GetMissionType(slotIndex);
        // When no mission type comes back for this slot, the slot is marked inactive so
        // StartIfNeeded can fill it later.
        if (MissionType == null)
        {
            Persistence.SetMissionSlotActive(slotIndex, false);
        }
    }


    public static IEnumerable<MissionSlot> Slots
    {
        get { return slots; }
    }
    public static int SlotCount
    {
        get { return slots.Count; }
    }

    public bool IsActive
    {
        get { return Persistence.IsMissionSlotActive(SlotIndex); }
    }
    public bool IsVisited
    {
        get { return Persistence.IsMissionVisited(SlotIndex); }
    }

    public MissionType MissionType { get; private set; }
    public int Progress
    {
        get
        {
            if (!IsActive)
            {
                return 0;
            }
            if (MissionType == null)
            {
                return 0;
            }
            // Clamped so that overshoot reports as the target and negative stored values read as
            // 0; for example, 140 out of 100 reads as 100.
            return Mathf.Clamp(MissionType.GetProgress(SlotIndex), 0, Target);
        }
    }
    public int Target
    {
        get
        {
            if (!IsActive)
            {
                return 0;
            }
            return MissionType.Target;
        }
    }
    public float NormalizedProgress
    {
        // This is float division, so an inactive slot gives 0/0, which is NaN.
        get { return Progress / (float)Target; }
    }
    public bool IsComplete
    {
        get
        {
            if (!IsActive)
            {
                return false;
            }
            return Progress >= Target;
        }
    }
    public bool IsRewardDoubled
    {
        get { return Persistence.IsMissionRewardDoubled(SlotIndex); }
        set { Persistence.SetMissionRewardDoubled(SlotIndex, value); }
    }
    
    
    public static void Initialize()
    {
        for (int i = 0; i < Monetization.Instance.MissionSlotCount; i++)
        {
            slots.Add(new MissionSlot(i));
        }

        // On first launch only, the queue is reset to the onboarding list and respawn times are
        // assigned before any slot starts.
        if (!Persistence.IsMissionsInitialized)
        {
            MissionsLibrary.SetQueueToOnboarding();
            RescheduleMissions();

            Persistence.IsMissionsInitialized = true;
        }

        StartAnyIfNeeded();
    }
    public static void StartAnyIfNeeded()
    {
        slots.ForEach((x) => x.StartIfNeeded());
        // Rescheduling after the starts means only slots that stayed inactive get new respawn
        // days.
        RescheduleMissions();
    }
    public static void ProcessAll(LevelRunData runData)
    {
        slots.ForEach((x) => x.Process(runData));
    }
    public static void ProcessAll(CompetitiveRunData runData)
    {
        slots.ForEach((x) => x.Process(runData));
    }

    /// <summary>
    /// forceStart skips the respawn-time check; the analytics dispatch runs after the new type is
    /// set, so it sees the new mission.
    /// </summary>
    public void StartIfNeeded(bool forceStart = false, bool rescheduleOthers = false)
    {
        if (IsActive)
        {
            return;
        }

        if (!forceStart)
        {
            if (!CanRespawn())
            {
                return;
            }
        }

        SetMissionType(MissionsLibrary.DequeueMission());
        Analytics.Service.DispatchMissionRespawn(this);

        Persistence.SetMissionSlotActive(SlotIndex, true);
        // Cleared so the new mission counts no runs until MarkVisited is called.
        Persistence.SetMissionVisited(SlotIndex, false);

        if (rescheduleOthers)
        {
            RescheduleMissions();
        }

        if (OnMissionChanged != null)
        {
            OnMissionChanged();
        }
    }
    public void Reset(bool force = false)
    {
        // force clears even an inactive slot; progress data is set to null, which the mission
        // types read back as zero progress.
        if (!force)
        {
            if (!IsActive)
            {
                return;
            }
        }

        SetMissionType(null);
        Persistence.SetMissionSlotActive(SlotIndex, false);
        Persistence.SetMissionProgressData(SlotIndex, null);
        IsRewardDoubled = false;

        RescheduleMissions();

        if (OnMissionChanged != null)
        {
            OnMissionChanged();
        }
    }
    public void MarkVisited()
    {
        Persistence.SetMissionVisited(SlotIndex, true);
    }
    public string GetProgressText(int progress)
    {
        return Localization.GetTranslation("mission-progress", "progress", progress, "target", Target);
    }
    public DateTime GetRespawnTime()
    {
        return Persistence.GetMissionRespawnTime(SlotIndex);
    }
    public float GetSecondsTillRespawn()
    {
        // Negative remaining time is floored at 0, so a slot that is already due reports 0
        // seconds.
        return Mathf.Max(0, (float)(GetRespawnTime() - DateTime.Now).TotalSeconds);
    }

    private static void RescheduleMissions()
    {
        // Start at tomorrow; don't just use DateTime.Now in case the player plays in two different regions.
        // Also, the days should be in succession.
        var respawnTime = DateTime.Today.AddDays(1);
        // Example: with slots 0 and 2 inactive, slot 0 respawns tomorrow and slot 2 the day after;
        // active slots are skipped without using up a day.
        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i].IsActive)
            {
                continue;
            }

            Persistence.SetMissionRespawnTime(i, respawnTime);
            respawnTime = respawnTime.AddDays(1);
        }

        // Notifications are rescheduled after every change to respawn times.
        LocalNotificationManager.Reschedule();
    }
    private void Process(LevelRunData runData)
    {
        // Runs count only for an active, unfinished slot whose mission has been visited.
        if (!IsActive)
        {
            return;
        }

        if (IsComplete)
        {
            return;
        }

        if (!IsVisited)
        {
            return;
        }

        MissionType.Process(SlotIndex, runData);

        // Checked again after processing, so only the run that reaches the target sets the
        // doubled-reward flag and sends the completion event; later runs return early above.
        if (IsComplete)
        {
            IsRewardDoubled = Monetization.Instance.HasAutoDoubleCoins();
            Analytics.Service.DispatchMissionComplete(this);
        }
    }
    /// <summary>
    /// Uses the same gating as the level-run overload; mission types that do not count competitive
    /// runs add nothing.
    /// </summary>
    private void Process(CompetitiveRunData runData)
    {
        if (!IsActive)
        {
            return;
        }

        if (IsComplete)
        {
            return;
        }

        if (!IsVisited)
        {
            return;
        }

        MissionType.Process(SlotIndex, runData);

        if (IsComplete)
        {
            IsRewardDoubled = Monetization.Instance.HasAutoDoubleCoins();
            Analytics.Service.DispatchMissionComplete(this);
        }
    }
    private void SetMissionType(MissionType type)
    {
        MissionType = type;
        Persistence.SetMissionType(SlotIndex, type);
    }
    private bool CanRespawn()
    {
        // The slot is due when the stored respawn time is at or before the current local time.
        return (Persistence.GetMissionRespawnTime(SlotIndex) - DateTime.Now).TotalSeconds <= 0;
    }
}

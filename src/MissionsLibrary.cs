using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityToolbag;

/// <summary>
/// Singleton class to gives new non-duplicate random missions and an onboarding mission queue.
/// </summary>
[CreateAssetMenu(menuName = "PriteTix/Missions Library", order = 400)]
public class MissionsLibrary : ScriptableObject
{
    private const string RESOURCE_PATH = "Content/Missions/MissionsLibrary";


    private static MissionsLibrary instance;
    /// <summary>
    /// Shared static queue; also written back to Persistence whenever it changes so the order
    /// survives restarts.
    /// </summary>
    private static List<MissionType> missionQueue;


    [SerializeField]
    [Reorderable]
    private List<MissionType> onboardingMissions = new List<MissionType>();


    public static MissionsLibrary Instance
    {
        get
        {
            if (instance == null)
            {
                instance = Resources.Load<MissionsLibrary>(RESOURCE_PATH);
            }

            return instance;
        }
    }


    /// <summary>
    /// Replaces any pending queue with a copy of the onboarding list, so those missions are handed
    /// out first and in order.
    /// </summary>
    public static void SetQueueToOnboarding()
    {
        missionQueue = new List<MissionType>();

        Instance.onboardingMissions.ForEach((x) => { missionQueue.Add(x); });

        Persistence.MissionQueue = missionQueue;
    }
    /// <summary>
    /// Tops up before removing so index 0 exists, and draws the entry that replaces it before it is
    /// removed, while its type still stands in the queue; then always persists, keeping at least
    /// SlotCount entries queued.
    /// </summary>
    public static MissionType DequeueMission()
    {
        FillMissionQueueIfNeeded(forcePersistenceUpdate: false);
        var mission = missionQueue[0];
        if (missionQueue.Count == MissionSlot.SlotCount)
        {
            missionQueue.Add(GetRandom());
        }
        missionQueue.RemoveAt(0);
        FillMissionQueueIfNeeded(forcePersistenceUpdate: true);
        return mission;
    }
    /// <summary>
    /// An out-of-range index logs an error and returns a fresh random mission that is not added to
    /// the queue.
    /// </summary>
    public static MissionType GetQueuedMission(int index)
    {
        FillMissionQueueIfNeeded(forcePersistenceUpdate: false);

        if (index >= missionQueue.Count)
        {
            Debug.LogError("Queued mission index out of bounds!");
            return GetRandom();
        }

        return missionQueue[index];
    }

    
    /// <summary>
    /// Picks an unlocked type not already in a slot or queue, compared by class, so two assets of
    /// one class never coexist. If everything is excluded it logs and picks from all types, locked
    /// or duplicate included.
    /// </summary>
    private static MissionType GetRandom()
    {
        // List of non-duplicate mission types
        List<MissionType> possibilities = new List<MissionType>(MissionType.LoadAll());
        possibilities.RemoveAll((x) => { return !x.IsUnlocked(); });

        // Remove missions types that are currently selected
        foreach (var slot in MissionSlot.Slots)
        {
            if (slot.MissionType == null)
            {
                continue;
            }

            possibilities.RemoveAll((x) => { return x.GetType() == slot.MissionType.GetType(); });
        }

        // Load queue if not yet loaded
        if (missionQueue == null)
        {
            missionQueue = Persistence.MissionQueue;
        }

        // Remove queued mission types
        foreach (var missionType in missionQueue)
        {
            possibilities.RemoveAll((x) => { return x.GetType() == missionType.GetType(); });
        }

        if(possibilities.Count == 0)
        {
            Debug.LogError("No random mission type could be given as all types are excluded.");
            return new List<MissionType>(MissionType.LoadAll()).GetRandom();
        }

        return possibilities.GetRandom();
    }
    private static void FillMissionQueueIfNeeded(bool forcePersistenceUpdate)
    {
        if (missionQueue == null)
        {
            missionQueue = Persistence.MissionQueue;
        }
        
        var updateNeeded = false;
        // With zero slots nothing is added, and DequeueMission would then index an empty list.
        while (missionQueue.Count < MissionSlot.SlotCount)
        {
            missionQueue.Add(GetRandom());
            updateNeeded = true;
        }

        if (updateNeeded || forcePersistenceUpdate)
        {
            Persistence.MissionQueue = missionQueue;
        }
    }
}

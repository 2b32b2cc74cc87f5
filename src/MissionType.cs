/*
 * Base for mission assets: each one carries a title, an integer target, a coin reward and unlock
 * rules, and subclasses decide how run data becomes stored progress for a slot. All mission assets
 * are loaded from one Resources folder and cached; outside play mode the cache is rebuilt on every
 * LoadAll call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All missions that you can have.
/// </summary>
public abstract class MissionType : ScriptableObject
{
    private static List<MissionType> loadedResources;


    [SerializeField]
    private LocalizedText title;
    [SerializeField]
    private int target;
    [SerializeField]
    private int coinReward;
    [SerializeField]
    private RewardRequirement requirement;
    [SerializeField]
    private List<Reward> prerequisites;


    public string Key
    {
        // The asset's name serves as the identifier that Find matches against.
        get { return name; }
    }
    public LocalizedText Title
    {
        get { return title; }
    }
    public int Target
    {
        get { return target; }
    }
    public int CoinReward
    {
        // The reward is scaled by the experience bonus factor and rounded up; for example, 50
        // coins with a factor of 1.25 gives 62.5, which becomes 63.
        get { return Mathf.CeilToInt(coinReward * Monetization.Instance.GetExperienceLevelCoinRewardBonusFactor()); }
    }


    public abstract void Process(int slotIndex, LevelRunData runData);
    public abstract int GetProgress(int slotIndex);
    public abstract string GetTranslatedInfo();
    public abstract string GetTranslatedProgressTitle();


    public static IEnumerable<MissionType> LoadAll()
    {
        if (loadedResources == null || !Application.isPlaying)
        {
            loadedResources = new List<MissionType>(Resources.LoadAll<MissionType>("Content/Missions/Missions"));
        }

        return loadedResources;
    }
    public static MissionType Find(string key)
    {
        if (loadedResources == null)
        {
            LoadAll();
        }

        return loadedResources.Find((x) => x.Key == key);
    }


    /// <summary>
    /// By default competitive runs are ignored; IntMissionType overrides this.
    /// </summary>
    public virtual void Process(int slotIndex, CompetitiveRunData runData)
    {

    }
    public bool IsUnlocked()
    {
        // A mission is unlocked only when the requirement check passes and no prerequisite reward
        // is still locked; an empty prerequisite list passes.
        return requirement.Check() && prerequisites.Find((y) => !RewardHelper.IsUnlocked(y)) == null;
    }

}

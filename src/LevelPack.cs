using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of levels that is unlocked as a reward and then has its airstrip constructed for coins.
/// Star and medal counts are summed from each level's saved results in Persistence, so they change
/// as soon as a level result is stored.
/// </summary>
[CreateAssetMenu(menuName = "PriteTix/Level Pack", order = 200)]
public class LevelPack : ScriptableObject, IReward
{
    [SerializeField, AssetDropdown("Audio/SFX/UI/Animation/Rewards", typeof(AudioSource), true)] private AudioSource rewardSoundOverride;

    [SerializeField] private LocalizedText title;
    [SerializeField] private RewardRequirement rewardRequirement;
    [SerializeField, AssetDropdown("Creation/Themes", typeof(Theme), true)] private Theme theme;
    [SerializeField] private Sprite thumbnail;
    [SerializeField] private Sprite timeTrialsRewardSprite;
    [SerializeField] private List<Level> levels;
    [SerializeField] private int price;
    /// <summary>
    /// Stars the pack must hold for each level after the first: with 2, the fourth level (index 3)
    /// opens at 6 of the 9 stars its three predecessors offer.
    /// </summary>
    [SerializeField] private int levelStarsRequiredStep = 2;
    [SerializeField] private bool isInProduction;
    [SerializeField] private bool isStartOfPage;

    /// <summary>
    /// The packs of the level pack library, in library order.
    /// </summary>
    public static IEnumerable<LevelPack> LoadAll()
    {
        return LevelPackLibrary.Instance.Packs;
    }

    public LocalizedText Title { get { return title; } }
    public List<Level> Levels { get { return levels; } }
    /// <summary>
    /// Coins to construct the airstrip once the pack is unlocked; 0 constructs it for free.
    /// </summary>
    public int Price { get { return price; } }
    public Theme Theme { get { return theme; } }
    public Sprite Thumbnail { get { return thumbnail; } }
    /// <summary>
    /// Created and assigned by Reward.LoadRewards; it is achieved with all stars in the pack.
    /// </summary>
    public Reward TimeTrialsReward { get; set; }
    public Sprite TimeTrialsRewardSprite { get { return timeTrialsRewardSprite; } }
    public bool IsInProduction { get { return isInProduction; } }
    /// <summary>
    /// The pack select screen starts a new page with this pack.
    /// </summary>
    public bool IsStartOfPage { get { return isStartOfPage; } }

    public int StarCountMax { get { return levels.Count * Level.STAR_COUNT_MAX; } }

    public int AchievedStarCount
    {
        get
        {
            int count = 0;
            foreach (Level level in levels)
            {
                if (level != null)
                {
                    count += Persistence.GetLevelAchievedStarCount(level.Key);
                }
            }
            return count;
        }
    }

    public int AchievedGoldMedalCount { get { return GetGoldMedalsCount(); } }

    public RewardStatus RewardStatus { get; set; }
    public LocalizedText RewardTitle { get { return Title; } }
    public Sprite RewardSprite { get { return thumbnail; } }
    public RewardRequirement RewardRequirement { get { return rewardRequirement; } set { rewardRequirement = value; } }
    public RewardWidget RewardWidgetPrefab { get { return RewardWidget.Load("LevelPack"); } }
    public IEnumerable<IReward> Prerequisites { get { return null; } }
    public IEnumerable<IReward> RequiredRewardShows { get { return null; } }
    public AudioSource RewardSoundOverride { get { return rewardSoundOverride; } }

    /// <summary>
    /// Stars the pack must hold before the level opens; 0 for the first level and for a level
    /// that is not in this pack.
    /// </summary>
    public int LevelStarsRequired(Level level)
    {
        int index = levels.IndexOf(level);
        return index <= 0 ? 0 : index * levelStarsRequiredStep;
    }

    /// <summary>
    /// Only the pack's stars count here; whether the pack itself is unlocked and constructed is
    /// checked separately by the callers.
    /// </summary>
    public bool IsLevelUnlocked(Level level)
    {
        return levels.Contains(level) && AchievedStarCount >= LevelStarsRequired(level);
    }

    public bool IsAirstripConstructed()
    {
        return Persistence.IsLevelPackConstructed(this);
    }

    public void ConstructAirstrip()
    {
        Persistence.ConstructLevelPack(this);
    }

    /// <summary>
    /// False until Reward.LoadRewards has created the time-trials reward.
    /// </summary>
    public bool IsTimeTrialsUnlocked()
    {
        return RewardHelper.IsUnlocked(TimeTrialsReward);
    }

    /// <summary>
    /// Counts the levels whose stored best time earns gold. Medals only count once time trials are
    /// unlocked for the level, as in Level.GetPersistenceTimeMedal.
    /// </summary>
    public int GetGoldMedalsCount()
    {
        int count = 0;
        foreach (Level level in levels)
        {
            if (level != null && level.GetPersistenceTimeMedal() == TimeMedal.Gold)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Like the stars, a pack without levels counts as complete.
    /// </summary>
    public bool AreAllMedalsAchieved()
    {
        return GetGoldMedalsCount() >= levels.Count;
    }

    public bool IsAnyMedalAchieved()
    {
        foreach (Level level in levels)
        {
            if (level != null && level.GetPersistenceTimeMedal() != TimeMedal.None)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Position in the level pack library, or -1 for a pack the library does not hold.
    /// </summary>
    public int GetPackIndex()
    {
        return LevelPackLibrary.Instance.Packs.IndexOf(this);
    }

    public int CompareToLevelPack(LevelPack other)
    {
        return GetPackIndex().CompareTo(other.GetPackIndex());
    }

    // Coin rewards. The amounts are set in Monetization and, like the other coin rewards, raised by
    // the experience level bonus factor.

    /// <summary>
    /// Monetization.LevelStarCoinRewards holds one amount per star count, starting at one star;
    /// no stars earn nothing.
    /// </summary>
    public int GetStarCoinReward(int starCount)
    {
        int[] rewards = Monetization.Instance.LevelStarCoinRewards;
        if (starCount <= 0 || rewards == null || rewards.Length == 0)
        {
            return 0;
        }
        return WithExperienceBonus(rewards[Mathf.Min(starCount, rewards.Length) - 1]);
    }

    public int GetMedalCoinReward(TimeMedal medal)
    {
        return WithExperienceBonus(Monetization.Instance.GetMedalCoinReward(medal));
    }

    public int GetFirstTimeAllStarsInLevelCoinReward()
    {
        return WithExperienceBonus(Monetization.Instance.LevelFirstTimeFullScoreCoinReward);
    }

    public int GetFirstTimeGoldMedalCoinReward()
    {
        return WithExperienceBonus(Monetization.Instance.LevelFirstTimeGoldMedalReward);
    }

    public int GetAllStarsCoinReward()
    {
        return WithExperienceBonus(Monetization.Instance.LevelAllStarCoinReward);
    }

    public int GetAllMedalsCoinReward()
    {
        return WithExperienceBonus(Monetization.Instance.LevelAllMedalsCoinReward);
    }

    private static int WithExperienceBonus(int coins)
    {
        return Mathf.CeilToInt(coins * Monetization.Instance.GetExperienceLevelCoinRewardBonusFactor());
    }
}

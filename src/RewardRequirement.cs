/*
 * Describes one serialized condition for a reward, chosen by the Type enum and backed by whichever
 * asset or number fields that type uses. Check reads saved progress from Persistence to decide
 * whether the condition holds, and GetProgress gives the matching current and target pair.
 * GetTranslatedHint builds a localized description of the condition. CompareTo orders requirements
 * first by type, then by a type-specific value. Initialize must receive the owning reward before
 * RemoteSettingsPrefix is read, because that prefix comes from the reward's title keyword.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Describes what is needed to gain the rewards.
/// </summary>
[Serializable]
public class RewardRequirement : IRemoteTweakable
{
    // ------------ SERIALIZABLE ------------
    public enum Type
    {
        /// <summary>
        /// Serialization stores these integer values, so renumbering an existing member changes
        /// what saved assets read back. CompareTo also uses these numbers to order requirements of
        /// different types.
        /// </summary>
        None,
        BuyWithCoins = 3,
        ExperienceLevel = 4,
        LandmarkDiscovery = 5,
        ThemeVisit = 10,
        AllStarsInPack = 20,
        SurivalHighscore = 30,
        AllMedalsInPack = 40,
        Quest = 50,
        FlyDistance = 60,
        SwimDistance = 70,
        PriteTixes = 80,
        BombGains = 90,
        AcrobaticFlushes = 100,
        Dribbles = 110,
        CompletedMissions = 120,
        OwnPlanes = 130,
        TotalLevelStars = 140,
        TotalGoldMedals = 150,
        SurvivalCumulativeScore = 160,
        Revives = 170,
        CompetitiveWins = 180,
        CompetitiveHighestLeagueSeasonal = 190,
        CompetitiveHighestLeagueAllTime = 200
    }

    /// <summary>
    /// Selects which of the fields below apply; Check, GetProgress and the hint ignore fields the
    /// type does not use, even if they hold values.
    /// </summary>
    [SerializeField] private Type type;

    /// <summary>
    /// Used by SurivalHighscore in place of amount, both in Check and in GetProgress.
    /// </summary>
    [SerializeField] private int minSurvivalHighscore;
    [SerializeField, AssetDropdown("Creation/Themes", typeof(Theme), false)] private Theme survivalThemeVisit;
    [SerializeField, AssetDropdown("Content/Levels", typeof(LevelPack), false)] private LevelPack fullScorePack;
    [SerializeField, AssetDropdown("Content/Levels", typeof(LevelPack), false)] private LevelPack fullMedalPack;
    /// <summary>
    /// Used by the Quest type; its enum name also forms that type's hint key.
    /// </summary>
    [SerializeField] private Quest quest;
    [SerializeField, AssetDropdown("Creation/Themes", typeof(Landmark), false)] private Landmark landmark;
    /// <summary>
    /// Optional plane for the per-plane statistic types; when it is null, the hint uses the key
    /// without the "-with-plane" suffix.
    /// </summary>
    [SerializeField, AssetDropdown("Content/Planes", typeof(Plane), false)] private Plane plane;
    /// <summary>
    /// When set, OwnPlanes counts only unlocked planes whose Bundle equals this bundle, and the
    /// hint key gains "-in-bundle".
    /// </summary>
    [SerializeField, AssetDropdown("Content/Planes", typeof(PlaneBundle), false)] private PlaneBundle planeBundle;
    [SerializeField, AssetDropdown("Content/Competitive/Leagues", typeof(CompetitiveLeague), false)] private CompetitiveLeague competitiveLeague;
    /// <summary>
    /// Together with year, picks the season used by the seasonal league check and by
    /// IsRewardForCurrentSeason.
    /// </summary>
    [SerializeField] private Month month;
    [SerializeField] private int year;
    /// <summary>
    /// Shared target number whose meaning depends on type: a level, distance, count or coin price.
    /// </summary>
    [SerializeField, RemoteValue] private int amount;

    // ----------------- API ----------------
    public enum Month
    {
        /// <summary>
        /// Values start at 1, so casting to int gives a DateTime month directly: January becomes 1
        /// and December becomes 12.
        /// </summary>
        January = 1,
        Febuary = 2,
        March = 3,
        April = 4,
        May = 5,
        June = 6,
        July = 7,
        August = 8,
        September = 9,
        October = 10,
        November = 11,
        December = 12
    }
    
    /// <summary>
    /// Set only by Initialize; null until then.
    /// </summary>
    private IReward parentReward;

    public Type RequirementType => type;

    public int Amount
    {
        get { return amount; }
        set { amount = value; }
    }

    public Landmark Landmark => landmark;

    public CompetitiveLeague League => competitiveLeague;

    public string RemoteSettingsPrefix
    {
        // Throws a NullReferenceException if Initialize has not been called, because parentReward
        // is still null.
        get { return parentReward.RewardTitle.Keyword; }
    }
    
    public void Initialize(IReward reward)
    {
        parentReward = reward;
    }
    
    /// <summary>
    /// Returns reward requirement of reaching full stars score in a given level pack.
    /// </summary>
    public static RewardRequirement GetFullLevelPackScoreRequirement(LevelPack targetPack)
    {
        // Builds a requirement in code instead of from serialized data; only type and the pack are
        // set, and every other field keeps its default.
        var requirement = new RewardRequirement();
        requirement.type = Type.AllStarsInPack;
        requirement.fullScorePack = targetPack;
        return requirement;
    } 
    
    /// <summary>
    /// Returns reward requirement of reaching experience level.
    /// </summary>
    public static RewardRequirement GetExperieneLevelRequirement(int level)
    {
        var requirement = new RewardRequirement();
        requirement.type = Type.ExperienceLevel;
        // The level goes into amount, and Check compares it with >=, so a target of 5 is met at
        // level 5 or higher.
        requirement.amount = level;
        return requirement;
    }
    
    /// <summary>
    /// Returns true if the reward requirements are met.
    /// </summary>
    public bool Check(IReward reward = null)
    {
        // Every numeric case uses >=, so reaching the target exactly counts as met; for example,
        // amount 100 with a saved fly distance of 100 returns true.
        switch (type)
        {
            case Type.ExperienceLevel:
                return Persistence.ExperienceLevel >= amount;
            case Type.SurivalHighscore:
                return Persistence.GetSurvivalHighscore() >= minSurvivalHighscore;
            case Type.LandmarkDiscovery:
                // A missing landmark counts as met, so it does not block the reward forever.
                if (landmark == null)
                {
                    Debug.LogWarning("Can't find landmark in reward requirement.");
                    return true;
                }
                return Persistence.GetLandmarkDiscovered(landmark);
            case Type.ThemeVisit:
                return Persistence.GetSurvivalThemeVisited(survivalThemeVisit);
            case Type.AllStarsInPack:
                // Met once the pack's achieved star count reaches its maximum, which is the same
                // pair GetProgress reports.
                return fullScorePack.AchievedStarCount >= fullScorePack.StarCountMax;
            case Type.AllMedalsInPack:
                return fullMedalPack.AreAllMedalsAchieved();
            case Type.BuyWithCoins:
                // Purchases are looked up per reward, so without a reward the requirement counts
                // as unmet.
                if (reward == null) return false;
                return Persistence.IsRewardBought(reward);
            case Type.Quest:
                return Persistence.IsQuestCompleted(quest);
            case Type.FlyDistance:
                return Persistence.GetFlyDistance(plane) >= amount;
            case Type.SwimDistance:
                return Persistence.GetSwimDistance(plane) >= amount;
            case Type.PriteTixes:
                return Persistence.GetFlushCount(plane) >= amount;
            case Type.BombGains:
                return Persistence.GetBombGains(plane) >= amount;
            case Type.AcrobaticFlushes:
                return Persistence.GetAcrobaticFlushCount(plane) >= amount;
            case Type.Dribbles:
                return Persistence.GetDribbleCount(plane) >= amount;
            case Type.SurvivalCumulativeScore:
                return Persistence.GetSurvivalCumulativeScore(plane) >= amount;
            case Type.Revives:
                return Persistence.GetRevives(plane) >= amount;
            case Type.CompetitiveWins:
                return Persistence.GetCompetitiveWins(plane) >= amount;
            case Type.CompetitiveHighestLeagueAllTime:
                // Maps the all-time best star total to a league and compares league indices, so
                // any league with an index at or above the target's passes.
                CompetitiveLeague allTimeStarLeague = Competitive.GetLeague(Persistence.CompetitiveHighestStarsAllTime);
                return allTimeStarLeague.LeagueIndex >= competitiveLeague.LeagueIndex;
            case RewardRequirement.Type.CompetitiveHighestLeagueSeasonal:
                // Day 1 of the configured month; only the year and month of this date are compared
                // below.
                DateTime targetDate = new DateTime(year, (int)month, 1);
                bool isLater = Competitive.ServerDate.Month > targetDate.Month;
                bool isMoreLater = Competitive.ServerDate.Year > targetDate.Year;
                bool isSameYear = Competitive.ServerDate.Year == targetDate.Year;
                // Met only once the server date is past the target month. With a target of month 3
                // in year Y, month 4 of Y or any month of Y+1 passes, while month 3 of Y or
                // earlier returns false.
                bool isDateReachable = isMoreLater || (isSameYear && isLater);
                if (!isDateReachable)
                {
                    return false;
                }
                // Reads the highest star total saved for that season, then maps it to a league the
                // same way as the all-time case.
                int seasonalStars = Persistence.GetCompetitiveSeasonHighestStars(targetDate);
                CompetitiveLeague seasonalStarLeague = Competitive.GetLeague(seasonalStars);
                return seasonalStarLeague.LeagueIndex >= competitiveLeague.LeagueIndex;
            case Type.CompletedMissions:
                return Persistence.CompletedMissionsCount >= amount;
            case Type.OwnPlanes:
                return GetCurrentPlaneCount() >= amount;
            case Type.TotalLevelStars:
                return Persistence.TotalAchievedStarCount >= amount;
            case Type.TotalGoldMedals:
                return Persistence.TotalGoldMedalCount >= amount;
            // A None requirement is met unconditionally.
            case Type.None:
                return true;
            default:
                // Reached only when the stored value matches no member, because every member has a
                // case above.
                Debug.LogError("Reward requirement '" + type + "' of '" + reward.RewardTitle.Keyword + "' reward is not supported.");
                return false;
        }
    }
    
    /// <summary>
    /// Returns true if hint for the reward requirement is supported. False otherwise.
    /// </summary>
    public bool HasHint()
    {
        // Every type except None counts as having a hint, even though None also has its own key in
        // GetTranslatedHint.
        return type != Type.None;
    }
    
    /// <summary>
    /// Returns a description string of requirement suitable for hints.
    /// </summary>
    public string GetTranslatedHint()
    {
        // Each translation key receives name and value pairs for its placeholders; for example,
        // the experience hint fills "level" with amount.
        switch (type)
        {
            case Type.None:
                return Localization.GetTranslation("reward-hint-none");
            case Type.ExperienceLevel:
                return Localization.GetTranslation("reward-hint-experience-level", "level", amount);
            case Type.SurivalHighscore:
                return Localization.GetTranslation("reward-hint-highscore", "score", minSurvivalHighscore);
            case Type.LandmarkDiscovery:
                return Localization.GetTranslation("reward-hint-landmark-discovery", "landmark", landmark.Title.Translation);
            case Type.ThemeVisit:
                return Localization.GetTranslation("reward-hint-theme-visit", "theme", survivalThemeVisit.Title.Translation);
            case Type.AllStarsInPack:
                return Localization.GetTranslation("reward-hint-full-score-level-pack", "pack", fullScorePack.Title.Translation);
            case Type.AllMedalsInPack:
                return Localization.GetTranslation("reward-hint-full-medal-level-pack", "pack", fullMedalPack.Title.Translation);
            case Type.CompletedMissions:
                return Localization.GetTranslation("reward-hint-completed-missions", "target", amount);
            case Type.CompetitiveHighestLeagueSeasonal:
            case Type.CompetitiveHighestLeagueAllTime:
                return Localization.GetTranslation("reward-hint-competitive-highest-league", "league", competitiveLeague.Title.Translation);
            case Type.BuyWithCoins:
                return Localization.GetTranslation("reward-hint-buy-with-coins", "price", StringHelper.AbbreviateInt(amount, 4));   //reward requirement price is also the price of reward in the Shop, no target check will ever happen
            case Type.FlyDistance:
                return GetPlaneStatisticHint("fly-distance", Persistence.GetFlyDistance(plane));
            case Type.SwimDistance:
                return GetPlaneStatisticHint("swim-distance", Persistence.GetSwimDistance(plane));
            case Type.PriteTixes:
                return GetPlaneStatisticHint("flush-fires", Persistence.GetFlushCount(plane));
            case Type.BombGains:
                return GetPlaneStatisticHint("gain-bombs", Persistence.GetBombGains(plane));
            case Type.AcrobaticFlushes:
                return GetPlaneStatisticHint("flush-acrobatic", Persistence.GetAcrobaticFlushCount(plane));
            case Type.Dribbles:
                return GetPlaneStatisticHint("dribbles", Persistence.GetDribbleCount(plane));
            case Type.SurvivalCumulativeScore:
                return GetPlaneStatisticHint("cumulative-survival-score", Persistence.GetSurvivalCumulativeScore(plane));
            case Type.Revives:
                return GetPlaneStatisticHint("revives", Persistence.GetRevives(plane));
            case Type.CompetitiveWins:
                return GetPlaneStatisticHint("competitive-wins", Persistence.GetCompetitiveWins(plane));
            case Type.TotalLevelStars:
                return Localization.GetTranslation("reward-hint-total-level-stars", "target", amount);
            case Type.TotalGoldMedals:
                return Localization.GetTranslation("reward-hint-total-gold-medals", "target", amount);
            case Type.OwnPlanes:
                // Suffixes are added in a fixed order. With a bundle and amount 1 the key becomes
                // "reward-hint-own-planes-in-bundle-single". With neither, it stays
                // "reward-hint-own-planes".
                string rewardKeyPostfix = "";
                if(planeBundle != null)
                {
                    rewardKeyPostfix += "-in-bundle";
                }
                if(amount == 1)
                {
                    rewardKeyPostfix += "-single";
                }
                // Passes an empty bundle name when no bundle is set, so every variant of the key
                // receives the same three placeholders.
                return Localization.GetTranslation("reward-hint-own-planes" + rewardKeyPostfix, "current", GetCurrentPlaneCount(), "target", amount, "bundle", planeBundle == null ? string.Empty : planeBundle.Title.Translation);
            case Type.Quest:
                // The quest's enum name is converted to a lower-dash suffix, so each quest needs
                // its own translation key.
                return Localization.GetTranslation("reward-hint-quest-" + StringHelper.PascalToLowerDash(quest.ToString()));
            default:
                Debug.LogWarning("Reward requirement '" + type + "' hint is not supported.");
                // Callers receive null only when the stored value matches no member.
                return null;
        }
    }

    /// <summary>
    /// Returns true if the reward in question is a prize for completing a level pack with full score.
    /// </summary>
    public bool IsRewardForFullScoreInPack(LevelPack pack)
    {
        // The type test is needed because fullScorePack may still hold a pack on requirements of
        // another type.
        return type == Type.AllStarsInPack && fullScorePack == pack;
    }

    /// <summary>
    /// Returns true if the reward in question is a prize for completing a level pack with all medals.
    /// </summary>
    public bool IsRewardForAllMedalsInPack(LevelPack pack)
    {
        return type == Type.AllMedalsInPack && fullMedalPack == pack;
    }

    /// <summary>
    /// Returns true if the reward in question is a prize for buying the starter pack.
    /// Returns false otherwise.
    /// </summary>
    public bool IsRewardForStarterPack()
    {
        // Checks the type as well, because quest may hold a value on requirements of other types.
        return RequirementType == Type.Quest && quest == Quest.BuyStarterPack;
    }
    
    /// <summary>
    /// Returns true if the reward in question is a prize for subscribing.
    /// Returns false otherwise.
    /// </summary>
    public bool IsRewardForSubscribing()
    {
        return RequirementType == Type.Quest && quest == Quest.Subscribe;
    }
    
    /// <summary>
    /// Returns true if reward's target league is achieved in the competitive season or all time.
    /// </summary>
    public bool IsTargetLeagueAchieved(CompetitiveLeague bestLeague)
    {
        // Uses the same index comparison as Check: an equal or higher LeagueIndex counts as
        // achieved.
        return bestLeague.LeagueIndex >= competitiveLeague.LeagueIndex;
    }
    
    /// <summary>
    /// Returns true if reward's target month and year match current server month and year.
    /// </summary>
    public bool IsRewardForCurrentSeason()
    {
        // Unlike the seasonal case in Check, which needs the server date to be past the target
        // month, this is true only during the target month itself.
        return Competitive.ServerDate.Year == year && Competitive.ServerDate.Month == (int)month;
    }

    /// <summary>
    /// Retrieves current progress and target progress values of the reward requirement.
    /// </summary>
    public void GetProgress(out int current, out int target)
    {
        // Most types take their target from amount. Star and medal packs take it from the pack,
        // and highscores take it from minSurvivalHighscore.
        switch (RequirementType)
        {
            case Type.ExperienceLevel:
                current = Persistence.ExperienceLevel;
                target = amount;
                break;
            case Type.AllStarsInPack:
                current = fullScorePack.AchievedStarCount;
                target = fullScorePack.StarCountMax;
                break;
            case Type.SurivalHighscore:
                current = Persistence.GetSurvivalHighscore();
                target = minSurvivalHighscore;
                break;
            case Type.AllMedalsInPack:
                // Medal progress counts gold medals against the pack's level count, while Check
                // asks the pack directly whether all medals are achieved.
                current = fullMedalPack.GetGoldMedalsCount();
                target = fullMedalPack.Levels.Count;
                break;
            case Type.FlyDistance:
                current = Persistence.GetFlyDistance(plane);
                target = amount;
                break;
            case Type.SwimDistance:
                current = Persistence.GetSwimDistance(plane);
                target = amount;
                break;
            case Type.PriteTixes:
                current = Persistence.GetFlushCount(plane);
                target = amount;
                break;
            case Type.BombGains:
                current = Persistence.GetBombGains(plane);
                target = amount;
                break;
            case Type.AcrobaticFlushes:
                current = Persistence.GetAcrobaticFlushCount(plane);
                target = amount;
                break;
            case Type.Dribbles:
                current = Persistence.GetDribbleCount(plane);
                target = amount;
                break;
            case Type.SurvivalCumulativeScore:
                current = Persistence.GetSurvivalCumulativeScore(plane);
                target = amount;
                break;
            case Type.Revives:
                current = Persistence.GetRevives(plane);
                target = amount;
                break;
            case Type.CompetitiveWins:
                current = Persistence.GetCompetitiveWins(plane);
                target = amount;
                break;
            case Type.CompletedMissions:
                current = Persistence.CompletedMissionsCount;
                target = amount;
                break;
            case Type.OwnPlanes:
                current = GetCurrentPlaneCount();
                target = amount;
                break;
            case Type.TotalLevelStars:
                current = Persistence.TotalAchievedStarCount;
                target = amount;
                break;
            case Type.TotalGoldMedals:
                current = Persistence.TotalGoldMedalCount;
                target = amount;
                break;
            default:
                // Types with no numeric measure, such as quests, landmarks, themes, leagues,
                // purchases and None, report 0 of 1, which keeps the target above zero.
                current = 0;
                target = 1;
                break;
        }
    }

    /// <summary>
    /// Compares one reward requirement to another.
    /// </summary>
    public int CompareTo(RewardRequirement other)
    {
        // Returns a negative, zero or positive result. Different types order by their enum values,
        // equal types by a type-specific key, and equal types with no key compare as equal.
        RewardRequirement.Type otherType = other.RequirementType;

        // Guard against missing optional properties that may result to comparing trash values.
        switch (RequirementType)
        {
            // A null asset on this requirement makes the pair compare as equal, whatever the other
            // requirement holds.
            case Type.LandmarkDiscovery:
                if (landmark == null) return 0;
                break;
            case Type.ThemeVisit:
                if (survivalThemeVisit == null) return 0;
                break;
            case Type.AllStarsInPack:
                if (fullScorePack == null) return 0;
                break;
            case Type.AllMedalsInPack:
                if (fullMedalPack == null) return 0;
                break;
        }

        // Fist compare by requirement type.
        if(otherType == RequirementType)
        {
            switch(RequirementType)
            {
                case Type.None:
                    break;
                case Type.SurivalHighscore:
                    return minSurvivalHighscore.CompareTo(other.minSurvivalHighscore);
                case Type.ThemeVisit:
                    // Theme visits order by the Order of their theme group, so two themes in the
                    // same group compare as equal.
                    return survivalThemeVisit.ThemeGroup.Order.CompareTo(other.survivalThemeVisit.ThemeGroup.Order);
                case Type.LandmarkDiscovery:
                    // Landmarks order by title keyword through string.CompareTo, which compares
                    // using the current culture.
                    return landmark.Title.Keyword.CompareTo(other.landmark.Title.Keyword);
                case Type.AllStarsInPack:
                    // Pack requirements order by each pack's index, as GetPackIndex reports it.
                    return fullScorePack.GetPackIndex().CompareTo(other.fullScorePack.GetPackIndex());
                case Type.AllMedalsInPack:
                    return fullMedalPack.GetPackIndex().CompareTo(other.fullMedalPack.GetPackIndex());
                case Type.Quest:
                    // Quests compare by their underlying enum values.
                    return quest.CompareTo(other.quest);
                case Type.CompetitiveHighestLeagueSeasonal:
                    return competitiveLeague.LeagueIndex.CompareTo(other.competitiveLeague.LeagueIndex);
                case Type.CompetitiveHighestLeagueAllTime:
                    return competitiveLeague.LeagueIndex.CompareTo(other.competitiveLeague.LeagueIndex);
                case Type.BuyWithCoins:
                case Type.ExperienceLevel:
                case Type.FlyDistance:
                case Type.SwimDistance:
                case Type.PriteTixes:
                case Type.BombGains:
                case Type.AcrobaticFlushes:
                case Type.Dribbles:
                case Type.SurvivalCumulativeScore:
                case Type.Revives:
                case Type.CompetitiveWins:
                    // Plain-number types order by amount; for example, a price of 500 coins sorts
                    // before one of 1000.
                    return amount.CompareTo(other.amount);
            }
        }
        else
        {
            // For example, ExperienceLevel (4) sorts before Quest (50), whatever their amounts.
            return RequirementType.CompareTo(other.RequirementType);
        }
        
        // Reached for equal types with no case above: None, CompletedMissions, OwnPlanes,
        // TotalLevelStars and TotalGoldMedals, which therefore compare as equal.
        return 0;
    }
    
    private string GetPlaneStatisticHint(string key, int currentAmount)
    {
        // Produces keys such as "reward-hint-fly-distance", or
        // "reward-hint-fly-distance-with-plane" plus the plane's title when a plane is set.
        string hintKey = "reward-hint-" + key;
        if(plane == null)
        {
            return Localization.GetTranslation(hintKey, "current", currentAmount, "target", amount);
        }
        else
        {
            return Localization.GetTranslation(hintKey + "-with-plane", "current", currentAmount, "target", amount, "plane", plane.Title.Translation);
        }
    }

    private int GetCurrentPlaneCount()
    {
        int count = 0;
        // Counts unlocked planes only, limited to planeBundle when one is set; locked planes are
        // skipped before the bundle test.
        Plane[] planes = Plane.LoadAll().ToArray();

        for (int i = 0; i < planes.Length; ++i)
        {
            if (!RewardHelper.IsUnlocked(planes[i]))
            {
                continue;
            }
            
            if(planeBundle == null || planes[i].Bundle == planeBundle)
            {
                count++;
            }
        }
        return count;
    }
}

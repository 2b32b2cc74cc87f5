/*
 * Extension methods over IReward that derive unlock state, buyability, hints and sort order from
 * prerequisites, status and requirement.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public static class RewardHelper
{
    /// <summary>
    /// Recursive: a reward is unlocked only if every prerequisite is unlocked and its own status is
    /// achieved. A null reward counts as locked.
    /// </summary>
    public static bool IsUnlocked(this IReward reward)
    {
        if (reward == null)
        {
            return false;
        }

        if (reward.Prerequisites != null)
        {
            foreach (IReward prerequisite in reward.Prerequisites)
            {
                if (!prerequisite.IsUnlocked())
                {
                    return false;
                }
            }
        }

        if (!reward.RewardStatus.IsAchieved)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only checks that the prerequisites are unlocked and that the requirement type is
    /// BuyWithCoins; it does not look at the achieved status.
    /// </summary>
    public static bool IsBuyable(this IReward reward)
    {
        if (reward == null)
        {
            return false;
        }

        if (reward.Prerequisites != null)
        {
            foreach (IReward prerequisite in reward.Prerequisites)
            {
                if (!prerequisite.IsUnlocked())
                {
                    return false;
                }
            }
        }

        return reward.RewardRequirement.RequirementType == RewardRequirement.Type.BuyWithCoins;
    }

    /// <summary>
    /// Descends into the first locked prerequisite, so the hint shown is for the deepest thing
    /// still blocking the reward.
    /// </summary>
    public static string GetHint(this IReward reward)
    {
        if (reward == null)
        {
            return null;
        }

        // Get hint of prerequisites
        if (reward.Prerequisites != null)
        {
            foreach (IReward prerequisite in reward.Prerequisites)
            {
                if (!prerequisite.IsUnlocked())
                {
                    return prerequisite.GetHint();
                }
            }
        }

        // Get hint of reward
        return reward.RewardRequirement.GetTranslatedHint();
    }

    public static int CompareTo(this IReward reward, IReward other)
    {
        // A level pack compared with a non-pack falls through to the requirement comparison.
        if (reward is LevelPack && other is LevelPack)
        {
            LevelPack pack = reward as LevelPack;
            LevelPack otherPack = other as LevelPack;

            return pack.CompareToLevelPack(otherPack);
        }

        int comparison = reward.RewardRequirement.CompareTo(other.RewardRequirement);

        if (comparison == 0)
        {
            return reward.RewardTitle.Keyword.CompareTo(other.RewardTitle.Keyword);
        }

        return comparison;
    }
}

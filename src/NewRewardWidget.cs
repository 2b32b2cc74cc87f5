using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The "new" mark of a button: it shows while any of its rewards is new, that is achieved but not
/// yet visited. Callers switch the widget's own object; the mark is a child visual.
/// </summary>
public class NewRewardWidget : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject newVisual;

    private readonly List<IReward> rewards = new List<IReward>();

    /// <summary>
    /// A reward is added once; the mark follows its RewardStatus.Visit by itself. Other changes of
    /// the status show after the next UpdateVisibility.
    /// </summary>
    public void AddReward(IReward reward, bool updateVisibility = false)
    {
        if (reward != null && !rewards.Contains(reward))
        {
            rewards.Add(reward);

            if (reward.RewardStatus != null)
            {
                reward.RewardStatus.OnVisit += UpdateVisibility;
            }
        }

        if (updateVisibility)
        {
            UpdateVisibility();
        }
    }

    public void RemoveReward(IReward reward, bool updateVisibility = false)
    {
        if (reward != null && rewards.Remove(reward) && reward.RewardStatus != null)
        {
            reward.RewardStatus.OnVisit -= UpdateVisibility;
        }

        if (updateVisibility)
        {
            UpdateVisibility();
        }
    }

    public void ClearRewards(bool updateVisibility = false)
    {
        foreach (var reward in rewards)
        {
            if (reward.RewardStatus != null)
            {
                reward.RewardStatus.OnVisit -= UpdateVisibility;
            }
        }

        rewards.Clear();

        if (updateVisibility)
        {
            UpdateVisibility();
        }
    }

    public void UpdateVisibility()
    {
        newVisual.SetActive(rewards.Exists(IsNew));
    }

    private void OnEnable()
    {
        UpdateVisibility();
    }

    private void OnDestroy()
    {
        ClearRewards();
    }

    private static bool IsNew(IReward reward)
    {
        RewardStatus status = reward.RewardStatus;

        return status != null && status.IsAchieved && !status.IsVisited;
    }
}

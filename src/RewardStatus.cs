/*
 * Caches three saved flags for one reward: achieved, shown and visited. The values are loaded from
 * Persistence by title keyword when constructed or when ForceUpdateStatusCache is called, and each
 * setter writes its value back at once. Visit marks the reward visited and raises OnVisit only if
 * it is already achieved.
 */
using System;

public class RewardStatus
{
    public event Action OnVisit;
    private bool isAchieved;
    private bool isShown;
    private bool isVisited;
    private string titleKeyword;
    /// <summary>
    /// Built through the private constructor, so it has no keyword and reads nothing from
    /// Persistence.
    /// </summary>
    public static readonly RewardStatus FullyAchievedStatus = new RewardStatus
    {
        isAchieved = true,
        isShown = true,
        isVisited = true,
    };

    public RewardStatus(string titleKeyword)
    {
        this.titleKeyword = titleKeyword;
        ForceUpdateStatusCache();
    }

    private RewardStatus() { }

    public bool IsAchieved
    {
        get
        {
            return isAchieved;
        }
        set
        {
            isAchieved = value;
            Persistence.SetRewardAchievement(titleKeyword, value);
        }
    }

    public bool IsShown
    {
        get
        {
            return isShown;
        }
        set
        {
            isShown = value;
            Persistence.SetRewardShown(titleKeyword, value);
        }
    }

    public bool IsVisited
    {
        get
        {
            return isVisited;
        }
        set
        {
            isVisited = value;
            Persistence.SetRewardVisited(titleKeyword, value);
        }
    }

    public void Visit()
    {
        if(isAchieved)
        {
            IsVisited = true;

            if(OnVisit != null)
            {
                OnVisit();
            }
        }
    }

    /// <summary>
    /// Replaces the cached values with the saved ones; needed when the saved flags change without
    /// going through these setters.
    /// </summary>
    public void ForceUpdateStatusCache()
    {
        isAchieved = Persistence.GetRewardAchievement(titleKeyword);
        isShown = Persistence.GetRewardShown(titleKeyword);
        isVisited = Persistence.GetRewardVisited(titleKeyword);
    }
}

// Stand-in for the IronSource ad SDK (IronSource, IronSourceEvents, IronSourceError,
// IronSourcePlacement), an ad service, which is not rebuilt. No ad is ever available: once the SDK
// is initialized, the IronSourceEvents component reports availability false on the next frame, and
// showRewardedVideo ends in onRewardedVideoAdShowFailedEvent. Only a test's own call,
// IronSource.Agent.StandInAdAvailable = true, makes an ad available (reported on the next frame);
// showing it then raises opened, rewarded and closed, in that order.
// IronSourceBannerPosition is not here: src holds it.
using System;
using UnityEngine;

public class IronSource
{
    public static IronSource Agent { get; } = new IronSource();

    internal bool initialized;

    /// <summary>False: no ad to show. Only a test sets it.</summary>
    public bool StandInAdAvailable { get; set; }

    public void init(string appKey)
    {
        initialized = true;
        Debug.Log("IronSource: initialized; no ads on this machine");
    }

    public void setUserId(string userId)
    {
    }

    public void shouldTrackNetworkState(bool track)
    {
    }

    public void setAdaptersDebug(bool enabled)
    {
    }

    public void validateIntegration()
    {
        Debug.Log("IronSource: no ad networks are integrated");
    }

    public void onApplicationPause(bool isPaused)
    {
    }

    public bool isRewardedVideoAvailable()
    {
        return initialized && StandInAdAvailable;
    }

    public void showRewardedVideo(string placementName)
    {
        if (!isRewardedVideoAvailable())
        {
            IronSourceEvents.ShowFailed(new IronSourceError(509, "Show Fail - No ads to show"));
            return;
        }
        IronSourceEvents.Played(new IronSourcePlacement(placementName, "reward", 1));
    }
}

/// <summary>The component that receives the SDK's messages and raises them as static events.</summary>
public class IronSourceEvents : MonoBehaviour
{
    static bool? reported;

    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdClickedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;

    void Awake()
    {
        reported = null;
    }

    void Update()
    {
        if (!IronSource.Agent.initialized)
            return;
        bool available = IronSource.Agent.isRewardedVideoAvailable();
        if (reported != available)
        {
            reported = available;
            onRewardedVideoAvailabilityChangedEvent?.Invoke(available);
        }
    }

    internal static void ShowFailed(IronSourceError error)
    {
        onRewardedVideoAdShowFailedEvent?.Invoke(error);
    }

    internal static void Played(IronSourcePlacement placement)
    {
        onRewardedVideoAdOpenedEvent?.Invoke();
        onRewardedVideoAdRewardedEvent?.Invoke(placement);
        onRewardedVideoAdClosedEvent?.Invoke();
    }
}

public class IronSourceError
{
    readonly int code;
    readonly string description;

    public IronSourceError(int errorCode, string errorDescription)
    {
        code = errorCode;
        description = errorDescription;
    }

    public int getErrorCode() => code;
    public string getDescription() => description;
    public int getCode() => code;
    public override string ToString() => code + " : " + description;
}

public class IronSourcePlacement
{
    readonly string placementName;
    readonly string rewardName;
    readonly int rewardAmount;

    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        this.placementName = placementName;
        this.rewardName = rewardName;
        this.rewardAmount = rewardAmount;
    }

    public string getPlacementName() => placementName;
    public string getRewardName() => rewardName;
    public int getRewardAmount() => rewardAmount;
}

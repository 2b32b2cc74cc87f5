using System;
using UnityEngine;

/// <summary>
/// Handles video advertisements that can reward player with extra coins.
/// </summary>
public static class Advertisement
{
    /// <summary>
    /// Additional info why advertisement failed.
    /// </summary>
    public enum FailReason
    {
        // The ad was closed or skipped by the player.
        Cancelled,

        // The ad failed/skipped for a reason other than a known one.
        Unknown
    }
    
    // Provider variables
    private const string PROVIDER_NAME = "IronSource";
    
    private const string IRON_SOURCE_ANDROID_KEY = "YOUR_IRONSOURCE_ANDROID_APP_KEY";
    private const string IRON_SOURCE_APPLE_KEY = "YOUR_IRONSOURCE_APPLE_APP_KEY";
    
    // Reflects current ad presentation state.
    private static bool isPlayingVideoAd;
    
    // DDNA analytics variables
    // We use static advertisement type and placement and store them as we play advertisements at least 2 await calls, which would make it harder if each coroutine would have to return those values seperately.
    private static AdType currentAdType;
    private static string currentPlayedVideoPlacement;
    
    // Plugin specifically doesn't allow waiting for a rewarded video playback, only succeded/failed callbacks. Attach those in the play method respectivelly.
    private static Action onRewardedVideoEndedCallback;

    private static Action<FailReason> onRewardedVideoFailedCallback;

    private const string ADVERTISEMENT_DETAILS = "FULLSCREEN"; // this is here for the sake of DDNA
    
    private static bool rewardedVideoAvailability;

    public static void Initialize()
    {
        GameObject ironSourceGameObject = new GameObject("Iron Source Utilities");
        ironSourceGameObject.AddComponent<IronSourceEvents>();
        var timeTrackerObj = ironSourceGameObject.AddComponent<ApplicationPauseDetector>();
        timeTrackerObj.OnChange += OnApplicationPause;
        
        IronSource.Agent.setUserId(DeltaDNA.DDNA.Instance.UserID);
        IronSource.Agent.shouldTrackNetworkState(true);
        // Only the Android key is passed to init.
        IronSource.Agent.init(IRON_SOURCE_ANDROID_KEY);

        if(PriteTixBuildParameters.DEBUG_BUILD)
        {
            IronSource.Agent.setAdaptersDebug(true);
            IronSource.Agent.validateIntegration();
        }
        else
        {
            IronSource.Agent.setAdaptersDebug(false);
        }
        
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnRewardedVideoAvailabilityChanged;
        IronSourceEvents.onRewardedVideoAdOpenedEvent += OnRewardedVideoAdOpened;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnRewardedVideoAdFailed;
        IronSourceEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoAdClosed;
        IronSourceEvents.onRewardedVideoAdClickedEvent += OnRewardedVideoAdClicked;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoAdRewarded;
    }
    
    public static void PlayAd(AdType adType, IConvertible placement, Action onAdCompleted, Action<FailReason> onAdShowFailed = null)
    {
        Analytics.Service.DispatchAdRequested(placement.ToString(), PROVIDER_NAME, ADVERTISEMENT_DETAILS, adType.ToString());

        // Music is stopped first and resumed in HandleAdvertisementEnding on every outcome,
        // including the unavailable case below.
        Audio.StopMusic(true);

        // State and callbacks are stored before the availability check, because
        // HandleAdvertisementEnding needs them even when no ad is shown.
        isPlayingVideoAd = true;
        currentAdType = adType;
        currentPlayedVideoPlacement = placement.ToString();
        onRewardedVideoEndedCallback = onAdCompleted;
        onRewardedVideoFailedCallback = onAdShowFailed;
        
        if (!rewardedVideoAvailability)
        {
            // With no video available, this ends at once as a failure, and the request was already
            // reported to analytics.
            HandleAdvertisementEnding(false, FailReason.Unknown);

            return;
        }

        IronSource.Agent.showRewardedVideo(placement.ToString());
    }

    private static void OnApplicationPause(bool pause)
    {
        IronSource.Agent.onApplicationPause(pause);
    }

    #region video callbacks
    private static void OnRewardedVideoAvailabilityChanged(bool isAvailable)
    {
        rewardedVideoAvailability = isAvailable;
        Debug.Log("[Advertisement.OnRewardedVideoAvailabilityChanged] Rewarded video availability: " + isAvailable.ToString());
    }
    private static void OnRewardedVideoAdOpened()
    {
        Analytics.Service.DispatchAdImpression(currentPlayedVideoPlacement, PROVIDER_NAME, ADVERTISEMENT_DETAILS, currentAdType.ToString());
    }

    private static void OnRewardedVideoAdFailed(IronSourceError ironSourceError)
    {
        Debug.LogWarning("Rewarded video ad failed " + ironSourceError.getErrorCode() + ": " + ironSourceError.getDescription());

        HandleAdvertisementEnding(false, FailReason.Unknown);
    }

    private static void OnRewardedVideoAdClosed()
    {
        // The one second delay lets a rewarded callback arriving after close end the ad as a
        // reward first; the later close is then ignored by the isPlayingVideoAd guard.
        CoroutineHelper.Delay(1f, () => HandleAdvertisementEnding(false, FailReason.Cancelled), true, false);
    }

    private static void OnRewardedVideoAdClicked(IronSourcePlacement placement)
    {
        Analytics.Service.DispatchAdClicked(currentPlayedVideoPlacement, PROVIDER_NAME, ADVERTISEMENT_DETAILS, currentAdType.ToString());
    }

    private static void OnRewardedVideoAdRewarded(IronSourcePlacement placement)
    {
        HandleAdvertisementEnding(true);
    }
    #endregion

    /// <summary>
    /// Invoked when advertisement ended either successfully or unsuccessfully.
    /// </summary>
    /// <param name="rewardPlayer">Tells if the player gets rewarded with provided amount of coins.</param>
    /// <param name="failReason">Only if rewardPlayer is false, tells what fail reason to send back.</param>
    private static void HandleAdvertisementEnding(bool rewardPlayer, FailReason failReason = FailReason.Cancelled)
    {
        // Each ad is ended at most once; a second close, fail or reward callback only logs a
        // warning.
        if (!isPlayingVideoAd)
        {
            Debug.LogWarning("[HandleAdCallbacks] Trying to reward player: " + rewardPlayer + ", but video ad ad isn't playing");
            return;
        }

        Audio.ContinueMusic();

        // Cleared before callbacks run so a callback may start a new ad without tripping the
        // guard.
        isPlayingVideoAd = false;

        if(rewardPlayer)
        {
            Analytics.Service.DispatchAdEnded(currentPlayedVideoPlacement, PROVIDER_NAME, ADVERTISEMENT_DETAILS, currentAdType.ToString(), Analytics.AdEndReason.REWARD);
            if(onRewardedVideoEndedCallback != null)
            {
                onRewardedVideoEndedCallback();
            }
        }
        else
        {
            if(failReason == FailReason.Cancelled)
            {
                Analytics.Service.DispatchAdEnded(currentPlayedVideoPlacement, PROVIDER_NAME, ADVERTISEMENT_DETAILS, currentAdType.ToString(), Analytics.AdEndReason.CLOSED);
            }
            else
            {
                Analytics.Service.DispatchAdEnded(currentPlayedVideoPlacement, PROVIDER_NAME, ADVERTISEMENT_DETAILS, currentAdType.ToString(), Analytics.AdEndReason.FAILED);
            }
            if(onRewardedVideoFailedCallback != null)
            {
                onRewardedVideoFailedCallback(failReason);
            }
        }
    }
}

using UnityEngine;

/// <summary>
/// Simple static class which acts as the Leaderboard API.
/// For now only GameSparks has been implemented to deal with leaderboards, but
/// we might support other services as well.
/// 
/// How to use it:
/// 1) Initialize during your startup (after Authentication; which in our case is wrapped in the GameSparks initialization, but that's no requirement)
/// 2) Load a leaderboard and dispatch it down to your UI.
/// 3) Submit new scores by calling LevelLeaderboard.SubmitScore.
/// </summary>
public static class LevelLeaderboard
{
    private const int LEADERBOARD_RESULT_LIMIT = 8;

    /// <summary>
    /// This value indicated whether we have successfully initialized the leaderboard service
    /// Or whether we tried (and failed), in that case we won't retry again.
    /// </summary>
    public static bool IsInitializingTried { get; private set; }

    /// <summary>
    /// Currently used leaderboard service (by default GameSparks' one)
    /// Could be the GameSparksLevelLeaderboardService or any other ILevelLeaderboardService.
    /// </summary>
    public static ILevelLeaderboardService Service { get; private set; }

    /// <summary>
    /// Initialize the level leaderboard service (wraps around GameSparksLevelLeaderboardService in this case
    /// </summary>
    public static void Initialize()
    {
        // A fresh service instance is created each time, which drops any leaderboard cache held by
        // the previous one.
        Service = new GameSparksLevelLeaderboardService();
        Service.Initialize(new System.Action(() =>
        {
            // A bit weird, but just means we did try to initialize it
            IsInitializingTried = true;
        }));
    }

    /// <summary>
    /// Submit a new entry into the leaderboard for a certain level id and version.
    /// </summary>
    public static void SubmitScore(Level level, float timeInSeconds, System.Action<float> onSuccess, System.Action onFail)
    {
        if (!Service.IsAvailable())
        {
            Debug.LogWarning("Could not submit score as GameSparks plugin is not available.");
            if (onFail != null) { onFail(); }
            return;
        }

        PlaneSkin skin = Persistence.SelectedPlaneSkin;
        // A missing skin is submitted as ID 0.
        int actualSkinId = skin == null ? 0 : Persistence.SelectedPlaneSkin.ID;

        // Report the new entry
        var entry = new LeaderboardEntry()
        {
            UserName = Persistence.DisplayName,
            TimeInSeconds = timeInSeconds,
            PlaneID = Persistence.SelectedPlane.ID,
            PlaneSkinID = actualSkinId,
            IsLocalUser = true
        };
        Service.SubmitScore(level, entry, onSuccess, onFail);
    }

    public enum FilterMode
    {
        AllTime,
        Day,
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using GameSparks.Api.Responses;


/// <summary>
/// GameSparks implementation of the ILevelLeaderboardService interface.
/// Use this 1 implementation as reference on how to integrate with the LevelLeaderboard class.
/// 
/// A new service should be able to do the following:
///   - Acquire a leaderboard with all entries for a certain filter and level.
///   - Submit new scores for a level leaderboard.
///   - Align the new score of a user with the leaderboards of all available filters.
/// </summary>
public class GameSparksLevelLeaderboardService : ILevelLeaderboardService
{
    /// <summary>
    /// Flattens both GameSparks entry shapes (around-me and top list) into one form so the same
    /// addEntry logic can build a LeaderboardEntry from either response.
    /// </summary>
    private class GameSparksResponseEntry
    {
        public GameSparksResponseEntry(GameSparks.Api.Responses.AroundMeLeaderboardResponse._LeaderboardData aroundMeEntry, string localUserID)
        {
            IsLocalUser = aroundMeEntry.UserId == localUserID;
            PlaneID = (int)aroundMeEntry.GetNumberValue(PLANE_ID_KEY).Value;
            PlaneSkinID = (int)aroundMeEntry.GetNumberValue(PLANE_SKIN_ID_KEY).Value;
            Rank = (int)aroundMeEntry.Rank.Value;
            // Scores are stored as whole numbers scaled by TIME_SAVE_MULTIPLIER; for example a
            // stored 1234567 becomes 12.34567 seconds.
            TimeInSeconds = GetDecimalScoreFromGameSparksValue((int)aroundMeEntry.GetNumberValue(SCORE_KEY).Value);
            UserName = aroundMeEntry.UserName;
        }

        public GameSparksResponseEntry(GameSparks.Api.Responses.LeaderboardDataResponse._LeaderboardData topEntry, string localUserID)
        {
            IsLocalUser = topEntry.UserId == localUserID;
            PlaneID = (int)topEntry.GetNumberValue(PLANE_ID_KEY).Value;
            PlaneSkinID = (int)topEntry.GetNumberValue(PLANE_SKIN_ID_KEY).Value;
            Rank = (int)topEntry.Rank.Value;
            TimeInSeconds = GetDecimalScoreFromGameSparksValue((int)topEntry.GetNumberValue(SCORE_KEY).Value);
            UserName = topEntry.UserName;
        }

        public bool IsLocalUser { get; private set; }

        public int PlaneID { get; private set; }

        public int PlaneSkinID { get; private set; }

        public int Rank { get; private set; }

        public float TimeInSeconds { get; private set; }

        public string UserName { get; private set; }
    }

    /// <summary>
    /// One cache slot per filter mode. While IsLoading is true, later callers queue in Requests and
    /// are answered together by DispatchLeaderboardEntries.
    /// </summary>
    private class FilterRequest
    {
        public bool IsLoading;
        public readonly List<Action<List<LeaderboardEntry>>> Requests = new List<Action<List<LeaderboardEntry>>>();

        public FilterRequest()
        {
            IsLoading = true;
            CachedData = new List<LeaderboardEntry>();
        }

        public List<LeaderboardEntry> CachedData { get; private set; }

        public void DispatchLeaderboardEntries(List<LeaderboardEntry> cachedData)
        {
            // Construct our formatted entries
            CachedData = cachedData;

            // Dispatch each new request
            foreach (var request in Requests)
            {
                // Callbacks may be null, because preloads register a null onSuccess.
                request?.Invoke(cachedData);
            }

            // The queue is cleared before IsLoading is dropped, so a callback is never invoked
            // twice for one load.
            Requests.Clear();
            IsLoading = false;
        }
    }

    #region init

    private const int LEADERBOARD_VERSION = 1;
    /// <summary>
    /// These two constants must stay reciprocal, or submitted times will read back scaled wrongly.
    /// </summary>
    private const int TIME_SAVE_MULTIPLIER = 100000;
    private const float TIME_DECIMAL_MULTIPLIER = 0.00001f;
    private const string ALL_TIME_LEADERBOARD_NAME = "LEADERBOARD";
    private const string DAY_LEADERBOARD_NAME = "DAY_LEADERBOARD";
    private const string SUBMIT_SCORE_EVENT = "SUBMIT_SCORE";
    private const string SUBMIT_SCORE_DAILY_EVENT = "SUBMIT_SCORE_DAILY";
    private const string GET_RANK_INFO_EVENT = "GET_RANK_INFO";
    private const string LEADERBOARD_VERSION_KEY = "LEADERBOARD_VERSION";
    private const string SCORE_KEY = "SCORE";
    private const string LEVEL_PARTITION_KEY = "LEADERBOARD_KEY";
    private const string PLANE_ID_KEY = "PLANE_ID";
    private const string PLANE_SKIN_ID_KEY = "PLANE_SKIN_ID";

    private readonly Dictionary<LevelLeaderboard.FilterMode, FilterRequest> leaderboardRequests = new Dictionary<LevelLeaderboard.FilterMode, FilterRequest>();
    private List<LevelLeaderboard.FilterMode> allFilterModes = null;
    private Level cachedLevel = null;

    public GameSparksLevelLeaderboardService()
    {
    }

    /// <summary>
    /// Initialize the GameSparks level leaderboard service.
    /// </summary>
    public void Initialize(System.Action onDone)
    {

    }

    #endregion

    /// <summary>
    /// LoadLeaderboard will fetch the leaderboard which has a combination makeup of the following.
    /// - A group of the top *maxBestEntryCount* players in the world.
    /// - A group the *maxOtherEntryCount* players around the local player.
    /// </summary>
    public void LoadLeaderboard(Level levelPrefab, LevelLeaderboard.FilterMode filterMode, int maxBestEntryCount, int maxOtherEntryCount, bool forceReload, List<LevelLeaderboard.FilterMode> preloadFilters, System.Action<List<LeaderboardEntry>> onSuccess, System.Action onFail)
    {
        // If the level is different, empty the cache and reload
        if (forceReload || levelPrefab != cachedLevel)
        {
            // Dropping every filter slot means callbacks still queued on an old slot are never
            // answered, and responses for the old level are discarded by the cachedLevel check.
            leaderboardRequests.Clear();
            cachedLevel = levelPrefab;
        }

        LoadLeaderboardFilter(levelPrefab, filterMode, maxBestEntryCount, maxOtherEntryCount, (List<LeaderboardEntry> entries) =>
        {
            // Also preload the filters that haven't been
            foreach (LevelLeaderboard.FilterMode preloadFilter in preloadFilters)
            {
                // Skips filters that are already cached or loading, so a preload never issues a
                // duplicate request.
                if (leaderboardRequests.ContainsKey(preloadFilter))
                {
                    continue;
                }

                LoadLeaderboardFilter(levelPrefab, preloadFilter, maxBestEntryCount, maxOtherEntryCount, null, null);
            }

            if (onSuccess != null)
            {
                onSuccess(entries);
            }
        }, onFail);
    }

    private void LoadLeaderboardFilter(Level levelPrefab, LevelLeaderboard.FilterMode filterMode, int maxBestEntryCount, int maxOtherEntryCount, System.Action<List<LeaderboardEntry>> onSuccess, System.Action onFail)
    {
        // An existing slot is answered from cache or queued, so forceReload only takes effect
        // through the Clear in LoadLeaderboard.
        if (leaderboardRequests.TryGetValue(filterMode, out FilterRequest filteredLeaderboardRequest))
        {
            if (filteredLeaderboardRequest.IsLoading)
            {
                filteredLeaderboardRequest.Requests.Add(onSuccess);
                string otherReq = FFLogger.Get("Waiting for request to finish", FFLogType.Odd);
                Debug.Log(otherReq);
                return;
            }

            // Just return current info
            onSuccess?.Invoke(filteredLeaderboardRequest.CachedData);
            return;
        }

        if (!IsAvailable())
        {
            onFail?.Invoke();
            return;
        }

        // Create a new request to cache results
        filteredLeaderboardRequest = new FilterRequest();
        filteredLeaderboardRequest.Requests.Add(onSuccess);
        // The slot is registered before sending, so calls made while the request is in flight join
        // its queue instead of starting another one.
        leaderboardRequests.Add(filterMode, filteredLeaderboardRequest);

        string leaderboardName = ALL_TIME_LEADERBOARD_NAME;
        switch (filterMode)
        {
            case LevelLeaderboard.FilterMode.Day: leaderboardName = DAY_LEADERBOARD_NAME; break;
            case LevelLeaderboard.FilterMode.AllTime: leaderboardName = ALL_TIME_LEADERBOARD_NAME; break;
            default: Debug.LogWarning("[GS.GetLeaderboardname] Unknown filter mode: " + filterMode + ", fallback to all-time leaderboard"); leaderboardName = ALL_TIME_LEADERBOARD_NAME; break;
        }

        string leaderboardLevelName = GetLevelLeaderboardKey(levelPrefab);
        // Builds a partitioned short code of the form "DAY_LEADERBOARD.LEADERBOARD_KEY.<pack
        // keyword>_<versioned key>".
        string leaderboardShortCode = leaderboardName + "." + LEVEL_PARTITION_KEY + "." + leaderboardLevelName;
        new GameSparks.Api.Requests.AroundMeLeaderboardRequest()
                .SetEntryCount(maxBestEntryCount - 1 + maxOtherEntryCount) // maxBestEntryCount - 1, since one is reserved for the first, the rest should be 'other'
                .SetLeaderboardShortCode(leaderboardShortCode)
                .SetIncludeFirst(maxBestEntryCount)
                .Send((response) =>
        {
            // Make sure the leaderboard we're trying to load is in the cached state of data
            if (levelPrefab != cachedLevel)
            {
                return;
            }

            bool retrieveTopEntries = true;
            if (response.HasErrors)
            {
                // This means the leaderboard doesn't even exist yet, 
                // in that case dispatch an empty list and return
                if (response.Errors.GetString("leaderboardShortCode") == "INVALID")
                {
                    filteredLeaderboardRequest.DispatchLeaderboardEntries(new List<LeaderboardEntry>());
                    return;
                }
                else if (response.Errors.GetString("leaderboardShortCode") == "NO_ENTRY")
                {
                    retrieveTopEntries = false;
                }
                else
                {
                    Debug.LogWarning("[LoadLeaderboard] errors retrieved from loading leaderboard: " + response.Errors.JSON + "\n shortcode: " + leaderboardShortCode);
                    if (onFail != null) { onFail(); }
                    filteredLeaderboardRequest.Requests.Remove(onSuccess);
                    // The slot is dropped from the dictionary, so later loads for this filter send
                    // a new request. Other waiting callers receive an empty list.
                    filteredLeaderboardRequest.DispatchLeaderboardEntries(new List<LeaderboardEntry>());
                    RemoveFilterRequest(filterMode, filteredLeaderboardRequest);
                    return;
                }
            }

            // Total entry count comes from server script data and is used only for the rank
            // percentage.
            int leaderboardEntryCount = (int)response.ScriptData.GetNumber("entryCount").Value;
            List<LeaderboardEntry> allEntries = new List<LeaderboardEntry>();
            Action<GameSparksResponseEntry> addEntry = (gsEntry) =>
            {
                // Entry already present, don't add it again
                bool containsEntry = allEntries.Find(x => x.Rank == gsEntry.Rank) != null;
                if (containsEntry)
                {
                    return;
                }

                // Don't add more entries then we requested
                if (allEntries.Count >= (maxBestEntryCount + maxOtherEntryCount))
                {
                    return;
                }

                // Example: rank 3 of 1000 gives 0.3%, which keeps one decimal; rank 150 of 1000
                // gives 15%, which is rounded to a whole number.
                float rankPercentage = ((float)gsEntry.Rank / (float)leaderboardEntryCount) * 100f;
                if (rankPercentage < 1)
                {
                    // Round to 1 decimal
                    rankPercentage = Mathf.Round(rankPercentage * 10f) * 0.1f;
                }
                else
                {
                    // Regular round to integer
                    rankPercentage = Mathf.Round(rankPercentage);
                }

                // Create a new leaderboard entry
                var leaderboardEntry = new LeaderboardEntry()
                {
                    IsLocalUser = gsEntry.IsLocalUser,
                    PlaneID = gsEntry.PlaneID,
                    PlaneSkinID = gsEntry.PlaneSkinID,
                    Rank = gsEntry.Rank,
                    TimeInSeconds = gsEntry.TimeInSeconds,
                    UserName = gsEntry.UserName,
                    RankPercentage = rankPercentage,
                };

                // Add the final entry
                allEntries.Add(leaderboardEntry);
            };

            // in case we can plot results around self
            if (retrieveTopEntries)
            {
                // Add the top *x* entries
                foreach (var gsEntry in response.First)
                {
                    addEntry(new GameSparksResponseEntry(gsEntry, Authentication.Service.LocalUserId));
                }

                // Then try to add a spread around the player in the allEntries
                List<AroundMeLeaderboardResponse._LeaderboardData> aroundUsers = new List<AroundMeLeaderboardResponse._LeaderboardData>();
                aroundUsers.AddRange(response.Data);

                // Get the local user entry, start from around that
                int startIndex = 0;
                var localUserEntry = aroundUsers.Find(x => x.UserId == Authentication.Service.LocalUserId);
                // Only re-centres when the player ranks below the top group. Otherwise the
                // around-me list is added from its start, and addEntry's cap trims the extra.
                if (localUserEntry?.Rank > maxBestEntryCount)
                {
                    int localUserEntryIndex = aroundUsers.IndexOf(localUserEntry);
                    // Example: with maxOtherEntryCount 5, two entries are kept above the player
                    // and two below.
                    startIndex = localUserEntryIndex - Mathf.FloorToInt((maxOtherEntryCount - 1) / 2f); // -1 Since it doesn't count itself

                    // Check down here in the list
                    int availableTop = aroundUsers.Count - localUserEntryIndex - 1;
                    int preferredTop = Mathf.CeilToInt((maxOtherEntryCount - 1) / 2f);
                    // When too few entries exist below the player, the window is shifted up so
                    // that the last maxOtherEntryCount entries still fill it. A negative start is
                    // possible if the list is shorter than that.
                    if (availableTop < preferredTop)
                    {
                        // Start further above
                        startIndex = aroundUsers.Count - maxOtherEntryCount; // Don't count yourself as an extra
                    }
                }

                for (int i = Mathf.Max(0, startIndex); i < aroundUsers.Count; ++i)
                {
                    addEntry(new GameSparksResponseEntry(aroundUsers[i], Authentication.Service.LocalUserId));
                }

                // Send out the leaderboard data
                filteredLeaderboardRequest.DispatchLeaderboardEntries(allEntries);
            }
            else
            {
                // The local user has no entry in the leaderboard yet, load the top entries instead
                new GameSparks.Api.Requests.LeaderboardDataRequest()
                    .SetEntryCount(maxBestEntryCount + maxOtherEntryCount)
                    .SetLeaderboardShortCode(leaderboardShortCode)
                    .Send((topRequestResponse) =>
                    {
                        if (topRequestResponse.HasErrors)
                        {
                            Debug.LogWarning("[LoadLeaderboard] errors retrieved from loading (top)leaderboard: " + topRequestResponse.Errors.JSON + "\n shortcode: " + leaderboardShortCode);
                            if (onFail != null) { onFail(); }
                            filteredLeaderboardRequest.Requests.Remove(onSuccess);
                            // The slot is dropped from the dictionary, so later loads for this
                            // filter send a new request. Other waiting callers receive an empty list.
                            filteredLeaderboardRequest.DispatchLeaderboardEntries(new List<LeaderboardEntry>());
                            RemoveFilterRequest(filterMode, filteredLeaderboardRequest);
                            return;
                        }

                        // Add the top *x* entries
                        List<LeaderboardDataResponse._LeaderboardData> topUsers = new List<LeaderboardDataResponse._LeaderboardData>();
                        topUsers.AddRange(topRequestResponse.Data);
                        foreach (var gsEntry in topUsers)
                        {
                            addEntry(new GameSparksResponseEntry(gsEntry, Authentication.Service.LocalUserId));
                        }

                        // Send out the leaderboard data
                        filteredLeaderboardRequest.DispatchLeaderboardEntries(allEntries);
                    });
            }
        });
    }

    public void SubmitScore(Level levelPrefab, LeaderboardEntry newEntry, System.Action<float> onSuccess, System.Action onFail)
    {
        // Time is floored to an integer scaled by 100000, for example 12.345678 s becomes
        // "1234567".
        string timeString = Mathf.FloorToInt((newEntry.TimeInSeconds * TIME_SAVE_MULTIPLIER)).ToString();
        string levelKey = GetLevelLeaderboardKey(levelPrefab);
        string planeID = newEntry.PlaneID.ToString();
        string planeSkinID = newEntry.PlaneSkinID.ToString();

        // Submit an event to overall leaderboard
        new GameSparks.Api.Requests.LogEventRequest()
                .SetEventAttribute(SCORE_KEY, timeString)
                .SetEventAttribute(LEVEL_PARTITION_KEY, levelKey)
                .SetEventAttribute(PLANE_ID_KEY, planeID)
                .SetEventAttribute(PLANE_SKIN_ID_KEY, planeSkinID)
                .SetEventAttribute(LEADERBOARD_VERSION_KEY, LEADERBOARD_VERSION)
                .SetEventKey(SUBMIT_SCORE_EVENT)
                .Send((submitScoreRequestResponse) =>
        {
            if (submitScoreRequestResponse.HasErrors)
            {
                Debug.LogWarning("[SubmitScore] Event 'SUBMIT_SCORE'; Errors retrieved from submitted score: " + submitScoreRequestResponse.Errors.JSON);
                if (onFail != null) { onFail(); }
            }
            else
            {
                var scriptData = submitScoreRequestResponse.ScriptData;
                // The percentage only comes from the all-time event. The daily event's result is
                // just logged.
                float rankPercentage = float.Parse(scriptData.GetString("percentage"), CultureInfo.InvariantCulture);

                // Dispatch any success results
                if (onSuccess != null) { onSuccess(rankPercentage); }
            }
        });

        // Also submit to the daily filter leaderboard
        new GameSparks.Api.Requests.LogEventRequest()
                .SetEventAttribute(SCORE_KEY, timeString)
                .SetEventAttribute(LEVEL_PARTITION_KEY, levelKey)
                .SetEventAttribute(PLANE_ID_KEY, planeID)
                .SetEventAttribute(PLANE_SKIN_ID_KEY, planeSkinID)
                .SetEventAttribute(LEADERBOARD_VERSION_KEY, LEADERBOARD_VERSION)
                .SetEventKey(SUBMIT_SCORE_DAILY_EVENT)
                .Send((submitScoreRequestResponse) =>
        {
            if (submitScoreRequestResponse.HasErrors)
            {
                Debug.LogWarning("[SubmitScore] Event 'SUBMIT_SCORE_DAILY'; Errors retrieved from submitted score: " + submitScoreRequestResponse.Errors.JSON);
            }
        });
    }

    /// <summary>
    /// Simple query to retrieve the globally best 'ranked' position
    /// </summary>
    public void GetRankInfo(Level levelPrefab, System.Action<LeaderboardEntry> onSuccess, System.Action onFail)
    {
        new GameSparks.Api.Requests.LogEventRequest().SetEventKey(GET_RANK_INFO_EVENT).SetEventAttribute(LEVEL_PARTITION_KEY, GetLevelLeaderboardKey(levelPrefab)).Send((rankInfoResponse) =>
        {
            if (rankInfoResponse.HasErrors)
            {
                Debug.LogWarning("[GetRankInfo] Errors retrieved from retrieving rank info: " + rankInfoResponse.Errors.JSON);
                if (onFail != null) { onFail(); }
                return;
            }

            var scriptData = rankInfoResponse.ScriptData;
            if (scriptData == null)
            {
                if (onFail != null) { onFail(); }
                return;
            }

            var rank = scriptData.GetInt("rank");
            if (rank == null)
            {
                if (onFail != null) { onFail(); }
                return;
            }

            var myRankEntry = new LeaderboardEntry()
            {
                Rank = rank.Value,
                RankPercentage = float.Parse(scriptData.GetString("percentage"), CultureInfo.InvariantCulture),
                TimeInSeconds = GetDecimalScoreFromGameSparksValue((int)scriptData.GetInt("score").Value),
                IsLocalUser = Authentication.Service.LocalUserId == scriptData.GetString("userId"),
                PlaneID = scriptData.GetInt("planeId").Value,
                PlaneSkinID = scriptData.GetInt("planeSkinId").Value
            };

            if (onSuccess != null)
            {
                onSuccess(myRankEntry);
            }
        });
    }

    public bool IsAvailable()
    {
        return GameSparks.Core.GS.Available;
    }

    private void RemoveFilterRequest(LevelLeaderboard.FilterMode filterMode, FilterRequest request)
    {
        if (leaderboardRequests.TryGetValue(filterMode, out FilterRequest current) && current == request)
        {
            leaderboardRequests.Remove(filterMode);
        }
    }

    private string GetLevelLeaderboardKey(Level level)
    {
        // Levels without a pack get a key that starts with "_".
        string levelKey = level.Pack == null ? string.Empty : level.Pack.Title.Keyword;
        levelKey += "_" + level.VersionedKey;
        return levelKey;
    }

    private static float GetDecimalScoreFromGameSparksValue(float value)
    {
        return value * TIME_DECIMAL_MULTIPLIER;
    }
}

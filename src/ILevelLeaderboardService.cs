/*
 * Leaderboard service contract whose calls report through callbacks. Initialize signals
 * completion, while loading, submitting and rank queries each take success and fail handlers.
 * IsAvailable is the only member that returns a value.
 */
using System;
using System.Collections.Generic;

public interface ILevelLeaderboardService
{
  void Initialize(Action onDone);

  void LoadLeaderboard(
    Level levelPrefab,
    LevelLeaderboard.FilterMode filterMode,
    int maxBestEntryCount,
    int maxOtherEntryCount,
    bool forceReload,
    List<LevelLeaderboard.FilterMode> preloadFilters,
    Action<List<LeaderboardEntry>> onSuccess,
    Action onFail
    );

  void SubmitScore(Level level, LeaderboardEntry newEntry, Action<float> onSuccess, Action onFail);

  /// <summary>
  /// Any call for fetching the info of the player.
  /// </summary>
  void GetRankInfo(Level levelPrefab, Action<LeaderboardEntry> onSuccess, Action onFail);

  bool IsAvailable();
}

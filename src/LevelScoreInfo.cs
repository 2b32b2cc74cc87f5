using System;

/// <summary>
/// Result of a finished level run, built by Level.SubmitScore after it has stored the run's
/// records, so the "is new" flags compare against the records from before this run.
/// </summary>
public class LevelScoreInfo
{
	private readonly Level level;

	public LevelScoreInfo(int flushCount, bool isNewFlushCount, int fireCount, int starCount, bool isMaxStars, bool isTimed, float duration, bool isNewBestTime, int coinReward, Level level)
	{
		FlushCount = flushCount;
		IsNewFlushCount = isNewFlushCount;
		FireCount = fireCount;
		StarCount = starCount;
		IsMaxStars = isMaxStars;
		IsTimed = isTimed;
		Duration = duration;
		IsNewBestTime = isNewBestTime;
		CoinReward = coinReward;
		this.level = level;
	}

	public int FlushCount { get; private set; }
	public bool IsNewFlushCount { get; private set; }
	public int FireCount { get; private set; }
	public int StarCount { get; private set; }
	public bool IsMaxStars { get; private set; }
	public bool IsTimed { get; private set; }
	/// <summary>
	/// Run time in seconds.
	/// </summary>
	public float Duration { get; private set; }
	public bool IsNewBestTime { get; private set; }
	public int CoinReward { get; private set; }

	/// <summary>
	/// Submits the run's time to the level's leaderboard; onSuccess receives the rank percentage
	/// the leaderboard answers for it, 0 being the top.
	/// </summary>
	public void LoadLeaderboardRank(Action<float> onSuccess, Action onFail)
	{
		if (level == null)
		{
			if (onFail != null) onFail();
			return;
		}
		LevelLeaderboard.SubmitScore(level, Duration, onSuccess, onFail);
	}
}

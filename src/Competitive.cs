using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Handles all glue operations to the 3rdparty service to supply either a dummy or real competitive service
/// </summary>
public static class Competitive
{
	//
	// Public members
	//
	public const int BASE_MMR = 1000;
	public const int ROUND_COUNT = 3;

	/// <summary>
	/// Dummy or real competitive service
	/// </summary>
	public static ICompetitiveService Service { get; private set; }

	/// <summary>
	/// Indicates the test-only stars that were lost at the start of a match
	/// </summary>
	public static int MatchStartStarsLost { get; private set; }

	/// <summary>
	/// Returns true if a new season has been checked-for on the last player session and it has a new seasonal leader on its way
	/// We should only check its seasonal star value once this returns to false
	/// </summary>
	public static bool IsNewSeasonPending => Persistence.CompetitiveSeasonNewPending;

	/// <summary>
	/// Indicates whether there is a seasonal history to be communicated to the player and actually processed
	/// </summary>
	public static bool IsSeasonEnded => Persistence.CompetitiveSeasonEnded;

	/// <summary>
	/// Current server date
	/// </summary>
	public static DateTime ServerDate => Persistence.CompetitiveServerDate;

	/// <summary>
	/// Indicates whether we have got the server date or not
	/// </summary>
	public static bool IsServerDateSet => ServerDate != default(DateTime);

	/// <summary>
	/// Current seasonal title
	/// </summary>
	public static string CurrentSeasonTitle => Localization.GetTranslation("season-title", "date", ServerDate.ToString("MMMM yyy"));

	/// <summary>
	/// How much time until the end of the month
	/// </summary>
	public static TimeSpan TimeLeftForSeason
	{
		get
		{
			// The season ends at midnight on the first day of the next month, so this is the gap
			// from the server date to that point. A date in any day of March gives 1 April 00:00
			// as the end.
			DateTime endOfSeason = new DateTime(ServerDate.AddMonths(1).Year, ServerDate.AddMonths(1).Month, 1);
			return endOfSeason - ServerDate;
		}
	}

	/// <summary>
	/// Current season countdown text
	/// </summary>
	public static string CurrentSeasonCountdown
	{
		get
		{
			string countdown = StringHelper.GetCountdownText((float)TimeLeftForSeason.TotalSeconds);
			return Localization.GetTranslation("season-countdown", "countdown", countdown);
		}
	}

	/// <summary>
	/// Starts the initialization logic for competitive module
	/// </summary>
	public static void Initialize()
	{
		CoroutineHelper.Start(WaitForAuthentication());
	}

	//
	// Initialization- All service calls require authentication to be established, so we need to postpone the initialization until then
	//
	private static IEnumerator WaitForAuthentication()
	{
		while (!Authentication.IsInitializedTried) yield return null;

		Service = new GamesparksCompetiveService();
		RefreshServerTime();
	}

	//
	// Competitive Methods
	//
	public static void RefreshServerTime(Action onSuccess = null, Action onFailed = null)
	{
		Service.RequestServerTime((isSuccess, newServerDate) =>
		{
			if (isSuccess)
			{
				// Months are compared as Year*12+Month so a year change still counts as one step.
				// December (Y*12+12) to January (Y*12+13) is a later month even though Month drops
				// from 12 to 1.
				bool isRewardEarned = (newServerDate.Year * 12 + newServerDate.Month) > (Persistence.CompetitiveServerDate.Year * 12 + Persistence.CompetitiveServerDate.Month);
				bool isRewardUnlocked = RewardHelper.IsUnlocked(Reward.Instances.FirstOrDefault(r => r.RewardTitle.Keyword == "competitive-reward"));
				// A season end is never flagged on the very first server time received, because no
				// earlier month exists to have ended.
				bool isServerDateSet = Persistence.CompetitiveServerDate != default(DateTime);

				if (isRewardUnlocked && isRewardEarned && isServerDateSet)
				{
					Persistence.CompetitiveSeasonEnded = true;
				}

				// This must stay after the checks above, which compare against the previously
				// stored date.
				Persistence.CompetitiveServerDate = newServerDate;

				onSuccess?.Invoke();
			}
			else
			{
				onFailed?.Invoke();
			}
		});
	}

	public static void ProcessMatchStart()
	{
		//
		// LOSE STARS
		//
		MatchStartStarsLost = 0;

		// Stamps the season being played so ProcessSeasonEnd later records the month the player
		// last played, not the month the end was noticed.
		Persistence.CompetitiveLastPlayedSeasonDate = ServerDate;

		// Up to two stars are taken up front so that leaving mid-match still costs them.
		// ProcessMatchEnd gives them back before applying the real result. The loop stops at zero
		// stars or when the league holding the next lower star cannot lose stars.
		for (int i = 0; i < 2; i++)
		{
			if (Persistence.CompetitiveLeagueStars == 0)
				break;

			if (!GetLeague(Persistence.CompetitiveLeagueStars - 1).CanLoseStars)
				break;

			Persistence.CompetitiveLeagueStars--;
			MatchStartStarsLost++;
		}
	}

	public static void ProcessMatchEnd(CompetitiveRunData runData, out int previousStarCount, bool forceLoss = false)
	{
		//
		// Get score from the runs
		//
		runData.UpdateBestTimes(forceLoss);

		//
		// UNDO STAR LOST
		//
		Persistence.CompetitiveLeagueStars += MatchStartStarsLost;
		// MatchStartStarsLost is static and not persisted, so the refund only covers matches that
		// end in the same session.
		MatchStartStarsLost = 0;

		// The count taken after the refund is the star count from before the match, handed back to
		// the caller.
		previousStarCount = Persistence.CompetitiveLeagueStars;

		//
		// ADD WIN
		//
		int maxStars = GetMaxStars();

		Action process = () =>
		{
			switch (runData.MatchResult)
			{
				case CompetitiveRunData.Result.Win:
					Persistence.CompetitiveLeagueStars++;
					if (Persistence.CompetitiveLeagueStars > maxStars)
						Persistence.CompetitiveLeagueStars = maxStars;
					break;
				case CompetitiveRunData.Result.Loss:
					// Uses the league of the star just below the current count. At zero stars
					// GetLeague(-1) falls into the first league.
					if (GetLeague(Persistence.CompetitiveLeagueStars - 1).CanLoseStars)
						Persistence.CompetitiveLeagueStars--;
					break;
			}
		};

		//
		// In case we're going to a new League, we expect to win 2 times at minimum
		// When you go to a new League, the new league icon is shown. But on multi-win case, the previousLeague icon must be shown
		// to make it look like player won 1 star currency and not all of them. So we need to modify previous league, process
		// here. Player's actual data won't be altered.
		//
		CompetitiveLeague previousLeague = GetLeague(Persistence.CompetitiveLeagueStars);
		// If one step crosses a league boundary, the result is applied a second time. A win at the
		// top star of a league therefore lands on the new league's base star and then one above
		// it, and a loss that drops a league also costs a second star.
		process();
		CompetitiveLeague nextLeague = GetLeague(Persistence.CompetitiveLeagueStars);

		if (previousLeague != nextLeague)
		{
			process();
		}

		// Season highs are keyed by the server month. ProcessSeasonStart resets them to -1, so any
		// count reached later counts as higher.
		if (Persistence.CompetitiveLeagueStars > Persistence.GetCompetitiveSeasonHighestStars(Persistence.CompetitiveServerDate))
		{
			Persistence.SetCompetitiveSeasonHighestStars(Persistence.CompetitiveServerDate, Persistence.CompetitiveLeagueStars);
		}

		//
		// Set progress
		//
		if (runData.MatchResult == CompetitiveRunData.Result.Win)
		{
			Persistence.AddCompetitiveWin(Persistence.SelectedPlane);
		}
	}
	
	public static void ProcessSeasonEnd()
	{
		// The record uses the last played season date, so a player who skipped months gets the
		// month they actually played.
		DateTime seasonDate = Persistence.CompetitiveLastPlayedSeasonDate;
		int highestStarsAchievedThisSeason = Persistence.GetCompetitiveSeasonHighestStars(seasonDate);
		CompetitiveCareerHistory history = new CompetitiveCareerHistory(seasonDate.Month, seasonDate.Year, highestStarsAchievedThisSeason);
		Persistence.SetCompetitiveCareerHistory(history);

		Persistence.CompetitiveSeasonEnded = false;

		Analytics.Service.DispatchCompetitiveSeasonEnded(GetLeague(highestStarsAchievedThisSeason).Title.Keyword);

		// While this is pending, seasonal star values are not final until ProcessSeasonStart
		// clears it.
		Persistence.CompetitiveSeasonNewPending = true;
	}

	public static void ProcessSeasonStart()
	{
		//
		// Badge drop
		//
		CompetitiveLeague endedSeasonHighestLeague = GetLeague(Persistence.CompetitiveLeagueStars);
		// The new season starts a fixed number of leagues lower, clamped at the first league. From
		// league index 4 with a drop of 2 the player restarts at index 2, on that league's base
		// star.
		int leagueForNewSeasonIndex = Mathf.Max(0, endedSeasonHighestLeague.LeagueIndex - Monetization.Instance.CompetitiveLeaguesDroppedOnSeasonStart);
		CompetitiveLeague newSeasonLeague = CompetitiveLibrary.Instance.Leagues[leagueForNewSeasonIndex];
		int starForNewSeason = GetBaseStarAmountOfLeague(newSeasonLeague);
		Persistence.CompetitiveLeagueStars = starForNewSeason;

		// -1 is below any real star count, so the first match of the month always sets a new high.
		Persistence.SetCompetitiveSeasonHighestStars(Persistence.CompetitiveServerDate, -1);

		Persistence.CompetitiveLastPlayedSeasonDate = ServerDate;

		Persistence.CompetitiveSeasonNewPending = false;
	}

	public static CompetitiveLeague GetLeague(int totalAchievedStars)
	{
		int starsInLeague;
		return GetLeague(totalAchievedStars, out starsInLeague);
	}

	/// <summary>
	/// Each league spans StarCount+1 star totals. With StarCount 3 then 4, totals 0..3 map to the
	/// first league and 4..8 to the second. A total of 5 gives starsInLeague 5-(9-4-1)=1. Totals
	/// past the end return the last league at its full StarCount.
	/// </summary>
	public static CompetitiveLeague GetLeague(int totalAchievedStars, out int starsInLeague)
	{
		int starCount = 0;
		starsInLeague = 0;
		foreach (CompetitiveLeague league in CompetitiveLibrary.Instance.Leagues)
		{
			starCount += (league.StarCount + 1);

			if (totalAchievedStars < starCount)
			{
				starsInLeague = (totalAchievedStars - (starCount - league.StarCount - 1));
				return league;
			}
		}

		var lastLeague = CompetitiveLibrary.Instance.Leagues.GetLast();

		starsInLeague = lastLeague.StarCount;

		return lastLeague;
	}

	/// <summary>
	/// This is the total at which the league begins, 4 for the second league in the example above.
	/// A league not in the list yields the sum of all spans.
	/// </summary>
	public static int GetBaseStarAmountOfLeague(CompetitiveLeague league)
	{
		int starCount = 0;
		foreach (CompetitiveLeague iLeague in CompetitiveLibrary.Instance.Leagues)
		{
			if (league == iLeague)
			{
				return starCount;
			}

			starCount += (iLeague.StarCount + 1);
		}

		return starCount;
	}

	/// <summary>
	/// This is the highest reachable total, the sum of all spans minus one. For spans 4 and 5 that
	/// is 8.
	/// </summary>
	public static int GetMaxStars()
	{
		int stars = 0;
		CompetitiveLibrary.Instance.Leagues.ForEach(x => stars += (x.StarCount + 1));
		return stars - 1;
	}

	public static CompetitiveLeague GetHighestLeagueThisSeason()
	{
		return GetLeague(Persistence.GetCompetitiveSeasonHighestStars(ServerDate));
	}
}

[Serializable]
public class CompetitiveRunData
{
	public enum Result
	{
		Draw = 0,
		Win = 1,
		Loss = -1
	}

	/// <summary>
	/// Describes the best run status of the run instance
	/// </summary>
	public enum RunStatus
	{
		None,
		BestButLosing,
		BestButDraw,
		BestAndWinning
	}

	/// <summary>
	/// Describes round data of a competitive match
	/// </summary>
	[Serializable]
	public class RoundRunData
	{
		/// <summary>
		/// Indicates whether this run instance is the best run of its side among the others
		/// </summary>
		public RunStatus Status;

		/// <summary>
		/// Run data
		/// </summary>
		public LevelRunRecording RunRecording;
	}

	/// <summary>
	/// Describes round data of a competitive match
	/// </summary>
	[Serializable]
	public class RoundData
	{
		/// <summary>
		/// Local player's run data for the round
		/// </summary>
		public RoundRunData LocalRun;

		/// <summary>
		/// Opponent's run data for the round
		/// </summary>
		public RoundRunData OpponentRun;
	}

	//
	// Properties
	//
	/// <summary>
	/// Indicates whether this is a temporary "solo" data which is being played without an opponent being found
	/// </summary>
	public bool IsSoloRun;

	/// <summary>
	/// How many times this match data was used
	/// </summary>
	public int RunUsageCount;

	/// <summary>
	/// Current index for the round. 
	/// Negative means the run is not complete yet and the player has not started yet
	/// </summary>
	public int CurrentRoundIndex;

	/// <summary>
	/// Set the index of the processed score result.
	/// </summary>
	public int? ProcessedScoreRoundIndex;

	/// <summary>
	/// Impl variable
	/// </summary>
	public List<RoundData> Rounds = new List<RoundData>();

	public CompetitiveRunData(Level levelPrefab)
	{
		LevelPrefab = levelPrefab;

		for (int i = 0; i < Competitive.ROUND_COUNT; i++)
			Rounds.Add(new RoundData()
			{
				LocalRun = new RoundRunData(),
			});

		IsSoloRun = true;

		BestLocalBeforeMatch = levelPrefab.GetPersistenceCompetitiveScore();
	}

	public CompetitiveRunData(CompetitiveRunData runData)
	{
		LevelPrefab = runData.LevelPrefab;

		//
		// Copy recordings
		//
		foreach (var round in runData.Rounds)
			Rounds.Add(new RoundData()
			{
				LocalRun = new RoundRunData()
				{
					RunRecording = round.LocalRun.RunRecording,
				},

				OpponentRun = new RoundRunData()
				{
					RunRecording = round.OpponentRun.RunRecording,
				}
			});

		IsSoloRun = false;

		BestLocalBeforeMatch = runData.BestLocalBeforeMatch;
	}

	/// <summary>
	/// Current round
	/// </summary>
	public RoundData CurrentRound => Rounds[CurrentRoundIndex];

	/// <summary>
	/// Indicates whether the reasoning run is completed
	/// </summary>
	public bool IsComplete => CurrentRoundIndex >= Competitive.ROUND_COUNT - 1;

	/// <summary>
	/// Indicates whether the run has an actual opponent or its just a local run to prepare new opponents
	/// </summary>
	public bool HasOpponent => Rounds[0].OpponentRun != null;

	/// <summary>
	/// Win/loss result for the local player
	/// </summary>
	public Result MatchResult { get; private set; }

	/// <summary>
	/// Local's best time before the match started
	/// </summary>
	public float BestLocalBeforeMatch { get; private set; }

	/// <summary>
	/// Opponent player profile data
	/// </summary>
	public ProfileData OpponentProfile { get; private set; }

	/// <summary>
	/// Opponent's ID
	/// </summary>
	public string OpponentId { get; private set; }

	/// <summary>
	/// Time which runs were flown
	/// </summary>
	public DateTime OpponentTimestamp { get; private set; }

	public float OpponentPersonalBest { get; private set; }

	//
	// Impl
	//
	public Level LevelPrefab { get; private set; }
	public RoundRunData BestLocalRun { get; private set; }
	public RoundRunData BestOpponentRun { get; private set; }
	public bool IsNewLocalPersonalBestAchieved { get; private set; }
	public bool IsNewOpponentPersonalBestAchieved { get; private set; }

	public void SetOpponentRunData(LevelRunRecording run1, LevelRunRecording run2, LevelRunRecording run3, DateTime timestamp, string opponentId, ProfileData profile, float opponentPersonalBest)
	{
		Rounds[0].OpponentRun = new RoundRunData() { RunRecording = run1 };
		Rounds[1].OpponentRun = new RoundRunData() { RunRecording = run2 };
		Rounds[2].OpponentRun = new RoundRunData() { RunRecording = run3 };

		OpponentProfile = profile;

		OpponentId = opponentId;
		OpponentTimestamp = timestamp;
		OpponentPersonalBest = opponentPersonalBest;

		//
		// When set, flag difference
		//
		IsSoloRun = false;
	}

	/// <summary>
	/// A forced loss skips scoring entirely. It sets Rounds to null and the round index to -1.
	/// </summary>
	public void UpdateBestTimes(bool forceLoss = false)
	{
		if(forceLoss)
		{
			Rounds = null;

			CurrentRoundIndex = -1;
			MatchResult = Result.Loss;
			return;
		}

		//
		// Find fire count required for this run
		//
		int firesInLevel = LevelPrefab.GetFireCount();

		//
		// Take complete rounds for each side
		//
		List<RoundRunData> localRuns = new List<RoundRunData>();
		List<RoundRunData> opponentRuns = new List<RoundRunData>();

		// Only rounds up to CurrentRoundIndex are counted, so a match ended early is judged on the
		// rounds flown. Rounds without an opponent run are left out of the opponent side.
		for (int i = 0; i <= CurrentRoundIndex; i++)
		{
			localRuns.Add(Rounds[i].LocalRun);

			if (Rounds[i].OpponentRun != null)
				opponentRuns.Add(Rounds[i].OpponentRun);
		}

		//
		// Order runs by score
		//
		List<RoundRunData> localRunsSortedByScore = new List<RoundRunData>(localRuns);
		// The parameters are named in swapped order, which makes this sort descending, so index 0
		// holds the highest score.
		localRunsSortedByScore.Sort((RoundRunData y, RoundRunData x) => { return x.RunRecording.GetScore(firesInLevel).CompareTo(y.RunRecording.GetScore(firesInLevel)); });

		List<RoundRunData> opponentRunsSortedByScore = new List<RoundRunData>(opponentRuns);
		opponentRunsSortedByScore.Sort((RoundRunData y, RoundRunData x) => { return x.RunRecording.GetScore(firesInLevel).CompareTo(y.RunRecording.GetScore(firesInLevel)); });

		//
		// Find best scores
		//
		BestLocalRun = localRunsSortedByScore[0];
		float bestLocalScore = BestLocalRun.RunRecording.GetScore(firesInLevel);

		BestOpponentRun = opponentRunsSortedByScore.FirstOrDefault();
		// With no opponent, float.MinValue makes any local score compare as the better one.
		float bestOpponentScore = BestOpponentRun == null ? float.MinValue : BestOpponentRun.RunRecording.GetScore(firesInLevel);

		//
		// Find actual instances
		//
		BestLocalRun = localRuns.First(x => x.RunRecording.GetScore(firesInLevel) == bestLocalScore);
		if (BestOpponentRun != null)
			BestOpponentRun = opponentRuns.First(x => x.RunRecording.GetScore(firesInLevel) == bestOpponentScore);

		//
		// Find new personal best
		//
		if (!ProcessedScoreRoundIndex.HasValue || (CurrentRoundIndex != ProcessedScoreRoundIndex
			&& ProcessedScoreRoundIndex.HasValue))
		{
			IsNewLocalPersonalBestAchieved = false;

			if (bestLocalScore > LevelPrefab.GetPersistenceCompetitiveScore())
			{
				IsNewLocalPersonalBestAchieved = true;
				LevelPrefab.SetPersistenceCompetitiveScore(bestLocalScore);
			}

			IsNewOpponentPersonalBestAchieved = false;

			if (bestOpponentScore > OpponentPersonalBest)
			{
				IsNewOpponentPersonalBestAchieved = true;
				OpponentPersonalBest = bestOpponentScore;
			}

			ProcessedScoreRoundIndex = CurrentRoundIndex;
		}

		//
		// This must be non-ambigious so if there are two runs with the exact same score, we need to define which has won
		//
		List<RoundRunData> bests = new List<RoundRunData>();

		// Equal best scores put both runs in the list, which produces a draw. Otherwise exactly
		// one run is in it.
		int compareWinner = bestLocalScore.CompareTo(bestOpponentScore);

		if (compareWinner >= 0) //Local best
			bests.Add(BestLocalRun);

		if (compareWinner <= 0) //Opponent best
			bests.Add(BestOpponentRun);

		//
		// Remove all crashed/short runs if solo run
		//
		if(IsSoloRun)
		{
			// In a solo run a best run that crashed or collected fewer fires than the level has is
			// removed, so it cannot win. With the list empty the result stays Loss.
			bests.RemoveAll(x => x.RunRecording.FlushCount < firesInLevel || x.RunRecording.IsCrashed);
		}

		//
		// Find Statuses and result
		//
		MatchResult = IsSoloRun ? Result.Loss : Result.Draw;

		foreach (var round in Rounds)
        {
            if (bests.Contains(round.LocalRun))
            {
				round.LocalRun.Status = (bests.Count == 1) ? RunStatus.BestAndWinning : RunStatus.BestButDraw;

                // Only one side can be in a single-entry list, so Win and Loss here never both
                // apply.
                if (bests.Count == 1)
                    MatchResult = Result.Win;
            }
			else
            {
				// The local best run is marked as losing when it did not make the list, which
				// covers both a lower score and removal as a crashed or short run.
				round.LocalRun.Status = (round.LocalRun == BestLocalRun) ? RunStatus.BestButLosing : RunStatus.None;
			}

			if (bests.Contains(round.OpponentRun))
			{
				round.OpponentRun.Status = (bests.Count == 1) ? RunStatus.BestAndWinning : RunStatus.BestButDraw;

				if (bests.Count == 1)
					MatchResult = Result.Loss;
			}
			else if (round.OpponentRun != null)
			{
				round.OpponentRun.Status = (round.OpponentRun == BestOpponentRun) ? RunStatus.BestButLosing : RunStatus.None;
			}
        }
	}
}

/// <summary>
/// Dummy competitive service and its provided environment, useful for artificial (fast paced) playing
/// </summary>
public class DummyCompetitiveService : ICompetitiveService
{
	//
	// Impl
	//
	public DummyCompetitiveService() { }

	public void FindOpponent(Action<bool, CompetitiveRunData> onDone)
	{
		CoroutineHelper.Delay(1.5f, () =>
		{
			var league = Competitive.GetLeague(Persistence.CompetitiveLeagueStars);
			Level levelPrefab = league.Levels.GetRandom();

			// A stored run is reused as an opponent at most five times and is dropped from the log
			// after its fifth use.
			var template = CompetitiveLibrary.Instance.DummyLog.FindAll(x => x.LevelPrefab == levelPrefab).GetRandom();
			CompetitiveRunData runData;

			//
			// No data, run locally
			//
			if (template == null)
			{
				runData = new CompetitiveRunData(levelPrefab);
			}
			//
			// Data available
			//
			else
			{
				runData = new CompetitiveRunData(template);

				// A random plane and skin are put on the opponent runs so repeated opponents look
				// different.
				var plane = Plane.LoadAll().ToList().GetRandom();
				var skin = plane.Skins.ToList().GetRandom();

				foreach (var round in runData.Rounds)
				{
					round.OpponentRun.RunRecording.PlaneKey = plane.Title.Keyword;
					round.OpponentRun.RunRecording.PlaneSkinKey = skin.Title.Keyword;
				}

				template.RunUsageCount++;

				if (template.RunUsageCount > 4)
					CompetitiveLibrary.Instance.DummyLog.Remove(template);
			}

			onDone?.Invoke(true, runData);
		});
	}

	public void GetRank(Action<CompetitiveRank> onDone)
	{
		onDone.Invoke(new CompetitiveRank(1337, 23));
	}

	public void RequestServerTime(Action<bool, DateTime> onDone)
	{
		CoroutineHelper.Delay(1, () =>
		{
			onDone.Invoke(true, DateTime.Now);
		});
	}

	public void SubmitRun(CompetitiveRunData runData)
	{
		//
		// Our crude fallback solution to local run instance requirement
		//
		if (runData.Rounds != null)
        {
			// A round that finished in under 2 seconds without crashing keeps the whole match out
			// of the opponent pool.
			var shortRound = runData.Rounds.Find(x => !x.LocalRun.RunRecording.IsCrashed && x.LocalRun.RunRecording.RunTime < 2);

			if (shortRound == null)
			{
				// The local recordings move into the opponent slots, so the stored match becomes a
				// ready-made opponent for later calls to FindOpponent.
				runData.CurrentRoundIndex = 0;

				foreach (var round in runData.Rounds)
				{
					round.LocalRun.Status = CompetitiveRunData.RunStatus.None;
					if (round.OpponentRun == null)
						round.OpponentRun = new CompetitiveRunData.RoundRunData();
					round.OpponentRun.Status = CompetitiveRunData.RunStatus.None;

					round.OpponentRun.RunRecording = round.LocalRun.RunRecording;
					round.LocalRun.RunRecording = null;
				}

				CompetitiveLibrary.Instance.DummyLog.Add(runData);
			}
		}
	}
}

public class GamesparksCompetiveService : ICompetitiveService
{
	private const int LEADERBOARD_VERSION = 1;
	private const float SCORE_SAVE_MULTIPLIER = 100000f;

	//
	// Impl
	//
	public GamesparksCompetiveService()
    {
    }

    public void RequestServerTime(Action<bool, DateTime> onDone)
	{
		var request = new GameSparks.Api.Requests.LogEventRequest();
		request.SetEventKey("GET_SERVER_TIME");

		request.Send((response) =>
		{
			if (response.HasErrors)
			{
				onDone.Invoke(false, default(DateTime));
			}
			else
			{
				DateTime value = DateTime.Parse(response.ScriptData.GetString("time"));
				onDone.Invoke(true, value);
			}
		});
	}

	public void FindOpponent(Action<bool, CompetitiveRunData> onDone)
	{
		if (onDone == null)
			return;

		Authentication.ConnectIfNeeded(() =>
		{
			var league = Competitive.GetLeague(Persistence.CompetitiveLeagueStars);
			// Avoids repeating the last level. When the filter leaves nothing, for example a
			// league with a single level, any level of the league is used.
			Level levelPrefab = league.Levels.FindAll(x => x.Key != Persistence.LastPlayedCompetitiveLevelKey).GetRandom();

			if(levelPrefab == null)
            {
				levelPrefab = league.Levels.GetRandom();
			}

			Persistence.LastPlayedCompetitiveLevelKey = levelPrefab.Key;
			string leaderboardKey = GetCompetitiveLevelLeaderboardKey(levelPrefab);

			var request = new GameSparks.Api.Requests.LogEventRequest();
			request.SetEventAttribute("LEADERBOARD_KEY", leaderboardKey);
			request.SetEventKey("FIND_COMPETITIVE_RUN");

			request.Send((response) =>
			{
				if (response.HasErrors)
				{
					Debug.LogWarning("[SubmitScore] Event 'FIND_COMPETITIVE_RUN'; Errors retrieved from submitted score: " + response.Errors.JSON);
					onDone.Invoke(false, null);
				}
				else
				{
					CompetitiveRunData runData = new CompetitiveRunData(levelPrefab);

					// Without Run1Data no opponent was found, and the match stays a solo run on
					// the chosen level.
					if (response.ScriptData.ContainsKey("Run1Data"))
					{
						var run1 = LevelRunRecording.Deserialize(response.ScriptData.GetString("Run1Data"));
						var run2 = LevelRunRecording.Deserialize(response.ScriptData.GetString("Run2Data"));
						var run3 = LevelRunRecording.Deserialize(response.ScriptData.GetString("Run3Data"));

						string opponentId = response.ScriptData.GetString("OpponentId");
						string opponentName = response.ScriptData.GetString("OpponentName");
						string opponentAvatarKey = response.ScriptData.GetString("OpponentAvatarKey");
						string opponentTitleKey = response.ScriptData.GetString("OpponentTitleKey");

						DateTime runTimestamp = response.ScriptData.GetDate("Timestamp") ?? DateTime.MinValue;
						int opponentStars = response.ScriptData.GetInt("OpponentStars") ?? 0;

						//
						// Player best scores might be negative, and the server script does not handle
						// negative values well. Therefore, OpponentPersonalBest is saved as a multiplied integer by SCORE_SAVE_MULTIPLIER and
						// converted back to float here.
						//
						long personalBestAsInt = response.ScriptData.GetLong("OpponentPersonalBest") ?? -100_000_000;
						float personalBest = ((float)personalBestAsInt) / SCORE_SAVE_MULTIPLIER;

						ProfileData profile = new ProfileData(opponentName, opponentTitleKey, opponentAvatarKey, opponentStars);
						runData.SetOpponentRunData(run1, run2, run3, runTimestamp, opponentId, profile, personalBest);
					}

					onDone.Invoke(true, runData);
				}
			});
		}, () =>
		{
			onDone.Invoke(false, null);
		});
	}

	public void SubmitRun(CompetitiveRunData runData)
	{
		if (!GameSparks.Core.GS.Available)
			return;

		if (Persistence.IsCheating)
			return;

		//
		// Send every run's recordings
		//
		string leaderboardKey = GetCompetitiveLevelLeaderboardKey(runData.LevelPrefab);

		var request = new GameSparks.Api.Requests.LogEventRequest();

		request.SetEventAttribute("RUN_1_DATA", LevelRunRecording.Serialize(runData.Rounds[0].LocalRun.RunRecording));
		request.SetEventAttribute("RUN_2_DATA", LevelRunRecording.Serialize(runData.Rounds[1].LocalRun.RunRecording));
		request.SetEventAttribute("RUN_3_DATA", LevelRunRecording.Serialize(runData.Rounds[2].LocalRun.RunRecording));
		
		request.SetEventAttribute("LEADERBOARD_KEY", leaderboardKey);
		request.SetEventAttribute("LEADERBOARD_VERSION", LEADERBOARD_VERSION);
		request.SetEventAttribute("STARS", Persistence.CompetitiveLeagueStars);
		request.SetEventAttribute("RUN_ID", Guid.NewGuid().ToString());

		request.SetEventAttribute("OPPONENT_ID", runData.OpponentId);
		request.SetEventAttribute("OPPONENT_AVATAR_KEY", LocalProfileData.Instance.AvatarKey);
		request.SetEventAttribute("OPPONENT_TITLE_KEY", LocalProfileData.Instance.TitleKey);
		
		// The enum values are sent as 1 for a win, -1 for a loss and 0 for a draw.
		request.SetEventAttribute("RESULT", (int)runData.MatchResult);
		request.SetEventAttribute("MODULO", DateTime.Now.Day % 2);
		// The score is scaled to an integer, so 12.345 is sent as 1234500. Digits past five
		// decimals are truncated.
		request.SetEventAttribute("PERSONAL_BEST", (long)(runData.LevelPrefab.GetPersistenceCompetitiveScore() * SCORE_SAVE_MULTIPLIER));

		//
		// Finally submit score
		//
		request.SetEventKey("SUBMIT_COMPETITIVE_RUN");
		request.Send((submitScoreRequestResponse) =>
		{
			if (submitScoreRequestResponse.HasErrors)
			{
				Debug.Log("[SubmitScore] Event 'SUBMIT_COMPETITIVE_RUN'; Errors retrieved from submitted score: " + submitScoreRequestResponse.Errors.JSON);
			}
		});
	}

	public void GetRank(Action<CompetitiveRank> onDone)
	{
		var request = new GameSparks.Api.Requests.LogEventRequest();
		request.SetEventKey("GET_COMPETITIVE_RANK");

		request.Send((response) =>
		{
			if (response.HasErrors)
			{
				onDone.Invoke(null);
			}
			else
			{
				CompetitiveRank data = new CompetitiveRank(response.ScriptData.GetInt("MMR") ?? -1, response.ScriptData.GetInt("RANK") ?? 0);
				onDone.Invoke(data);
			}
		});
	}

	private string GetCompetitiveLevelLeaderboardKey(Level level)
	{
		// The level's versioned key keeps each level version on its own leaderboard.
		string path = level.VersionedKey + "_Competitive";
		return path;
	}
}

public class CompetitiveRank
{
	public CompetitiveRank(int mmr, int rank)
	{
		MMR = mmr;
		Rank = rank;
	}

	public int MMR { get; private set; }
	public int Rank { get; private set; }
}

public class LocalProfileData : IProfileData
{
	private static LocalProfileData instance = null;

	public LocalProfileData()
	{
	}

	public static LocalProfileData Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new LocalProfileData();

				//
				// Ensure values are passing the existence check
				//
				instance.TitleKey = ProfileTitle.Load(instance.TitleKey).Key;
				instance.AvatarKey = ProfileAvatar.Load(instance.AvatarKey).Key;
			}

			return instance;
		}
	}

	public string Username => Persistence.DisplayName;

	public string TitleKey
	{
		get => Persistence.ProfileTitleKey;
		set => Persistence.ProfileTitleKey = value;
	}

	public string AvatarKey
	{
		get => Persistence.ProfileAvatarKey;
		set => Persistence.ProfileAvatarKey = value;
	}

	/// <summary>
	/// Adds back the stars held at match start, so the profile shows the count from before the
	/// match while one is in progress.
	/// </summary>
	public int CompetitiveStars => Persistence.CompetitiveLeagueStars + Competitive.MatchStartStarsLost;
}

/// <summary>
/// Describes a profile rank, stars, etc.
/// </summary>
public class ProfileData : IProfileData
{
	public ProfileData(string username, string titleKey, string avatarKey, int competitiveStars)
	{
		Username = username;
		TitleKey = titleKey;
		AvatarKey = avatarKey;
		CompetitiveStars = competitiveStars;
	}

	public string Username { get; private set; }
	public string TitleKey { get; private set; }
	public string AvatarKey { get; private set; }
	public int CompetitiveStars { get; private set; }
}

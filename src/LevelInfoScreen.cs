/*
 * Shows a level's title and metadata and, once the pack's time-trials reward is unlocked, fetches
 * the player's leaderboard rank asynchronously. The rank request moves a visual state machine from
 * "rank-info-loading" to either "rank-info-loaded" or "rank-not-in-leaderboard". The stored
 * levelPrefab lets a late answer for an earlier level be ignored. Clicks on either leaderboard
 * button are forwarded as OnLeaderboard while the screen is shown, since OnShow subscribes and
 * both hide paths unsubscribe.
 */
using System;
using UnityEngine;

public class LevelInfoScreen : AbstractScreen<LevelInfoScreen>
{
	[Header("References")]
	[SerializeField]
	public Transform LevelVisualContainer = null;

	[SerializeField]
	private TMPro.TextMeshProUGUI levelTitleText = null;

	[Space]
	[SerializeField]
	private LeaderboardPlaneIcon leaderboardEntryPlaneIcon = null;

	[SerializeField]
	private TMPro.TextMeshProUGUI leaderboardEntryRankText = null;

	[SerializeField]
	private TMPro.TextMeshProUGUI leaderboardEntryTimeText = null;

	[SerializeField]
	private LevelInfoMetadata levelInfoMetadata = null;

	[Space]
	[SerializeField]
	private AnimatedButton leaderboardLockedButton = null;

	[SerializeField]
	private AnimatedButton leaderboardUnlockedButton = null;

	[Space]
	[SerializeField]
	private VisualStateMachine visualStateMachine = null;

	public event Action OnLeaderboard;

	/// <summary>
	/// The level most recently passed to SetLevel; rank callbacks compare against it to tell
	/// whether they are still current.
	/// </summary>
	private Level levelPrefab;

	public void SetLevel(Level levelPrefab)
	{
		TextMeshProHelper.SetLocalizedText(levelTitleText, levelPrefab.GetTranslatedLevelTitleInPack());
		levelInfoMetadata.SetLevel(levelPrefab);
		bool isPacksTimeTrialsReward = RewardHelper.IsUnlocked(levelPrefab.Pack.TimeTrialsReward);
		bool isTimeTrialsLocked = !isPacksTimeTrialsReward;

		// While the pack's time trials reward is still locked the "medals-locked" state shows; the
		// rank is fetched only once the reward is unlocked.
		if (isTimeTrialsLocked)
		{
			// Storing the level on the locked path too makes any rank request still pending for an
			// earlier level see a mismatch and be dropped.
			this.levelPrefab = levelPrefab;
			visualStateMachine.SetState("medals-locked", false);
		}
		else
		{
			visualStateMachine.SetState("rank-info-loading", false);

			// For example, SetLevel(A) followed by SetLevel(B) before A's answer arrives: A's
			// callback sees A != B and returns, so B's view stays intact.
			Level targetLevelPrefab = levelPrefab;
			this.levelPrefab = levelPrefab;
			// The first callback receives a leaderboard entry, and the second, taking no
			// arguments, switches to the not-in-leaderboard state.
			LevelLeaderboard.Service.GetRankInfo(levelPrefab, (entry) =>
			{
				if (targetLevelPrefab != this.levelPrefab)
				{
					return;
				}

				visualStateMachine.SetState("rank-info-loaded", false);

				leaderboardEntryPlaneIcon.Set(entry.PlaneID, entry.PlaneSkinID);
				// The rank and the rank percentage are passed as named values into the translated
				// string.
				TextMeshProHelper.SetLocalizedText(leaderboardEntryRankText, Localization.GetTranslation("level-info-rank-info", "rank", entry.Rank.ToString(), "rankPercentage", entry.RankPercentage.ToString()));
				string timerText = StringHelper.GetTimerText(entry.TimeInSeconds, 3);
				TextMeshProHelper.SetLocalizedText(leaderboardEntryTimeText, Localization.GetTranslation("level-info-time", "time", timerText));
			},
			() =>
			{
				if (targetLevelPrefab != this.levelPrefab)
				{
					return;
				}

				visualStateMachine.SetState("rank-not-in-leaderboard", false);
			});
		}
	}

	protected override void OnInitialize()
	{
	}
	protected override void OnShow()
	{
		gameObject.SetActive(true);

		// Subscribed on every show and removed on both hide paths, so each visible period holds
		// exactly one subscription per button.
		leaderboardLockedButton.OnClick += OnLeaderboardClicked;
		leaderboardUnlockedButton.OnClick += OnLeaderboardClicked;
	}

	protected override void OnHide()
	{
		DeactivateAfterAnimatedHide();

		leaderboardLockedButton.OnClick -= OnLeaderboardClicked;
		leaderboardUnlockedButton.OnClick -= OnLeaderboardClicked;
	}

	protected override void OnHideInstant()
	{
		gameObject.SetActive(false);

		leaderboardLockedButton.OnClick -= OnLeaderboardClicked;
		leaderboardUnlockedButton.OnClick -= OnLeaderboardClicked;
	}

	private void OnLeaderboardClicked()
	{
		OnLeaderboard?.Invoke();
	}
}

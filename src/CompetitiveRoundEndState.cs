/*
 * Handles the end of each competitive round. It updates best times, shows the round results and
 * runs the per-round mission pass once per round. A complete run finalizes, submits and reports
 * the match; otherwise the player is offered the next round, and the back action asks to forfeit.
 * Both paths reach the promotion state with the pre-match star total.
 */
using UnityEngine;

#pragma warning disable 649

public class CompetitiveRoundEndState : AbstractStateWithData<CompetitiveRoundEndState.StateData>
{
	[SerializeField, AssetDropdown("Audio/SFX/UI/Animation/Popups", typeof(AudioSource))]
	private AudioSource forfeitPopupSound;

	/// <summary>
	/// Set through the out parameter of Competitive.ProcessMatchEnd on completion or forfeit, then
	/// handed to CompetitivePromotionState.
	/// </summary>
	private int previousTotalStars;

	private CompetitiveRunData processedRunData;
	/// <summary>
	/// Starts at -1 so that, together with a null processedRunData, the first activation always
	/// runs the mission pass, even for round 0.
	/// </summary>
	private int processedRoundIndex = -1;


	protected override void OnActivate()
	{
		stateData.RunData.UpdateBestTimes();

		TopBarScreen.Instance.Hide();
		CompetitiveRoundEndScreen.Instance.Initialize(stateData.RunData);
		CompetitiveRoundEndScreen.Instance.Show(Analytics.ScreenCategory.COMPETITIVE, Analytics.ScreenName.ROUND_END);
		CompetitiveRoundEndScreen.Instance.OnContinue += OnScreenContinue;

		// A return from plane select or the shop enters this state again for the same round, whose
		// run the missions have already counted.
		if (processedRunData != stateData.RunData || processedRoundIndex != stateData.RunData.CurrentRoundIndex)
		{
			processedRunData = stateData.RunData;
			processedRoundIndex = stateData.RunData.CurrentRoundIndex;
			MissionSlot.ProcessAll(LevelRunData.Instance);
		}

		if (stateData.RunData.IsComplete)
		{
			// Match end is processed before submitting, so previousTotalStars holds the total
			// before this match; the run-level mission pass follows the per-round pass above.
			Competitive.ProcessMatchEnd(stateData.RunData, out previousTotalStars);
			Competitive.Service.SubmitRun(stateData.RunData);
			Analytics.Service.DispatchMatchEnded(stateData.RunData);

			MissionSlot.ProcessAll(stateData.RunData);
		}
		else
		{
			// The next round is offered at a fuel cost of 0 with no reward, matching FuelPrice = 0
			// below.
			RunStartScreen.Instance.Initialize(0, null);
			RunStartScreen.Instance.Show();
			RunStartScreen.Instance.OnStart += OnScreenStart;

			BackScreen.Instance.AddListener(OnScreenBack);
		}
	}


	protected override void OnDeactivate()
	{
		CompetitiveRoundEndScreen.Instance.Hide();
		CompetitiveRoundEndScreen.Instance.OnContinue -= OnScreenContinue;

		RunStartScreen.Instance.Hide();
		RunStartScreen.Instance.OnStart -= OnScreenStart;

		BackScreen.Instance.RemoveListener(OnScreenBack);
	}


	protected override void OnActiveUpdate()
	{
	}


	private void OnScreenStart(PlaneSkin selectedSkin)
	{
		RunStartParameters runStartParameters = new RunStartParameters()
		{
			FuelPrice = 0,
			SelectedSkin = selectedSkin,

			OutOfFuelScreenCategory = Analytics.ScreenCategory.COMPETITIVE,
			ShopClickOrigin = Analytics.ScreenName.OUT_OF_FUEL_LEVEL_INFO,
			ShopTransition = true,

			GotoStateAfterSuccess = () =>
			{
				// The round index advances only on a successful start, so returning from plane
				// select or the shop reenters this state for the same round.
				stateData.RunData.CurrentRoundIndex = stateData.RunData.CurrentRoundIndex + 1;
				fsm.GotoState<CompetitiveGameplayState, CompetitiveGameplayState.StateData>(new CompetitiveGameplayState.StateData(stateData.RunData, false), true);
			},

			QueueStateAfterPlaneSelect = () => fsm.GotoState<CompetitiveRoundEndState, CompetitiveRoundEndState.StateData>(new CompetitiveRoundEndState.StateData(stateData.RunData), true, QueueMode.After),
			QueueStateAfterShop = () => fsm.GotoState<CompetitiveRoundEndState, CompetitiveRoundEndState.StateData>(new CompetitiveRoundEndState.StateData(stateData.RunData), true, QueueMode.After)
		};

		StateHelper.TryRunStart(this, runStartParameters);
	}


	private void OnScreenContinue()
	{
		ContinueToPromotion();
	}


	private void OnScreenBack()
	{
		// Used as both the Stay action and the other callback, it registers OnScreenBack again so
		// a later back press can show the alert again.
		System.Action removeBackListener = () => BackScreen.Instance.AddListener(OnScreenBack);

		Audio.PlaySound(forfeitPopupSound);
		AlertScreen.Show(Analytics.ScreenCategory.COMPETITIVE, Analytics.ScreenName.FORFEIT,
			"Forfeit?",
			"Leaving will result in a loss!",
			"alert", null, null,
			"Stay",
			removeBackListener, removeBackListener,
			"Forfeit", () =>
			{
				Analytics.Service.DispatchMatchForfeit(stateData.RunData);
				// A forfeit ends the match through the same ProcessMatchEnd call with an extra
				// true argument, so the promotion screen still gets the prior star total.
				Competitive.ProcessMatchEnd(stateData.RunData, out previousTotalStars, true);
				ContinueToPromotion();
			});
	}


	private void ContinueToPromotion()
	{
		fsm.GotoState<CompetitivePromotionState, CompetitivePromotionState.StateData>(new CompetitivePromotionState.StateData(previousTotalStars));
	}


	public class StateData : AbstractStateData
	{
		public readonly CompetitiveRunData RunData;

		public StateData(CompetitiveRunData runData)
		{
			RunData = runData;
		}
	}
}

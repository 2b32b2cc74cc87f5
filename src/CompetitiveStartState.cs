/*
 * Acts as the competitive hub. It plays menu music, shows the top bar, clears any level, restores
 * the default theme and refreshes server time. After a season end it queues season end, rewards
 * and season start before returning here. Otherwise it shows the start, run-start and profile
 * screens, whose actions each lead to another state.
 */
using UnityEngine;

#pragma warning disable 649

public class CompetitiveStartState : AbstractStateWithData<CompetitiveStartState.StateData>
{
	[SerializeField]
	private Reward competitiveReward;


	protected override void OnActivate()
	{
		Audio.PlayMusic("menu_music");

		TopBarScreen.Instance.Show();
		TopBarScreen.Instance.AddShopListener(OnTopBarShop);
		// Pending reward screens are shown from the experience tween's callback; the callback's
		// flag is ignored.
		TopBarScreen.Instance.TweenExperience(isCallbackDelayed => 
		{ 
			RewardScreen.ShowRewardsIfNeeded(); 
		});
		// Among the states here, only the promotion state passes true.
		if(stateData.ShowMissionProgress)
        {
			MissionsProgressScreen.Instance.Show();
		}

		AbstractLevel.DestructLevel(true, true, true);

		Theme.SetTheme(Theme.GetDefault(), true, true);
		Competitive.RefreshServerTime();

		if (Competitive.IsSeasonEnded)
		{
			// Clearing first makes these four states run in order, ending with a fresh start state
			// without mission progress. The early return leaves the hub screens unshown and their
			// listeners unregistered.
			fsm.ClearQueue();
			fsm.GotoState<CompetitiveSeasonEndedState>(false, QueueMode.After);
			fsm.GotoState<RewardState>(false, QueueMode.After);
			fsm.GotoState<CompetitiveSeasonStartedState>(false, QueueMode.After);
			fsm.GotoState<CompetitiveStartState, CompetitiveStartState.StateData>(new CompetitiveStartState.StateData(false), false, QueueMode.After);
			fsm.ContinueQueue();
			return;
		}

		CompetitiveStartScreen.Instance.Show(Analytics.ScreenCategory.COMPETITIVE, Analytics.ScreenName.START);
		CompetitiveStartScreen.Instance.OnCareer += OnScreenCareer;
		CompetitiveStartScreen.Instance.OnLeague += OnScreenLeague;

		BackScreen.Instance.AddListener(OnScreenBack);

		// The run-start screen shows the competitive fuel cost and the serialized reward, the same
		// price charged in OnScreenStart.
		RunStartScreen.Instance.Initialize(Monetization.Instance.CompetitiveFuelCost, competitiveReward);
		RunStartScreen.Instance.Show();
		RunStartScreen.Instance.OnStart += OnScreenStart;

		ProfileScreen.Instance.Show();
		ProfileScreen.Instance.OnClick += OnProfileClicked;
	}


	protected override void OnDeactivate()
	{
		CompetitiveStartScreen.Instance.Hide();
		CompetitiveStartScreen.Instance.OnCareer -= OnScreenCareer;
		CompetitiveStartScreen.Instance.OnLeague -= OnScreenLeague;

		BackScreen.Instance.RemoveListener(OnScreenBack);

		RunStartScreen.Instance.Hide();
		RunStartScreen.Instance.OnStart -= OnScreenStart;

		TopBarScreen.Instance.RemoveShopListener(OnTopBarShop);

		ProfileScreen.Instance.Hide();
		ProfileScreen.Instance.OnClick -= OnProfileClicked;
	}


	protected override void OnActiveUpdate()
	{
	}


	private void OnScreenCareer()
	{
		fsm.GotoState<CompetitiveCareerState>();
	}


	private void OnScreenLeague()
	{
		fsm.GotoState<CompetitiveLeaguesState>();
	}


	private void OnScreenBack()
	{
		fsm.GotoState<MenuState>();
	}


	private void OnScreenStart(PlaneSkin selectedSkin)
	{
		// TryRunStart charges the competitive fuel cost. Success goes to matchmaking, while plane
		// select or the shop queue this state to come back to.
		RunStartParameters runStartParameters = new RunStartParameters()
		{
			FuelPrice = Monetization.Instance.CompetitiveFuelCost,
			SelectedSkin = selectedSkin,

			OutOfFuelScreenCategory = Analytics.ScreenCategory.LEVELS,
			ShopClickOrigin = Analytics.ScreenName.OUT_OF_FUEL_LEVEL_INFO,
			ShopTransition = false,

			GotoStateAfterSuccess = () => 
				fsm.GotoState<CompetitiveSearchingState>(true),

			QueueStateAfterPlaneSelect = () => 
				fsm.GotoState<CompetitiveStartState>(true, QueueMode.After),

			QueueStateAfterShop = () => 
				fsm.GotoState<CompetitiveStartState>(true, QueueMode.After)
		};

		StateHelper.TryRunStart(this, runStartParameters);
	}


	private void OnTopBarShop(ShopScreen.PageIndex pageIndex)
	{
		// Clearing the queue before adding the shop and the return keeps earlier queued states
		// from running in between.
		fsm.ClearQueue();
		fsm.GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(pageIndex), false, QueueMode.After);
		fsm.GotoState<CompetitiveStartState, CompetitiveStartState.StateData>(new CompetitiveStartState.StateData(false), false, QueueMode.After);
		fsm.ContinueQueue();
	}


	private void OnProfileClicked(ProfileScreen.Element element)
	{
		fsm.ClearQueue();
		// The profile edit state receives whether the avatar element was the one clicked.
		fsm.GotoState<ProfileEditState, ProfileEditState.StateData>(new ProfileEditState.StateData(element == ProfileScreen.Element.Avatar), false, QueueMode.After);
		fsm.GotoState<CompetitiveStartState, CompetitiveStartState.StateData>(new CompetitiveStartState.StateData(false), false, QueueMode.After);
		fsm.ContinueQueue();
	}

	public class StateData : AbstractStateData
    {
		public StateData(bool showMissionProgress)
        {
			ShowMissionProgress = showMissionProgress;
		}

		public bool ShowMissionProgress { get; private set; }
    }
}

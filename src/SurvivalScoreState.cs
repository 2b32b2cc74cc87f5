/*
 * Ends a survival run: on activation it writes plane statistics and visited themes to persistence,
 * marks the run crashed, sends the run-ended analytics, processes missions and shows the score,
 * top bar and mission screens. Continue goes straight to SurvivalStartState, while the shop button
 * queues the shop first and the start state after it.
 */
using UnityEngine;

public class SurvivalScoreState : AbstractState
{
	public SurvivalScoreState()
	{

	}

	protected override void OnActivate()
	{
		LevelRunData.Instance.LogPlaneStatisticToPersistence();
		LevelRunData.Instance.IsCrashed = true;

		Analytics.Service.DispatchSurvivalRunEnded(LevelRunData.Instance, RunPerformanceRecorder.Instance);

		foreach (Theme theme in LevelRunData.Instance.VisitedThemes)
		{
			Persistence.SetSurvivalThemeVisited(theme, true);
		}
		
		AbstractScreen<TopBarScreen>.Instance.Show();
		AbstractScreen<TopBarScreen>.Instance.AddShopListener(OnTopBarShop);

		AbstractScreen<SurvivalScoreScreen>.Instance.Show(Analytics.ScreenCategory.SURVIVAL, Analytics.ScreenName.END);
		AbstractScreen<SurvivalScoreScreen>.Instance.OnContinue += OnScreenContinue;

		MissionSlot.ProcessAll(LevelRunData.Instance);
		AbstractScreen<MissionsProgressScreen>.Instance.Show();
	}

	protected override void OnDeactivate()
	{
		AbstractScreen<TopBarScreen>.Instance.RemoveShopListener(OnTopBarShop);

		AbstractScreen<SurvivalScoreScreen>.Instance.OnContinue -= OnScreenContinue;
		AbstractScreen<SurvivalScoreScreen>.Instance.Hide();

		// Leaving the score screen destroys the level and restores the default theme.
		AbstractLevel.DestructLevel();

		Theme.SetTheme(Theme.GetDefault(), true);
	}

	protected override void OnActiveUpdate()
	{

	}

	private void OnScreenContinue()
	{
		// Goes to the start state with no start stage in its data.
		fsm.GotoState<SurvivalStartState, SurvivalStartState.StateData>(stateData: new SurvivalStartState.StateData(null),
																	  queueMode: QueueMode.None);
	}

	private void OnTopBarShop(ShopScreen.PageIndex pageIndex)
	{
		// The queue is replaced so the shop comes first, destroying the level and resetting the
		// theme in its transition callback, and the start state follows.
		fsm.ClearQueue();
		fsm.GotoState<ShopState, ShopState.StateData>(stateData: new ShopState.StateData(pageIndex),
													  queueMode: QueueMode.After,
													  onTransition: () => {
		                                                    AbstractLevel.DestructLevel();
		                                                    Theme.SetTheme(Theme.GetDefault(), true, true);
		                                                  });
		fsm.GotoState<SurvivalStartState, SurvivalStartState.StateData>(stateData: new SurvivalStartState.StateData(null), queueMode: QueueMode.After);
		fsm.ContinueQueue();
	}
}

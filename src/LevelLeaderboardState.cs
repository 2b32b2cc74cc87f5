/*
 * Shows a level's leaderboard, but only for a player with a display name. On activation it tweens
 * the incoming level widget away and destroys it. It then opens the leaderboard, or first shows
 * the register screen, where success continues to the leaderboard and cancel returns to
 * LevelInfoState. The shop listener is added at once, while the back listener is added only once
 * the leaderboard is shown; OnDeactivate removes both.
 */
using DG.Tweening;
using UnityEngine;

public class LevelLeaderboardState : AbstractStateWithData<LevelLeaderboardState.StateData>
{
	#region AbstractState

	protected override void OnActivate()
    {
        TopBarScreen.Instance.AddShopListener(OnTopBarShop);

        if (stateData.LevelVisualWidget != null)
        {
            // Moves the widget to the hidden level spot over 0.1 s, then destroys it, since the
            // info screen builds a new one on return.
            stateData.LevelVisualWidget.transform.DOMove(DetachCanvas.Instance.HiddenLevelLocator.position, 0.1f).OnComplete
            (
                delegate
                {
                    Destroy(stateData.LevelVisualWidget.gameObject);
                }
            );
        }

        // A null or empty name counts as unregistered.
        if (!string.IsNullOrEmpty(Persistence.DisplayName))
        {
            ContinueToLeaderboard();
        }
        else
        {
            Analytics.Service.DispatchUIScreenOpenedLeaderboard(Analytics.ScreenName.NOT_REGISTERED, stateData.LevelPrefab);

            RegisterScreen.Show(false, delegate (string displayName)
            {
                ContinueToLeaderboard();
            },
            delegate
            {
                // Cancelling registration returns to LevelInfoState with fresh data, so that state
                // creates its own widget.
                fsm.GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(stateData.LevelPrefab, null, null, null));
            });
        }
    }

    protected override void OnDeactivate()
    {
        LevelLeaderboardScreen.Instance.Hide(false);

        BackScreen.Instance.RemoveListener(OnScreenBack);
        TopBarScreen.Instance.RemoveShopListener(OnTopBarShop);
    }

    protected override void OnActiveUpdate()
    {
    }

	#endregion

	#region StateData

	public class StateData : AbstractStateData
    {
        public StateData(Level levelPrefab, LevelVisualWidget levelVisualWidget)
        {
            LevelPrefab = levelPrefab;
            LevelVisualWidget = levelVisualWidget;
        }

        public Level LevelPrefab { get; private set; }
        public LevelVisualWidget LevelVisualWidget { get; private set; }
    }

	#endregion

	#region Screen Events

	private void OnScreenBack()
    {
        fsm.GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(stateData.LevelPrefab, null, null, null));
    }

	#endregion

	#region Helper Functions

	/// <summary>
	/// Back is handled only from here on. OnDeactivate still calls RemoveListener even if this
	/// never ran.
	/// </summary>
	private void ContinueToLeaderboard()
    {
        LevelLeaderboardScreen.Instance.SetLevel(stateData.LevelPrefab);
        LevelLeaderboardScreen.Instance.Show();

        BackScreen.Instance.AddListener(OnScreenBack);
    }

    /// <summary>
    /// Follows the same queue pattern as LevelInfoState: the shop, then a fresh info state, so
    /// leaving the shop returns to this level's info rather than the leaderboard.
    /// </summary>
    private void OnTopBarShop(ShopScreen.PageIndex pageIndex)
    {
        fsm.ClearQueue();

        fsm.GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(pageIndex), true, QueueMode.After);
        fsm.GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(stateData.LevelPrefab, null, null, null), true, QueueMode.After);
        fsm.ContinueQueue();
    }

	#endregion
}

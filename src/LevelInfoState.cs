/*
 * Shows one level's info screen and run-start panel as a state of the fsm, and animates the
 * level's visual widget from the detach canvas into that screen. OnActivate takes over the widget
 * handed in or creates one, dismisses any incoming pack widget, shows the screens and subscribes
 * to their events. OnDeactivate hides the screens, unsubscribes, and destroys the widget unless a
 * handler has passed it on to the next state. The start, leaderboard, back and shop events each
 * lead to another state, and start and shop queue a return here with fresh StateData.
 */
using DG.Tweening;
using UnityEngine;

public class LevelInfoState : AbstractStateWithData<LevelInfoState.StateData>
{
    [SerializeField]
    private LevelVisualWidget levelVisualWidgetPrefab;

    private LevelVisualWidget levelVisualWidget;
    /// <summary>
    /// OnDeactivate destroys this widget. OnActivate sets it at its end, and the back and
    /// leaderboard handlers clear it when they hand the widget to the next state, so the
    /// handed-over widget outlives this state.
    /// </summary>
    private LevelVisualWidget levelVisualWidgetToDestroy;

	#region AbstractState

	protected override void OnActivate()
    {
        LevelPackWidget existingLevelPackWidget = stateData.LevelPackWidget;
        // A widget passed in by the previous state is reused, so the same visual keeps animating
        // instead of being rebuilt.
        levelVisualWidget = stateData.LevelVisualWidget;
        Transform canvasLevelInfoTransform = DetachCanvas.Instance.LevelInfoLocator;

        if (existingLevelPackWidget != null)
        {
            // Slides the pack widget to the hidden pack spot over 0.1 s and then destroys it. The
            // closure captures the local, so it still targets that widget after the state has
            // changed.
            existingLevelPackWidget.transform.DOMove(DetachCanvas.Instance.HiddenLevelPackLocator.position, 0.1f).OnComplete
            (
                delegate {
                    Destroy(existingLevelPackWidget.gameObject);
                }
            );
        }

        // A fresh widget is spawned only when none was handed in. It starts at the hidden location
        // so the tween below slides it in from there.
        if (levelVisualWidget == null)
        {
            levelVisualWidget = Instantiate(levelVisualWidgetPrefab, DetachCanvas.Instance.transform);
            levelVisualWidget.transform.position = DetachCanvas.Instance.HiddenLevelLocator.position;
            levelVisualWidget.Initialize(stateData.LevelPrefab);
        }

        levelVisualWidget.HideLevelNumber(false);
        // Both tweens wait 0.1 s, the length of the pack widget's exit. The 0.2 s move then
        // finishes 0.3 s after activation.
        levelVisualWidget.transform.DOScale(canvasLevelInfoTransform.localScale, 0.1f).SetDelay(0.1f);
        levelVisualWidget.transform.DOMove(canvasLevelInfoTransform.position, 0.2f).SetDelay(0.1f).OnComplete
        (
            delegate
            {
                // Once in place, the widget is reparented into the screen's container and its
                // transform is reset, so from then on it moves with the screen rather than the
                // detach canvas.
                levelVisualWidget.transform.SetParent(LevelInfoScreen.Instance.LevelVisualContainer);
                levelVisualWidget.transform.Reset();
            }
        );

        LevelInfoScreen.Instance.SetLevel(stateData.LevelPrefab);
        LevelInfoScreen.Instance.Show(Analytics.ScreenCategory.LEVELS, Analytics.ScreenName.LEVEL_INFO);
        // Every subscription here is undone in OnDeactivate; without that, each re-entry would
        // stack another handler.
        LevelInfoScreen.Instance.OnLeaderboard += OnScreenLeaderboard;

        BackScreen.Instance.AddListener(OnScreenBack);
        TopBarScreen.Instance.AddShopListener(OnTopBarShop);

        RunStartScreen.Instance.Initialize(Monetization.Instance.LevelFuelCost, null);
        RunStartScreen.Instance.Show();
        RunStartScreen.Instance.OnStart += OnScreenStart;

        // The plane-select requeue in OnScreenStart passes a skin. If PlaneSelectState reports a
        // selection, the panel reopens with the persisted skin, otherwise with the skin carried
        // in.
        if (stateData.SelectedPlaneSkin != null)
        {
            bool wasPlaneSelected = fsm.GetOrCreateState<PlaneSelectState>().WasPlaneSelected;
            if (wasPlaneSelected)
            {
                RunStartScreen.Instance.Open(Persistence.SelectedPlaneSkin);
            }
            else
            {
                RunStartScreen.Instance.Open(stateData.SelectedPlaneSkin);
            }
        }

        levelVisualWidgetToDestroy = levelVisualWidget;
    }

    protected override void OnDeactivate()
    {
        LevelInfoScreen.Instance.Hide(false);
        LevelInfoScreen.Instance.OnLeaderboard -= OnScreenLeaderboard;

        RunStartScreen.Instance.Hide(false);
        RunStartScreen.Instance.OnStart -= OnScreenStart;

        BackScreen.Instance.RemoveListener(OnScreenBack);
        TopBarScreen.Instance.RemoveShopListener(OnTopBarShop);

        // This is null when back or leaderboard handed the widget on, so the next state keeps it.
        if (levelVisualWidgetToDestroy != null)
        {
            Destroy(levelVisualWidgetToDestroy.gameObject);
        }
    }

    protected override void OnActiveUpdate()
    {
    }

	#endregion

	#region Screen Events

	/// <summary>
	/// Builds RunStartParameters and lets StateHelper.TryRunStart choose the next state through the
	/// callbacks. On success it goes to gameplay. After plane select it requeues this state with
	/// the chosen skin, and after the shop it requeues it with no skin. Both requeues pass null
	/// widgets, so OnActivate spawns a new visual.
	/// </summary>
	private void OnScreenStart(PlaneSkin selectedSkin)
    {
        RunStartParameters runStartParameters = new RunStartParameters
        {
            FuelPrice = Monetization.Instance.LevelFuelCost,
            SelectedSkin = selectedSkin,
            OutOfFuelScreenCategory = Analytics.ScreenCategory.LEVELS,
            ShopClickOrigin = Analytics.ScreenName.OUT_OF_FUEL_LEVEL_INFO,
            OnTransition = delegate
            {
                LevelInfoScreen.Instance.Hide(true);
            },
            ShopTransition = true,
            GotoStateAfterSuccess = delegate
            {
                fsm.GotoState<LevelGameplayState, LevelGameplayState.StateData>(new LevelGameplayState.StateData(stateData.LevelPrefab, false));
            },
            QueueStateAfterPlaneSelect = delegate
            {
                fsm.GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(stateData.LevelPrefab, null, null, selectedSkin), true, QueueMode.After);
            },
            QueueStateAfterShop = delegate
            {
                fsm.GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(stateData.LevelPrefab, null, null, null), true, QueueMode.After);
            }
        };

        StateHelper.TryRunStart(this, runStartParameters);
    }

    /// <summary>
    /// The leaderboard opens only when the pack's TimeTrialsReward is unlocked. In that case the
    /// widget goes back onto the detach canvas, is removed from the destroy slot and is passed to
    /// LevelLeaderboardState. Otherwise an alert shows the unlock hint and sends analytics from its
    /// callback.
    /// </summary>
    private void OnScreenLeaderboard()
    {
        bool unlocked = RewardHelper.IsUnlocked(stateData.LevelPrefab.Pack.TimeTrialsReward);

        if (unlocked)
        {
            levelVisualWidget.transform.SetParent(DetachCanvas.Instance.transform);
            levelVisualWidgetToDestroy = null;
            fsm.GotoState<LevelLeaderboardState, LevelLeaderboardState.StateData>(new LevelLeaderboardState.StateData(stateData.LevelPrefab, levelVisualWidget), false);
        }
        else
        {
            AlertScreen.Show(Analytics.ScreenCategory.LEADERBOARD, Analytics.ScreenName.LOCKED, Localization.GetTranslation("leaderboard-locked-alert-title"), RewardHelper.GetHint(stateData.LevelPrefab.Pack.TimeTrialsReward), "lock", delegate
            {
                Analytics.Service.DispatchUIScreenOpenedLeaderboard(Analytics.ScreenName.LOCKED, stateData.LevelPrefab);
            });
        }
    }

    /// <summary>
    /// Makes the same handoff as the leaderboard path, giving the widget and the level's pack to
    /// LevelSelectState.
    /// </summary>
    private void OnScreenBack()
    {
        levelVisualWidget.transform.SetParent(DetachCanvas.Instance.transform);
        levelVisualWidgetToDestroy = null;
        fsm.GotoState<LevelSelectState, LevelSelectState.StateData>(new LevelSelectState.StateData(stateData.LevelPrefab.Pack, levelVisualWidget), false);
    }

    /// <summary>
    /// Clears the queue, queues the shop followed by a fresh LevelInfoState, then runs the queue,
    /// so leaving the shop lands back here.
    /// </summary>
    private void OnTopBarShop(ShopScreen.PageIndex pageIndex)
    {
        fsm.ClearQueue();

        fsm.GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(pageIndex), true, QueueMode.After);
        fsm.GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(stateData.LevelPrefab, null, null, null), true, QueueMode.After);

        fsm.ContinueQueue();
    }

	#endregion

	#region StateData

	/// <summary>
	/// Immutable input for one activation. Null widgets mean there is no pack widget to dismiss and
	/// a new level widget must be created.
	/// </summary>
	public class StateData : AbstractStateData
    {
        public readonly Level LevelPrefab;
        public readonly LevelPackWidget LevelPackWidget;
        public readonly LevelVisualWidget LevelVisualWidget;
        public readonly PlaneSkin SelectedPlaneSkin;

        public StateData(Level levelPrefab, LevelPackWidget existingLevelPackWidget, LevelVisualWidget existingLevelVisualWidget, PlaneSkin selectedPlaneSkin)
        {
            LevelPrefab = levelPrefab;
            LevelPackWidget = existingLevelPackWidget;
            LevelVisualWidget = existingLevelVisualWidget;
            SelectedPlaneSkin = selectedPlaneSkin;
        }
    }

	#endregion
}

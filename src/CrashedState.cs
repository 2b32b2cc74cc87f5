/// <summary>
/// Runs the screen flow after a level crash. On activation it shows the crash screen, logs the
/// failure for the level prefab, awards experience for a failed level run, processes missions and
/// shows their progress. Once the top bar's experience tween calls back, it either offers a
/// suggested plane or goes straight to the pending rewards. Retry, quit and shop events are wired
/// in OnActivate and unwired in OnDeactivate. Every handler reads the same stateData.LevelPrefab
/// that was supplied when the state was entered.
/// </summary>
public class CrashedState : AbstractStateWithData<CrashedState.StateData>
{
    protected override void OnActivate()
    {
        AbstractScreen<CrashedScreen>.Instance.Show(Analytics.ScreenCategory.LEVELS, Analytics.ScreenName.CRASHED);
        // These subscriptions are mirrored by the removals in OnDeactivate; without them a second
        // activation would add the handlers again and one button press would run them twice.
        AbstractScreen<CrashedScreen>.Instance.OnRetry += OnScreenRetry;
        AbstractScreen<CrashedScreen>.Instance.OnQuit += OnScreenQuit;

        // Persistence.
        Persistence.AddLevelFailLog(stateData.LevelPrefab, true);

        // Experience.
        int calculatedExperience = Experience.CalculateExperience(Experience.RunType.Level, false);
        // Experience is computed for a Level run with the flag false and added right away, before
        // the top bar is shown and its tween started.
        Experience.AddExperience(calculatedExperience);

        // Top bar.
        AbstractScreen<TopBarScreen>.Instance.Show();
        // The plane offer and the reward check both wait for this callback, so they only appear
        // after the tween reports back; the isCallbackDelayed argument is not read.
        AbstractScreen<TopBarScreen>.Instance.TweenExperience(new System.Action<bool>(delegate (bool isCallbackDelayed)
        {
            // Plane offer.
            Plane planeOffer = Persistence.GetLevelFailLogPlaneSuggestion(stateData.LevelPrefab);

            if (planeOffer != null)
            {
                // The fail log for the same level prefab decides whether a suggestion exists; if
                // one does, the alert opens half a second after the tween callback.
                CoroutineHelper.Delay(.5f, delegate
                {
                    AlertScreen.Show(
                        Analytics.ScreenCategory.LEVELS,
                        Analytics.ScreenName.PLANE_OFFER,
                        Localization.GetTranslation("plane-offer-title"),
                        Localization.GetTranslation(PlaneType.GetPlaneOfferInfoKey(planeOffer.PlaneType.Group), "plane", planeOffer.Title.Translation),
                        "plane-offer", null, planeOffer.Thumbnail,
                        "View",
                        () =>
                        {
                            // Clearing the queue first drops anything queued earlier, so View
                            // leads to plane selection for the offered plane, using the skin from
                            // GetSkin(null), and then to the info of the crashed level.
                            fsm.ClearQueue();
                            fsm.GotoState<PlaneSelectState, PlaneSelectState.StateData>(new PlaneSelectState.StateData(planeOffer, planeOffer.GetSkin(null)), true, QueueMode.After);
                            fsm.GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(stateData.LevelPrefab, null, null, null), true, QueueMode.After);
                            fsm.ContinueQueue();
                        },
                        delegate
                        {
                            // Closing the alert without View still reaches the reward check 0.3
                            // seconds later, so rewards are not skipped when the offer is
                            // declined.
                            CoroutineHelper.Delay(.3f, delegate
                            {
                                RewardScreen.ShowRewardsIfNeeded();
                            });
                        }, null, null);
                }, true, false);
            }
            else
            {
                RewardScreen.ShowRewardsIfNeeded();
            }
        }));

        // Missions.
        MissionSlot.ProcessAll(LevelRunData.Instance);

        // Missions progress.
        AbstractScreen<MissionsProgressScreen>.Instance.Show();

        AbstractScreen<TopBarScreen>.Instance.AddShopListener(OnTopBarShop);
    }
    protected override void OnDeactivate()
    {
        AbstractScreen<CrashedScreen>.Instance.Hide(false);
        AbstractScreen<CrashedScreen>.Instance.OnRetry -= OnScreenRetry;
        AbstractScreen<CrashedScreen>.Instance.OnQuit -= OnScreenQuit;

        AbstractScreen<TopBarScreen>.Instance.RemoveShopListener(OnTopBarShop);
    }
    protected override void OnActiveUpdate()
    {

    }
    private void OnScreenRetry()
    {
        // Retry goes through TryLevelRetry with the crashed level prefab and the analytics screen
        // name passed here.
        this.TryLevelRetry(stateData.LevelPrefab, Analytics.ScreenName.OUT_OF_FUEL_LEVEL_CRASHED);
    }
    private void OnScreenQuit()
    {
        // The level is not destroyed here; GotoState receives this delegate as its transition
        // callback.
        System.Action transitionCallback = delegate
        {
            Level.DestructLevel();
        };

        // A level without a pack returns to the pack list, and a level inside a pack returns to
        // that pack's level list; both switches use QueueMode.None.
        if (stateData.LevelPrefab.Pack == null)
        {
            fsm.GotoState<LevelPackSelectState, LevelPackSelectState.StateData>(new LevelPackSelectState.StateData(), true, QueueMode.None, false, transitionCallback);
        }
        else
        {
            fsm.GotoState<LevelSelectState, LevelSelectState.StateData>(new LevelSelectState.StateData(stateData.LevelPrefab.Pack), true, QueueMode.None, false, transitionCallback);
        }
    }
    private void OnTopBarShop(ShopScreen.PageIndex pageIndex)
    {
        // The page index chosen on the top bar is passed on, together with the current level
        // prefab.
        this.GotoShopFromLevel(stateData.LevelPrefab, pageIndex);
    }

    /// <summary>
    /// Entry data for this state; the level prefab is set once in the constructor and is read by
    /// every handler above.
    /// </summary>
    public new class StateData : AbstractStateData
    {
        public StateData(Level levelPrefab)
        {
            LevelPrefab = levelPrefab;
        }

        public Level LevelPrefab { get; private set; }
    }
}

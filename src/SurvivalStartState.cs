/*
 * Runs the survival start menu. On activation it plays menu music, tears down any loaded level,
 * resets the theme, shows the start, top-bar and run-start screens and hooks their events;
 * OnDeactivate hides and unhooks them. Starting a run is handed to StateHelper.TrySurvivalStart,
 * upgrades are activated directly or after a rewarded ad, and the top-bar shop queues the shop
 * followed by a return to this state.
 */
using UnityEngine;

public class SurvivalStartState : AbstractStateWithData<SurvivalStartState.StateData>
{
    /// <summary>
    /// Serialized so it is set on the component in the Unity inspector; passed to TrySurvivalStart
    /// as StartStage.
    /// </summary>
    [SerializeField]
    private SurvivalStage startStage;

    [SerializeField]
    private Reward survivalReward;

    public class StateData : AbstractStateData
    {
        public readonly PlaneSkin SelectedPlaneSkin;

        public StateData(PlaneSkin selectedPlaneSkin = null)
        {
            SelectedPlaneSkin = selectedPlaneSkin;
        }
    }

    protected override void OnActivate()
    {
        Audio.PlayMusic("menu_music");

        AbstractScreen<SurvivalStartScreen>.Instance.Show(Analytics.ScreenCategory.SURVIVAL, Analytics.ScreenName.START);
        AbstractScreen<SurvivalStartScreen>.Instance.OnUpgradeClick += OnScreenUpgradeClicked;

        AbstractScreen<BackScreen>.Instance.AddListener(OnScreenBack);

        // show and config top bar
        AbstractScreen<TopBarScreen>.Instance.Show();
        AbstractScreen<TopBarScreen>.Instance.AddShopListener(OnTopBarShop);

        AbstractLevel.DestructLevel(waitForPotentialReuse: false);
        Theme.SetTheme(Theme.GetDefault());

        AbstractScreen<RunStartScreen>.Instance.Initialize(Monetization.Instance.SurvivalFuelCost, survivalReward);
        AbstractScreen<RunStartScreen>.Instance.Show();
        AbstractScreen<RunStartScreen>.Instance.OnStart += OnScreenStart;

        // A skin is carried in when the entry queued by QueueStateAfterPlaneSelect brings the
        // player back, and then the run-start screen opens straight away.
        if (stateData.SelectedPlaneSkin != null)
        {
            // If PlaneSelectState has not been used yet, GetOrCreateState adds and initializes it
            // here just to read WasPlaneSelected.
            var isPlaneUnlocked = fsm.GetOrCreateState<PlaneSelectState>().WasPlaneSelected;

            if (isPlaneUnlocked)
            {
                AbstractScreen<RunStartScreen>.Instance.Open(Persistence.SelectedPlaneSkin);
            }
            else
            {
                AbstractScreen<RunStartScreen>.Instance.Open(stateData.SelectedPlaneSkin);
            }
        }
    }

    protected override void OnDeactivate()
    {
        AbstractScreen<SurvivalStartScreen>.Instance.Hide();
        AbstractScreen<SurvivalStartScreen>.Instance.OnUpgradeClick -= OnScreenUpgradeClicked;

        AbstractScreen<RunStartScreen>.Instance.Hide();
        AbstractScreen<RunStartScreen>.Instance.OnStart -= OnScreenStart;

        AbstractScreen<BackScreen>.Instance.RemoveListener(OnScreenBack);

        AbstractScreen<TopBarScreen>.Instance.RemoveShopListener(OnTopBarShop);
    }

    protected override void OnActiveUpdate() { }

    private void OnScreenStart(PlaneSkin selectedSkin)
    {
        // QueueStateAfterPlaneSelect queues a return to this state carrying the chosen skin, after
        // anything already in the queue.
        var parameters = new SurvivalStartParameters()
        {
            IsRestart = false,
            OnTransition = () =>
            {
                AbstractScreen<SurvivalStartScreen>.Instance.Hide(instant: true);
            },
            SelectedSkin = selectedSkin,
            QueueStateAfterPlaneSelect = () => fsm.GotoState<SurvivalStartState, SurvivalStartState.StateData>(new SurvivalStartState.StateData(selectedSkin), false, QueueMode.After),
            ShopClickOrigin = Analytics.ScreenName.OUT_OF_FUEL_SURVIVAL_START,
            StartStage = startStage
        };

        StateHelper.TrySurvivalStart(this, parameters);
    }

    private void OnScreenUpgradeClicked(Upgrade upgrade)
    {
        // The info popup opens when the upgrade is already active, when fewer than UpgradeLimit
        // upgrades are active, or when upgrades are unlimited; with a limit of 3 and 3 active, a
        // fourth shows UpgradesFullScreen instead.
        if (upgrade.IsActive() || Upgrade.GetActiveUpgradesAmount() < Monetization.Instance.UpgradeLimit || Monetization.Instance.HasUnlimitedUpgrades())
        {
            UpgradeInfoScreen.ShowUpgradeInfo(upgrade, OnUpgradeInfoPopupActivate);
        }
        else
        {
            UpgradesFullScreen.Show(upgrade, () =>
            {
                AbstractScreen<UpgradesFullScreen>.Instance.Hide();

                // The queue is replaced by the shop on its Subscription page followed by this
                // state; ContinueQueue opens the shop now and the shop's Back resumes here.
                fsm.ClearQueue();
                fsm.GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(ShopScreen.PageIndex.Subscription), false, QueueMode.After);
                // This overload does not call SetData, so the cached instance keeps the StateData
                // it last received.
                fsm.GotoState<SurvivalStartState>(false, QueueMode.After);
                fsm.ContinueQueue();
            });
        }
    }

    private void OnUpgradeInfoPopupActivate(Upgrade upgrade)
    {
        System.Action activateUpgrade = () =>
        {
            upgrade.Activate(Monetization.Instance.UpgradeTimeoutDuration);
            Analytics.Service.DispatchUpgradeActivated(upgrade);

            AbstractScreen<SurvivalStartScreen>.Instance.UpdateUpgradeStates();
        };

        // With free upgrades the activation is immediate; otherwise it runs only after the
        // rewarded ad succeeds and the pending screen finishes.
        if (Monetization.Instance.HasFreeUpgrades())
        {
            activateUpgrade.Invoke();
        }
        else
        {
            PendingScreen.ShowPending(
                "upgrade-activate-ad",
                () =>
                {
                    Advertisement.PlayAd(AdType.Rewarded, AdPlacement.UPGRADE_ACTIVATE, () =>
                    {
                        PendingScreen.FinishPending(true, () => activateUpgrade());
                    }, (Advertisement.FailReason failReason) =>
                    {
                        // A cancelled ad gets its own failure text key; every other failure uses
                        // the default.
                        if (failReason == Advertisement.FailReason.Cancelled)
                        {
                            PendingScreen.FinishPending(false, failedReasonContentKey: "upgrade-activate-ad-cancelled");
                        }
                        else
                        {
                            PendingScreen.FinishPending(false);
                        }
                    }
                    );
                }
            );
        }
    }

    private void OnScreenBack()
    {
        fsm.GotoState<MenuState>(showTransition: false);
    }

    private void OnTopBarShop(ShopScreen.PageIndex pageIndex)
    {
        fsm.ClearQueue();
        fsm.GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(pageIndex), false, QueueMode.After);
        // A null skin makes the return trip reopen the start menu without opening the run-start
        // screen.
        fsm.GotoState<SurvivalStartState, SurvivalStartState.StateData>(new SurvivalStartState.StateData(null), false, QueueMode.After);
        fsm.ContinueQueue();
    }
}

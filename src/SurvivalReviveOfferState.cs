/*
 * Offers the player a way to continue a survival run after a crash. On the first revive of a run
 * it shows either a free revive or an ad revive, and later revives cost coins priced by
 * ShowCoinOfferScreen. A revive returns to SurvivalGameplayState with the cached level through a
 * transition, while declining clears the queue and goes to SurvivalScoreState. OnDeactivate
 * unhooks and hides every offer screen the state may have shown.
 */
using UnityEngine;
using UnityEngine.UI;
public class SurvivalReviveOfferState : AbstractStateWithData<SurvivalReviveOfferState.StateData>
{
    public class StateData : AbstractStateData
    {
        public SurvivalLevel SurvivalLevel { get; private set; }

        public StateData(SurvivalLevel survivalLevel)
        {
            SurvivalLevel = survivalLevel;
        }
    }

    private int reviveCoinPrice;
    /// <summary>
    /// Kept across activations: it is replaced only when new data carries a level, so a re-entry
    /// without one reuses the last level.
    /// </summary>
    private SurvivalLevel cachedSurvivalLevel;

    protected override void OnActivate()
    {
        if (stateData != null && stateData.SurvivalLevel != null)
        {
            cachedSurvivalLevel = stateData.SurvivalLevel;
        }

        AbstractScreen<TopBarScreen>.Instance.Show();

        if (LevelRunData.Instance.ReviveCount == 0)
        {
            if (Monetization.Instance.IsFirstReviveFree())
            {
                reviveCoinPrice = 0;

                AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.Show(Analytics.ScreenCategory.SURVIVAL, Analytics.ScreenName.REVIVE_OFFER_FREE);

                AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.OnContinue += OnScreenContinue;
                AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.OnRevive += OnScreenGenericRevive;
                AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.Initialize(reviveCoinPrice,
                    InAppPurchases.IsSubscribed(InAppPurchases.ProductID.subscription_2),
                    Persistence.IsQuestCompleted(Quest.BuyFirstReviveFree)
                );
            }
            else
            {
                AbstractScreen<SurvivalReviveAdOfferScreen>.Instance.Show(Analytics.ScreenCategory.SURVIVAL, Analytics.ScreenName.REVIVE_OFFER_AD);
                AbstractScreen<SurvivalReviveAdOfferScreen>.Instance.OnContinue += OnScreenContinue;
                AbstractScreen<SurvivalReviveAdOfferScreen>.Instance.OnRevive += OnScreenAdRevive;
            }
        }
        else
        {
            ShowCoinOfferScreen();
        }
    }

    protected override void OnDeactivate()
    {
        // All three screens are unhooked whichever was shown; removing a handler that was never
        // added leaves an event unchanged.
        AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.OnContinue -= OnScreenContinue;
        AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.OnRevive -= OnScreenGenericRevive;
        AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.Hide();

        AbstractScreen<SurvivalReviveAdOfferScreen>.Instance.OnContinue -= OnScreenContinue;
        AbstractScreen<SurvivalReviveAdOfferScreen>.Instance.OnRevive -= OnScreenAdRevive;
        AbstractScreen<SurvivalReviveAdOfferScreen>.Instance.Hide();

        AbstractScreen<SurvivalRevivedScreen>.Instance.OnContinue -= OnSurvivalRevivedScreenContinue;
        AbstractScreen<SurvivalRevivedScreen>.Instance.Hide();
    }

    protected override void OnActiveUpdate() { }

    private void OnScreenAdRevive()
    {
        // The ad screen's revive event leads first to SurvivalRevivedScreen; the run resumes only
        // when that screen's continue fires.
        Analytics.Service.DispatchRevived(Analytics.ReviveMethod.AD, LevelRunData.Instance.GetCurrentStage(), LevelRunData.Instance.SurvivalCrashPart);

        AbstractScreen<SurvivalReviveAdOfferScreen>.Instance.Hide();
        AbstractScreen<SurvivalRevivedScreen>.Instance.Show();
        AbstractScreen<SurvivalRevivedScreen>.Instance.OnContinue += OnSurvivalRevivedScreenContinue;
    }

    private void OnScreenGenericRevive()
    {
        // Handlers are removed first because the second PayCoins callback calls
        // ShowCoinOfferScreen, which adds them again; without this they would fire twice.
        AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.OnContinue -= OnScreenContinue;
        AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.OnRevive -= OnScreenGenericRevive;
        AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.Hide();

        // A price of 0 comes from the free-first-revive branch in OnActivate; ShowCoinOfferScreen
        // gives a positive price for a positive base price and a ReviveCount of 1 or more.
        if (reviveCoinPrice == 0)
        {
            Analytics.Service.DispatchRevived(Analytics.ReviveMethod.FREE, LevelRunData.Instance.GetCurrentStage(), LevelRunData.Instance.SurvivalCrashPart);

            ProceedToRevive();
        }
        else
        {
            var transaction = new Transaction(TransactionName.BUY_REVIVE, reviveCoinPrice, 0);
            transaction.AddReceivedItem(ItemType.BOOST, Analytics.ItemName.REVIVE, 1);

            StateHelper.PayCoins(this,
                transaction,
                Analytics.ScreenCategory.SURVIVAL,
                "REVIVE_OFFER",
                false,
                () =>
                {
                    Analytics.Service.DispatchRevived(Analytics.ReviveMethod.COINS, LevelRunData.Instance.GetCurrentStage(), LevelRunData.Instance.SurvivalCrashPart);

                    CoroutineHelper.Delay(0.2f, () => ProceedToRevive());
                },
                () =>
                {
                    ShowCoinOfferScreen();
                },
                () =>
                {
                    // Puts a new entry for this state, with the cached level, at the front of the
                    // queue, so the next ContinueQueue comes back to this offer before anything
                    // queued earlier.
                    fsm.GotoState<SurvivalReviveOfferState, SurvivalReviveOfferState.StateData>(new SurvivalReviveOfferState.StateData(cachedSurvivalLevel), false, QueueMode.Before);
                });
        }
    }

    private void OnScreenContinue()
    {
        // Clearing drops pending switches so none of them resumes after the score state takes
        // over.
        fsm.ClearQueue();
        fsm.GotoState<SurvivalScoreState>();
    }

    private void ShowCoinOfferScreen()
    {
        var reviveCoinBasePrice = Monetization.Instance.CoinRevivePrice;
        // Price grows linearly with ReviveCount: a base of 50 with ReviveCount 1 gives 50 + 50×0 =
        // 50, and ReviveCount 3 gives 50 + 50×2 = 150.
        var reviveCountForPrice = LevelRunData.Instance.ReviveCount - 1;
        reviveCoinPrice = reviveCoinBasePrice + reviveCoinBasePrice * reviveCountForPrice;
        if (reviveCoinPrice > 9999)
        {
            reviveCoinPrice = Mathf.FloorToInt(reviveCoinPrice * 1000) / 1000;
        }

        AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.Show(Analytics.ScreenCategory.SURVIVAL, Analytics.ScreenName.REVIVE_OFFER_COIN);

        AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.OnContinue += OnScreenContinue;
        AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.OnRevive += OnScreenGenericRevive;
        AbstractScreen<SurvivalReviveGenericOfferScreen>.Instance.Initialize(reviveCoinPrice, false, false);
    }

    private void ProceedToRevive()
    {
        // showTransition is true, so the gameplay state is entered from the Transition callback
        // with isActivatedFromTransition set.
        fsm.GotoState<SurvivalGameplayState, SurvivalGameplayState.StateData>(new SurvivalGameplayState.StateData(cachedSurvivalLevel, true), true);
    }

    private void OnSurvivalRevivedScreenContinue()
    {
        ProceedToRevive();
    }
}

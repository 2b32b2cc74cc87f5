/*
 * Extension helpers that drive the state machine and modal screens for starting runs, paying with
 * fuel or coins, purchases, ads and account linking. Run starts pass through TryRunStart, which
 * sends a locked plane or skin to plane select, takes fuel, or opens the out-of-fuel screen. Level
 * retry and survival start only build its parameters. Screen flows work by subscribing callbacks
 * to singleton screen events. Purchases wrap the store call in the pending screen and finish it
 * with success or failure before the caller's callback runs.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using static Analytics;

public static class StateHelper
{
    public static void TryRunStart(this AbstractState state, RunStartParameters parameters)
    {
        IReward reward = parameters.SelectedSkin;
        // The skin is what gets checked, unless it equals the skin the plane returns for null; in
        // that case the plane's own unlock state decides.
        if (reward == parameters.SelectedSkin.Plane.GetSkin(null))
            reward = parameters.SelectedSkin.Plane;
        
        // Missing items goes to plane select state
        if (!reward.IsUnlocked())
        {
            // Clearing first means that when the queue continues, only plane select and whatever
            // QueueStateAfterPlaneSelect adds will run.
            state.GetFSM().ClearQueue();
            state.GetFSM().GotoState<PlaneSelectState, PlaneSelectState.StateData>(new PlaneSelectState.StateData(parameters.SelectedSkin.Plane, parameters.SelectedSkin), true, QueueMode.After, false, parameters.OnTransition);
            if (parameters.QueueStateAfterPlaneSelect != null)
                parameters.QueueStateAfterPlaneSelect();
            state.GetFSM().ContinueQueue();
        }
        else
        {
            // Attempt to pay with fuel
            if (Persistence.TakeFuel(parameters.FuelPrice))
                CoroutineHelper.Delay(AbstractScreen<TopBarScreen>.Instance.SubtractDuration, () => { if (parameters.GotoStateAfterSuccess != null) parameters.GotoStateAfterSuccess(); }, true, true); // Wait for fuel animation to finish
            else
            {
                // When fuel's empty, show the Out-of-fuel screen
                AbstractScreen<OutOfFuelScreen>.Instance.Show(parameters.OutOfFuelScreenCategory, Analytics.ScreenName.OUT_OF_FUEL);
                AbstractScreen<OutOfFuelScreen>.Instance.Initialize(parameters.OutOfFuelScreenCategory);
                // Buying permanent unlimited fuel from here skips the coin tween and only
                // refreshes the top bar's fuel maximum; this callback does not start the run.
                AbstractScreen<OutOfFuelScreen>.Instance.OnBuyUnlimitedFuel += () => state.BuyProduct(InAppPurchases.ProductID.unlimited_fuel_permanent, false, () => AbstractScreen<TopBarScreen>.Instance.UpdateFuelMax());
            }
        }
    }

    /// <summary>
    /// Retry of a level from its crashed or score screen. Retry goes through the fuel check; the
    /// queue delegates pick where to return after the plane select or shop detours.
    /// </summary>
    public static void TryLevelRetry(this AbstractState state, Level levelPrefab, Analytics.ScreenName shopClickOrigin)
    {
        // The fuel price and selected skin are read once, here, when the retry is requested.
        RunStartParameters startParameters = new RunStartParameters
        {
            FuelPrice = Monetization.Instance.LevelFuelCost,
            SelectedSkin = Persistence.SelectedPlaneSkin,
            OutOfFuelScreenCategory = Analytics.ScreenCategory.LEVELS,
            ShopClickOrigin = shopClickOrigin,
            ShopTransition = true,
            GotoStateAfterSuccess = delegate
            {
                // Restart analytics are sent before the gameplay state is entered for the same
                // level prefab.
                Analytics.Service.DispatchRunRestarted(Analytics.PlayMode.LEVEL, levelPrefab);
                state.GetFSM().GotoState<LevelGameplayState, LevelGameplayState.StateData>(new LevelGameplayState.StateData(levelPrefab, false), true);
            },
            QueueStateAfterPlaneSelect = delegate
            {
                // This runs inside TryRunStart right after plane select is queued and before the
                // queue continues, so it reads the skin persisted at that moment. Its result is
                // that level info follows plane select.
                state.GetFSM().GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(levelPrefab, null, null, Persistence.SelectedPlaneSkin), true, QueueMode.After);
            },
            QueueStateAfterShop = delegate
            {
                state.GetFSM().GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(levelPrefab, null, null, null), true, QueueMode.After);
            }
        };

        state.TryRunStart(startParameters);
    }

    /// <summary>
    /// The top bar's shop from a level's crashed or score screen.
    /// </summary>
    public static void GotoShopFromLevel(this AbstractState state, Level levelPrefab, ShopScreen.PageIndex pageIndex)
    {
        state.GetFSM().ClearQueue();
        // The last delegate sits in the transition-callback slot. It tears down the loaded level
        // and restores the default theme on the way into the shop.
        state.GetFSM().GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(pageIndex), true, QueueMode.After, false, delegate
        {
            Level.DestructLevel();
            Theme.SetTheme(Theme.GetDefault(), true, true);
        });
        // This is queued after the shop, so leaving the shop returns to this level's info screen
        // with no skin given.
        state.GetFSM().GotoState<LevelInfoState, LevelInfoState.StateData>(new LevelInfoState.StateData(levelPrefab, null, null, null), true, QueueMode.After);
        state.GetFSM().ContinueQueue();
    }

    public static void TrySurvivalStart(this AbstractState state, SurvivalStartParameters parameters)
    {
        // Both the checkpoint path and the fresh-start path use this closure. It resets the run,
        // refills the upgrade inventory and enters gameplay with the chosen stage and a flag
        // saying whether a checkpoint was used.
        Action<SurvivalStage, bool> startRun = (startStage, isCheckpointUsed) => 
        {
            if (parameters.IsRestart)
                Analytics.Service.DispatchRunRestarted(Analytics.PlayMode.SURVIVAL);

            // Clean inventory
            LevelRunData.Instance.ResetRun();

            // Repopulate inventory with available upgrades
            var upgrades = Upgrade.LoadAll().ToList();
            // Only upgrades whose IsActive returns true go into the fresh inventory.
            foreach (var upgrade in upgrades)
            {
                if (!upgrade.IsActive())
                    continue;
                LevelRunData.Instance.UpgradeInventory.AddUpgrade(upgrade);
            }

            state.GetFSM().GotoState<SurvivalGameplayState, SurvivalGameplayState.StateData>(new SurvivalGameplayState.StateData(startStage, false, isCheckpointUsed));
        };

        // Survival supplies its own post-payment flow, with the checkpoint prompt. It passes the
        // caller's skin, plane-select delegate, shop origin and transition callback straight
        // through.
        state.TryRunStart(new RunStartParameters{
            FuelPrice = Monetization.Instance.SurvivalFuelCost,
            OutOfFuelScreenCategory = Analytics.ScreenCategory.SURVIVAL,
            ShopTransition = true,
            GotoStateAfterSuccess = () => {
                SurvivalStage checkpointStage = Persistence.GetSurvivalCheckpoint();
                // A stored checkpoint offers a choice; without one, the run starts at
                // parameters.StartStage.
                if (checkpointStage != null)
                {
                    AbstractScreen<CheckpointStartScreen>.Instance.Show(ScreenCategory.SURVIVAL, ScreenName.CHECKPOINT_START);
                    AbstractScreen<CheckpointStartScreen>.Instance.OnAccept += () =>
                    {
                        AbstractScreen<CheckpointStartScreen>.Instance.Hide();
                        startRun(checkpointStage, true);
                    };
                    AbstractScreen<CheckpointStartScreen>.Instance.OnDecline += () =>
                    {
                        AbstractScreen<CheckpointStartScreen>.Instance.Hide();
                        // The checkpoint is cleared before the run starts, so a declined
                        // checkpoint is not offered again on the next start.
                        Persistence.SetSurvivalCheckpoint(null);
                        startRun(parameters.StartStage, false);
                    };    
                }
                else
                    startRun(parameters.StartStage, false);
            },
            QueueStateAfterShop = () => state.GetFSM().GotoState<SurvivalStartState, SurvivalStartState.StateData>(new SurvivalStartState.StateData(null), false, QueueMode.After),
            SelectedSkin = parameters.SelectedSkin,
            QueueStateAfterPlaneSelect = parameters.QueueStateAfterPlaneSelect,
            ShopClickOrigin = parameters.ShopClickOrigin,
            OnTransition = parameters.OnTransition
        });
    }

    /// <summary>
    /// The transaction is processed as an intent first. It then completes as a purchase when coins
    /// suffice; otherwise the out-of-coins screen opens. Example: 50 coins against SpentCoins of 80
    /// opens the screen, while 80 against 80 pays, because the check is strictly less-than.
    /// </summary>
    public static void PayCoins(this AbstractState state, Transaction transaction, Analytics.ScreenCategory outOfCoinsScreenCategory, string shopClickOrigin, bool shopTransition, System.Action onSuccess, System.Action onBack = null, System.Action queueStateAfterShopOrOther = null)
    {
        transaction.Process(TransactionType.INTENT);
        if (Persistence.Coins < transaction.SpentCoins)
        {
            AbstractScreen<OutOfCoinsScreen>.Instance.Show(outOfCoinsScreenCategory, Analytics.ScreenName.OUT_OF_COINS);
            // This buys the smallest coin pack. On success the coins tween and onBack runs; on
            // failure only onBack runs. In neither case is this transaction attempted again.
            AbstractScreen<OutOfCoinsScreen>.Instance.OnBuyCoins += () => 
            PendingScreen.ShowPending("purchase", () => InAppPurchases.Purchase(Monetization.Instance.SmallestShopCoinAmount.ProductID, () => PendingScreen.FinishPending(true, () => {AbstractScreen<TopBarScreen>.Instance.TweenCoins(); if (onBack != null) onBack();}), () => {PendingScreen.FinishPending(false); if (onBack != null) onBack();}));
            AbstractScreen<OutOfCoinsScreen>.Instance.OnOpenShop += () => 
            {
            
                // The caller's return state is queued first. The shop then goes in with
                // QueueMode.Before, so it runs ahead of that state once the queue continues.
                if (queueStateAfterShopOrOther != null)
                    queueStateAfterShopOrOther();

                state.GetFSM().GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(ShopScreen.PageIndex.Coins), shopTransition, QueueMode.Before);
                    state.GetFSM().ContinueQueue();
            };

			AbstractScreen<OutOfCoinsScreen>.Instance.OnViewMissions +=  () =>
			{
                if (queueStateAfterShopOrOther != null)
                    queueStateAfterShopOrOther();
				
				// Same ordering as the shop path, with the missions state placed in front.
				state.GetFSM().GotoState<MissionsState>(shopTransition, QueueMode.Before);
					state.GetFSM().ContinueQueue();
			};
            AbstractScreen<OutOfCoinsScreen>.Instance.OnBack += () => 
            {
                if (onBack != null)
                    onBack();
            };
        }
        else
        {
            transaction.Process(TransactionType.PURCHASE);
            if (onSuccess != null)
                onSuccess();
        }
    }


    public static void ShowSubscriptionInfo(this AbstractState state, Action onDone = null)
    {
        AbstractScreen<SubscriptionInfoScreen>.Instance.Show(Analytics.ScreenCategory.SHOP, ScreenName.SHOP_SUBSCRIPTION_INFO);
        // The info screen is hidden before the pending screen appears. onDone runs after purchase
        // success, after failure, or on back.
        AbstractScreen<SubscriptionInfoScreen>.Instance.OnBuy += () => 
        {
            AbstractScreen<SubscriptionInfoScreen>.Instance.Hide(false);
            // On success the shop buttons and fuel maximum are refreshed before onDone.
            PendingScreen.ShowPending("purchase", () => InAppPurchases.Purchase(InAppPurchases.ProductID.subscription_2, () => PendingScreen.FinishPending(true, () => {AbstractScreen<ShopScreen>.Instance.UpdateButtonsStatus(); AbstractScreen<TopBarScreen>.Instance.UpdateFuelMax(); if (onDone != null) onDone();}), () => {PendingScreen.FinishPending(false); if (onDone != null) onDone();}));
        };
        AbstractScreen<SubscriptionInfoScreen>.Instance.OnBack += () => {
            if (onDone != null)
                onDone();
        };
    }

    public static void BuyProduct(this AbstractState state, InAppPurchases.ProductID productId, bool tweenCoins, Action onPurchased, Action onDeclined = null)
    {
        // onPurchased is invoked without a null check, so callers must pass one; onDeclined is
        // optional. The pending screen is finished before either callback runs.
        PendingScreen.ShowPending("purchase", () => InAppPurchases.Purchase(productId, () => PendingScreen.FinishPending(true, () => {if (tweenCoins) AbstractScreen<TopBarScreen>.Instance.TweenCoins(); onPurchased();}), () => {PendingScreen.FinishPending(false); if (onDeclined != null) onDeclined();}));
    }

    public static void VisitFollowUs(this AbstractState state, Analytics.ScreenName originScreenName, Transform coinRewardLocator)
    {
        Action visitFacebook = () => 
        {
            var urlFacebook = "https://www.facebook.com/ExampleGamePage";
            // The click is logged as leaving the game before the page is opened.
            Analytics.Service.DispatchUIClickedOutOfGame(originScreenName, urlFacebook);
            Application.OpenURL(urlFacebook);
        };

        // Once the quest is completed, the page opens with no pending screen and no reward, so the
        // reward path runs only while the quest flag is unset.
        if (Persistence.IsQuestCompleted(Quest.VisitedFacebook))
        {
            visitFacebook();
            return;
        }

        PendingScreen.ShowPending("free-product", () => 
        {
            visitFacebook();

            CoroutineHelper.Delay(2f, () => PendingScreen.FinishPending(true, () => 
            {
                // The transaction spends nothing and rewards the configured coin amount. Coins
                // then tween from the locator's position, the quest is marked complete and the
                // shop buttons refresh.
                Transaction transaction = new Transaction(TransactionName.SHOP_VISIT_FACEBOOK, 0, Monetization.Instance.ShopVisitFacebookCoinReward);
                transaction.Process(TransactionType.REWARD);
                AbstractScreen<TopBarScreen>.Instance.TweenCoins(coinRewardLocator.position);
                Persistence.CompleteQuest(Quest.VisitedFacebook);
                AbstractScreen<ShopScreen>.Instance.UpdateButtonsStatus();
            }), /*force=*/ true, /*ignoreCooldown=*/ true); //when Facebook (or a web page) takes over this game shuts down and "alt tabs" so we need to artifially show pending for a time
        });
    }

    public static void DoubleCoins(Analytics.ScreenCategory screenCategory, Action onDouble, IConvertible adPlacement = null)
    {
        AbstractScreen<DoubleCoinsScreen>.Instance.Show(screenCategory, ScreenName.DOUBLE_COINS);
        AbstractScreen<DoubleCoinsScreen>.Instance.OnAd += () => PendingScreen.ShowPending("coin-double-ad", () =>
        {
            // The placement is built on the first ad press and stored in the captured variable, so
            // later presses reuse it. Example: category SURVIVAL gives the DOUBLE_COINS placement
            // followed by _SURVIVAL.
            if (adPlacement == null)
                adPlacement = AdPlacement.DOUBLE_COINS + "_" + screenCategory;
            // Only a completed ad calls onDouble. A cancelled ad finishes the pending screen with
            // its own key; any other failure uses the default one.
            Advertisement.PlayAd(AdType.Rewarded, adPlacement, () => PendingScreen.FinishPending(true, onDouble), (failReason) => {if (failReason == Advertisement.FailReason.Cancelled) PendingScreen.FinishPending(false, null, "coin-double-ad-cancelled"); else PendingScreen.FinishPending(false);});
        });
        // Buying the double_coins product also calls onDouble, after the pending screen finishes
        // successfully.
        AbstractScreen<DoubleCoinsScreen>.Instance.OnBuy += () => PendingScreen.ShowPending("purchase", () => InAppPurchases.Purchase(InAppPurchases.ProductID.double_coins, () => PendingScreen.FinishPending(true, onDouble), () => PendingScreen.FinishPending(false)));
    }

    public static void ConnectToFacebook(Action onDone)
    {
        // Both a failed sign-in and a failed cloud sync use this. It logs the failure, switches
        // back to GSAuthenticationService, then closes the pending screen and calls onDone.
        Action onFail = () =>
        {
            Analytics.Service.DispatchConnectCloudFacebook(false);
            DisconnectFromFacebook(() => PendingScreen.FinishPending(false, () => onDone()));
        };

        PendingScreen.ShowPending("settings-login-facebook", () => Authentication.ConnectToService(new FacebookAuthenticationService(), () =>
        {
            // Signing in alone does not count as connected; the cloud save must also synchronise
            // before success is logged.
            CloudSave.Synchronise(
                (isSucces) =>
                {
                    if (isSucces)
                    {
                        Analytics.Service.DispatchConnectCloudFacebook(true);

                        PendingScreen.FinishPending(true, () =>
                        {
                            // After a successful sync, the reward cache, coin display and local
                            // notifications are refreshed before onDone.
                            Reward.ForceUpdateRewardStatusCache();
                            AbstractScreen<TopBarScreen>.Instance.TweenCoins();
                            LocalNotificationManager.Reschedule();
                            onDone();
                        });
                    }
                    else
                    {
                        onFail();
                    }
                }); 
        }, onFail));
    }

    public static void DisconnectFromFacebook(Action onDone)
    {
        // onDone runs whether the switch to GSAuthenticationService succeeds or fails.
        Authentication.ConnectToService(new GSAuthenticationService(), () => onDone(), () => onDone());
    }
}

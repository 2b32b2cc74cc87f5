/*
 * Runs the shop as a machine state. On activation it opens the shop screen on the page named in
 * its data, wires every purchase and reward button to a handler and marks the OpenShop quest
 * complete; deactivation hides the screen and removes the same handlers. Purchases go through
 * StateHelper.BuyProduct with a callback that refreshes the screen, free coins and refuel go
 * through a rewarded ad behind a pending screen, and Back resumes the machine's queue when one
 * exists.
 */
using UnityEngine;

public class ShopState : AbstractStateWithData<ShopState.StateData>
{
	private const string PENDING_PURCHASE_KEY = "purchase";

	public class StateData : AbstractStateData
	{
		public readonly ShopScreen.PageIndex PageIndex;

		public StateData(ShopScreen.PageIndex pageIndex)
		{
			PageIndex = pageIndex;
		}
	}

	protected override void OnActivate()
	{
		AbstractScreen<BackScreen>.Instance.AddListener(OnScreenBack);

        ShopScreen shopScreen = AbstractScreen<ShopScreen>.Instance;
        shopScreen.SetStartPage(stateData.PageIndex);
        shopScreen.Show();
        // Each += here is undone by a matching -= in OnDeactivate, so reactivating the shop does
        // not attach handlers twice.
        shopScreen.OnBuyStarterPack += OnScreenBuyStarterPack;
		shopScreen.OnBuyDoubleCoins += OnScreenBuyDoubleCoins;
		shopScreen.OnBuyUnlimitedFuel += OnScreenBuyUnlimitedFuel;
		shopScreen.OnBuyFirstReviveFree += OnScreenBuyFirstReviveFree;
		shopScreen.OnBuyCoins += OnScreenBuyCoins;
		shopScreen.OnSubscribe += OnScreenSubscribe;
		shopScreen.OnFreeCoins += OnScreenFreeCoins;
		shopScreen.OnFreeRefuel += OnScreenFreeRefuel;
		shopScreen.OnVisitFacebook += OnScreenVisitFacebook;

		// Runs on every activation, not just the first.
		Persistence.CompleteQuest(Quest.OpenShop);
	}

	protected override void OnDeactivate()
	{
		AbstractScreen<BackScreen>.Instance.RemoveListener(OnScreenBack);

        ShopScreen shopScreen = AbstractScreen<ShopScreen>.Instance;
        shopScreen.Hide();
        shopScreen.OnBuyStarterPack -= OnScreenBuyStarterPack;
		shopScreen.OnBuyDoubleCoins -= OnScreenBuyDoubleCoins;
		shopScreen.OnBuyUnlimitedFuel -= OnScreenBuyUnlimitedFuel;
		shopScreen.OnBuyFirstReviveFree -= OnScreenBuyFirstReviveFree;
		shopScreen.OnBuyCoins -= OnScreenBuyCoins;
		shopScreen.OnSubscribe -= OnScreenSubscribe;
		shopScreen.OnFreeCoins -= OnScreenFreeCoins;
		shopScreen.OnFreeRefuel -= OnScreenFreeRefuel;
		shopScreen.OnVisitFacebook -= OnScreenVisitFacebook;
    }

	protected override void OnActiveUpdate() { }

	private void OnScreenBuyStarterPack()
	{
		StateHelper.BuyProduct(this, InAppPurchases.ProductID.starter_pack, true, () =>
		{
			AbstractScreen<ShopScreen>.Instance.UpdateButtonsStatus();

			// The queue is reset to exactly RewardState then MenuState; ContinueQueue enters
			// RewardState now and leaves MenuState for the next ContinueQueue.
			fsm.ClearQueue();

			fsm.GotoState<RewardState>(showTransition: false, queueMode: QueueMode.After);
			fsm.GotoState<MenuState>(showTransition: false, queueMode: QueueMode.After);

			fsm.ContinueQueue();
        });
	}

	private void OnScreenBuyDoubleCoins()
	{
		StateHelper.BuyProduct(this, InAppPurchases.ProductID.double_coins, false, () =>
		{
			AbstractScreen<ShopScreen>.Instance.UpdateButtonsStatus();
        });
	}

	private void OnScreenBuyUnlimitedFuel()
	{
		StateHelper.BuyProduct(this, InAppPurchases.ProductID.unlimited_fuel_permanent, false, () =>
		{
			AbstractScreen<ShopScreen>.Instance.UpdateButtonsStatus();
			AbstractScreen<TopBarScreen>.Instance.UpdateFuelMax();
        });
	}

	private void OnScreenBuyFirstReviveFree()
	{
		StateHelper.BuyProduct(this, InAppPurchases.ProductID.first_revive_free, false, () =>
		{
			AbstractScreen<ShopScreen>.Instance.UpdateButtonsStatus();
        });
	}

	private void OnScreenBuyCoins(Monetization.ShopCoinAmount coinAmount, Transform coinRewardLocator)
	{
		StateHelper.BuyProduct(this, coinAmount.ProductID, false, () =>
		{
			AbstractScreen<TopBarScreen>.Instance.TweenCoins(coinRewardLocator.position);
        });
	}

	private void OnScreenFreeCoins(Transform coinRewardLocator)
	{
		PendingScreen.ShowPending("free-product", () =>
		{
			Advertisement.PlayAd(AdType.Rewarded, AdPlacement.SHOP_FREE_COINS, () =>
			{
				PendingScreen.FinishPending(true, () =>
				{
					// The zero sits where the revive purchase passes its coin price, so the reward
					// amount is granted without charging.
					var transaction = new Transaction(TransactionName.SHOP_ADWATCH_COINS, 0, Monetization.Instance.ShopAdwatchCoinReward);
					transaction.Process(TransactionType.REWARD);

					AbstractScreen<TopBarScreen>.Instance.TweenCoins(coinRewardLocator.position);
				});
			}, (Advertisement.FailReason failReason) =>
			{
				// Any ad failure closes the pending screen as unsuccessful and grants nothing.
				PendingScreen.FinishPending(false);
			});
		});
	}

	private void OnScreenFreeRefuel()
	{
		PendingScreen.ShowPending("free-product", () =>
		{
			Advertisement.PlayAd(AdType.Rewarded, AdPlacement.SHOP_FREE_REFUEL, () =>
			{
				PendingScreen.FinishPending(true, () =>
				{
					// Fuel is filled only after the pending screen reports success.
					Persistence.FillFuel();
				});
			}, (Advertisement.FailReason failReason) =>
			{
				PendingScreen.FinishPending(false);
			});
		});
	}

	private void OnScreenVisitFacebook(Transform coinRewardLocator)
	{
		StateHelper.VisitFollowUs(this, Analytics.ScreenName.OVERVIEW, coinRewardLocator);
	}

	private void OnScreenBack()
	{
		// A caller that queued a return, such as SurvivalStartState's top-bar shop button, gets it
		// here; otherwise Back goes to the menu.
		if (fsm.HasQueue)
		{
			fsm.ContinueQueue();
		}
		else
		{
			fsm.GotoState<MenuState>(showTransition: false);
        }
	}

	private void OnScreenSubscribe()
	{
		StateHelper.ShowSubscriptionInfo(this, null);
	}
}

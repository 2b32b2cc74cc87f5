/*
 * Lets the player browse planes and skins on a preview, buy them with coins or through a
 * starter-pack offer, and commit a choice to Persistence. OnActivate tears down any level, resets
 * the theme, shows the screen and top bar, and subscribes handlers that OnDeactivate removes
 * again. The lastSelectedPlane and lastSelectedSkin fields keep the browsing position across
 * activations of the same instance. Because of this, a trip to the shop or a purchase reopens on
 * the same plane. Leaving goes through ContinueQueue when the fsm has a queue, and to MenuState
 * otherwise.
 */
using System;
using static Analytics;

public class PlaneSelectState : AbstractStateWithData<PlaneSelectState.StateData>
{
	public class StateData : AbstractStateData
	{
		public Plane TargetPlane;
		public PlaneSkin TargetSkin;

		public StateData(Plane targetPlane, PlaneSkin targetSkin)
		{
			TargetPlane = targetPlane;
			TargetSkin = targetSkin;
		}
	}

	/// <summary>
	/// Reset on each activation and set only when the player confirms a plane and skin.
	/// </summary>
	public bool WasPlaneSelected { get; private set; }

	/// <summary>
	/// Browsing position; unlike Persistence.SelectedPlane, it changes on every swipe or skin click
	/// without being saved.
	/// </summary>
	Plane lastSelectedPlane;
	PlaneSkin lastSelectedSkin;

	protected override void OnActivate()
	{
		WasPlaneSelected = false;

		AbstractLevel.DestructLevel();

		Theme.SetTheme(Theme.GetDefault());
		AbstractScreen<PlaneSelectScreen>.Instance.Show(ScreenCategory.PLANES, Analytics.ScreenName.OVERVIEW);
		AbstractScreen<PlaneSelectScreen>.Instance.OnPlaneTargeted += OnScreenPlaneTargeted;
		AbstractScreen<PlaneSelectScreen>.Instance.OnSkinClicked += OnScreenPlaneSkinClicked;
		AbstractScreen<PlaneSelectScreen>.Instance.OnPlaneSkinSelected += OnScreenPlaneSkinSelected;
		AbstractScreen<PlaneSelectScreen>.Instance.OnBuyClicked += OnScreenBuyClicked;
		AbstractScreen<PlaneSelectScreen>.Instance.OnInfoClicked += OnScreenInfoClicked;
		AbstractScreen<BackScreen>.Instance.AddListener(OnScreenBack);

		AbstractScreen<TopBarScreen>.Instance.Show();
		AbstractScreen<TopBarScreen>.Instance.AddShopListener(OnTopBarShop);

		// An explicit target wins; otherwise the plane from the previous activation is reused. The
		// persisted selection is loaded only when both fields are still null. TargetSkin may be
		// null here even when TargetPlane is set.
		if (stateData.TargetPlane != null)
		{
			lastSelectedPlane = stateData.TargetPlane;
			lastSelectedSkin = stateData.TargetSkin;
		}

		if (lastSelectedPlane != null)
		{
			AbstractScreen<PlaneSelectScreen>.Instance.GotoPlane(lastSelectedPlane, lastSelectedSkin);
			SingletonMonoBehaviour<PlaneSelectPreview>.Instance.Show(lastSelectedPlane);
			SingletonMonoBehaviour<PlaneSelectPreview>.Instance.SetSkin(lastSelectedSkin);
		}
		else
		{
			lastSelectedPlane = Persistence.SelectedPlane;
			lastSelectedSkin = Persistence.SelectedPlaneSkin;
			AbstractScreen<PlaneSelectScreen>.Instance.GotoPlane(lastSelectedPlane, lastSelectedSkin);
			SingletonMonoBehaviour<PlaneSelectPreview>.Instance.Show(lastSelectedPlane);
			SingletonMonoBehaviour<PlaneSelectPreview>.Instance.SetSkin(lastSelectedSkin);
		}
	}

	protected override void OnDeactivate()
	{
		SingletonMonoBehaviour<PlaneSelectPreview>.Instance.Hide();
		AbstractScreen<PlaneSelectScreen>.Instance.Hide(false);
		AbstractScreen<PlaneSelectScreen>.Instance.OnPlaneTargeted -= OnScreenPlaneTargeted;
		AbstractScreen<PlaneSelectScreen>.Instance.OnSkinClicked -= OnScreenPlaneSkinClicked;
		AbstractScreen<PlaneSelectScreen>.Instance.OnPlaneSkinSelected -= OnScreenPlaneSkinSelected;
		AbstractScreen<PlaneSelectScreen>.Instance.OnBuyClicked -= OnScreenBuyClicked;
		AbstractScreen<PlaneSelectScreen>.Instance.OnInfoClicked -= OnScreenInfoClicked;
		AbstractScreen<BackScreen>.Instance.RemoveListener(OnScreenBack);
		AbstractScreen<TopBarScreen>.Instance.RemoveShopListener(OnTopBarShop);
	}

	protected override void OnActiveUpdate()
	{
	}

	private void OnScreenPlaneTargeted(Plane plane)
	{
		// Swiping to a plane resets both the preview and the remembered skin to that plane's
		// default skin.
		PlaneSkin skin = plane.GetSkin(null); //just the default

		SingletonMonoBehaviour<PlaneSelectPreview>.Instance.Show(plane);
		SingletonMonoBehaviour<PlaneSelectPreview>.Instance.SetSkin(skin);

		lastSelectedPlane = plane;
		lastSelectedSkin = skin;
	}

	private void OnScreenPlaneSkinClicked(PlaneSkin skin)
	{
		SingletonMonoBehaviour<PlaneSelectPreview>.Instance.SetSkin(skin);
		lastSelectedSkin = skin;
	}

	private void OnScreenPlaneSkinSelected(Plane selectedPlane, PlaneSkin selectedSkin)
	{
		// The switch-plane quest completes only when the plane changes; picking another skin of
		// the same plane does not count.
		if (Persistence.SelectedPlane != selectedPlane)
		{
			Persistence.CompleteQuest(Quest.SwitchPlane);
		}

		Persistence.SelectedPlane = selectedPlane;
		Persistence.SelectedPlaneSkin = selectedSkin;

		WasPlaneSelected = true;

		if(fsm.HasQueue)
		{
			fsm.ContinueQueue();
		}
		else
		{
			fsm.GotoState<MenuState>(false, QueueMode.None);
		}
	}

	private void OnScreenBuyClicked(Plane plane, PlaneSkin skin)
	{
		// A locked plane is bought itself, otherwise the given skin is bought. For example, a
		// locked plane charges plane.RewardRequirement.Amount and grants one PLANE item, while an
		// unlocked plane charges the skin's amount and grants one SKIN item.
		bool isPlanePurchase = !RewardHelper.IsUnlocked(plane);

		TransactionName transType = isPlanePurchase ? TransactionName.BUY_PLANE : TransactionName.BUY_SKIN;
		int costs = isPlanePurchase ? plane.RewardRequirement.Amount : skin.RewardRequirement.Amount;

		Transaction trans = new Transaction(transType, costs);

		if (isPlanePurchase)
		{
			trans.AddReceivedItem(ItemType.PLANE, plane.Title.Keyword, 1);
		}
		else
		{
			trans.AddReceivedItem(ItemType.SKIN, skin.Title.Keyword, 1);
		}

		// The analytics label uses the plane keyword for skin purchases too. The success callback
		// records the purchase, marks it visited and selects the bought plane and skin.
		StateHelper.PayCoins(this, trans, Analytics.ScreenCategory.PLANES, "PLANE_" + plane.Title.Keyword, false, () =>
		{
			IReward reward = isPlanePurchase ? (IReward)plane : skin;

			Persistence.BuyReward(reward);
			Persistence.ResetPlaneOfferShown();

			Reward.UpdateRewardAchievements();

			reward.RewardStatus.IsVisited = true;
			RewardScreen.ShowRewardsIfNeeded();

			Persistence.SelectedPlane = plane;
			Persistence.SelectedPlaneSkin = skin;
		}, null, () =>
		{
			// The last callback re-enters this state with empty data, which falls back to
			// lastSelectedPlane and lastSelectedSkin.
			fsm.GotoState<PlaneSelectState, PlaneSelectState.StateData>(new PlaneSelectState.StateData(null, null));
		});
	}

	private void OnScreenInfoClicked(Plane plane, PlaneSkin skin)
	{
		System.Action onCompleted = () =>
		{
			// Closing the offer without the starter pack bought changes nothing; only a completed
			// BuyStarterPack quest selects the plane and refreshes the widgets.
			if (!Persistence.IsQuestCompleted(Quest.BuyStarterPack))
			{
				return;
			}

			Reward.UpdateRewardAchievements();

			plane.RewardStatus.IsVisited = true;
			RewardScreen.ShowRewardsIfNeeded();

			Persistence.SelectedPlane = plane;
			Persistence.SelectedPlaneSkin = skin;
			Persistence.ResetPlaneOfferShown();

			AbstractScreen<PlaneSelectScreen>.Instance.UpdateWidgetsAfterPlaneBought();
		};

		ShopOfferScreen.ShowOffer(InAppPurchases.ProductID.starter_pack, onCompleted);
	}

	private void OnScreenBack()
	{
		if(fsm.HasQueue)
		{
			fsm.ContinueQueue();
		} 
		else
		{
			fsm.GotoState<MenuState>(false, QueueMode.None);
		}
	}

	private void OnTopBarShop(ShopScreen.PageIndex pageIndex)
	{
		// This state is queued with the current selection ahead of the shop, so leaving the shop
		// returns to the same plane and skin.
		fsm.GotoState<PlaneSelectState, PlaneSelectState.StateData>(new PlaneSelectState.StateData(lastSelectedPlane, lastSelectedSkin), false, QueueMode.Before);
		fsm.GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(pageIndex), false, QueueMode.Before);
		fsm.ContinueQueue();
	}
}

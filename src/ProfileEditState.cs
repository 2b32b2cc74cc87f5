/*
 * Runs the profile editing mode. The profile screen is shown at once in edit state, and a picker
 * for avatars or titles follows after a short delay. Choosing an entry writes its key to
 * LocalProfileData, refreshes the widgets and sends an analytics event. Entries can be bought with
 * coins or opened through a subscription offer, and season avatars show an explanation instead.
 * The activationId counter ties the delayed picker setup to the activation that started it, and
 * both back paths only advance the fsm queue.
 */
using static Analytics;
using UnityEngine;

public class ProfileEditState : AbstractStateWithData<ProfileEditState.StateData>
{
	public class StateData : AbstractStateData
	{
		/// <summary>
		/// Selects which picker tab opens first: avatars when true, titles when false.
		/// </summary>
		public bool OpenAvatars { get; private set; }

		public StateData(bool openAvatars)
		{
			OpenAvatars = openAvatars;
		}
	}

	/// <summary>
	/// Raised on every activation and deactivation. For example, activation stores 1 and
	/// deactivation raises the counter to 2, so a pending callback still holding 1 knows it is
	/// stale.
	/// </summary>
	private int activationId;

	protected override void OnActivate()
	{
		int activation = ++activationId;

		AbstractScreen<BackScreen>.Instance.AddListener(OnScreenBack);

		AbstractScreen<ProfileScreen>.Instance.Show();
		AbstractScreen<ProfileScreen>.Instance.SetState(ProfileScreen.State.Edit);

		AbstractScreen<ProfileScreen>.Instance.OnAvatarEdit += OnScreenAvatarEdit;
		AbstractScreen<ProfileScreen>.Instance.OnUsernameEdit += OnScreenUsernameEdit;
		AbstractScreen<ProfileScreen>.Instance.OnTitleEdit += OnScreenTitleEdit;

		// The picker and its handlers appear 0.15 s after the profile screen; a back press within
		// that window deactivates first, and the picker is then not shown.
		CoroutineHelper.Delay(0.15f, () => 
		{
			if (activation != activationId)
			{
				return;
			}

			AbstractScreen<ProfileEditScreen>.Instance.Show();

			if (stateData.OpenAvatars)
			{
				AbstractScreen<ProfileEditScreen>.Instance.ShowAvatars();
				AbstractScreen<ProfileScreen>.Instance.ProfileWidget.SetEditMode(ProfileWidget.EditMode.Avatar);
			}
			else 
			{
				AbstractScreen<ProfileEditScreen>.Instance.ShowTitles();
				AbstractScreen<ProfileScreen>.Instance.ProfileWidget.SetEditMode(ProfileWidget.EditMode.Title);
			}

			AbstractScreen<ProfileEditScreen>.Instance.OnAvatarSelect += OnAvatarSelected;
			AbstractScreen<ProfileEditScreen>.Instance.OnTitleSelect += OnTitleSelected;
			AbstractScreen<ProfileEditScreen>.Instance.OnSeasonAvatarClick += OnSeasonAvatarClicked;
			AbstractScreen<ProfileEditScreen>.Instance.OnBuy += OnCustomizationBuy;
			AbstractScreen<ProfileEditScreen>.Instance.OnSubscribe += OnCustomizationSubscribe;
			AbstractScreen<ProfileEditScreen>.Instance.OnBack += OnProfileEditBack;
		}, true, true);
	}

	protected override void OnDeactivate()
	{
		// Invalidates any picker setup still waiting in the delay started by OnActivate.
		activationId++;

		// These removals also run when the delayed setup was cancelled; removing a delegate that
		// was never added leaves a C# event unchanged.
		AbstractScreen<ProfileEditScreen>.Instance.Hide(false);
		AbstractScreen<ProfileEditScreen>.Instance.OnAvatarSelect -= OnAvatarSelected;
		AbstractScreen<ProfileEditScreen>.Instance.OnTitleSelect -= OnTitleSelected;
		AbstractScreen<ProfileEditScreen>.Instance.OnSeasonAvatarClick -= OnSeasonAvatarClicked;
		AbstractScreen<ProfileEditScreen>.Instance.OnBuy -= OnCustomizationBuy;
		AbstractScreen<ProfileEditScreen>.Instance.OnSubscribe -= OnCustomizationSubscribe;
		AbstractScreen<ProfileEditScreen>.Instance.OnBack -= OnProfileEditBack;

		AbstractScreen<ProfileScreen>.Instance.Hide(false);
		AbstractScreen<ProfileScreen>.Instance.OnAvatarEdit -= OnScreenAvatarEdit;
		AbstractScreen<ProfileScreen>.Instance.OnUsernameEdit -= OnScreenUsernameEdit;
		AbstractScreen<ProfileScreen>.Instance.OnTitleEdit -= OnScreenTitleEdit;

		// The profile screen's switch back to its default state is deferred by one frame rather
		// than made alongside Hide.
		CoroutineHelper.DelayFrame(() => 
		{
			AbstractScreen<ProfileScreen>.Instance.SetState(ProfileScreen.State.Default);
		});

		AbstractScreen<BackScreen>.Instance.RemoveListener(OnScreenBack);
	}

	protected override void OnActiveUpdate()
	{
	}

	private void OnScreenAvatarEdit()
	{
		AbstractScreen<ProfileScreen>.Instance.ProfileWidget.SetEditMode(ProfileWidget.EditMode.Avatar);
		AbstractScreen<ProfileEditScreen>.Instance.ShowAvatars();
	}

	private void OnScreenUsernameEdit()
	{
		// The username is edited in the register screen; its callback only refreshes the profile
		// widget and does not use the new name here.
		RegisterScreen.Show(true, (string newUsername) =>
		{
			AbstractScreen<ProfileScreen>.Instance.ProfileWidget.UpdateWidgets();
		}, null);
	}

	private void OnScreenTitleEdit()
	{
		AbstractScreen<ProfileScreen>.Instance.ProfileWidget.SetEditMode(ProfileWidget.EditMode.Title);
		AbstractScreen<ProfileEditScreen>.Instance.ShowTitles();
	}

	private void OnAvatarSelected(ProfileAvatar avatar)
	{
		// Besides storing the key, the avatar is marked seen, and both the profile widget and the
		// picker are refreshed so their selection and lock markers agree.
		LocalProfileData.Instance.AvatarKey = avatar.Key;
		avatar.RewardStatus.IsVisited = true;

		AbstractScreen<ProfileScreen>.Instance.ProfileWidget.UpdateWidgets();
		AbstractScreen<ProfileScreen>.Instance.ProfileWidget.PunchAvatar();

		AbstractScreen<ProfileEditScreen>.Instance.UpdateStates();

		Service.DispatchProfileAvatarChanged();
	}

	private void OnTitleSelected(ProfileTitle title)
	{
		LocalProfileData.Instance.TitleKey = title.Key;
		title.RewardStatus.IsVisited = true;

		AbstractScreen<ProfileScreen>.Instance.ProfileWidget.UpdateWidgets();
		AbstractScreen<ProfileScreen>.Instance.ProfileWidget.PunchTitle();

		AbstractScreen<ProfileEditScreen>.Instance.UpdateStates();

		Service.DispatchProfileTitleChanged();
	}

	private void OnCustomizationBuy(IReward rewardToBuy)
	{
		// Anything that is not a ProfileAvatar is treated as a title, for both the transaction
		// name and the item type.
		bool isAvatarPurchase = rewardToBuy is ProfileAvatar;

		TransactionName transactionName = isAvatarPurchase ? TransactionName.PROFILE_AVATAR : TransactionName.PROFILE_TITLE;
		Transaction trans = new Transaction(transactionName, rewardToBuy.RewardRequirement.Amount);

		ItemType itemType = isAvatarPurchase ? ItemType.PROFILE_AVATAR : ItemType.PROFILE_TITLE;
		trans.AddReceivedItem(itemType, rewardToBuy.RewardTitle.Keyword, 1);

		// Analytics receives the transaction name as its label. On success the reward becomes
		// owned, achievements and reward popups are checked, and both screens redraw.
		StateHelper.PayCoins(this, trans, Analytics.ScreenCategory.PROFILE, transactionName.ToString(), false, () =>
		{
			Persistence.BuyReward(rewardToBuy);

			Reward.UpdateRewardAchievements();
			RewardScreen.ShowRewardsIfNeeded();

			AbstractScreen<ProfileScreen>.Instance.ProfileWidget.UpdateWidgets();
			AbstractScreen<ProfileEditScreen>.Instance.UpdateStates();
		}, null, () =>
		{
			// The final callback queues this state ahead of the rest with OpenAvatars true,
			// whichever kind was bought.
			fsm.GotoState<ProfileEditState, ProfileEditState.StateData>(new ProfileEditState.StateData(true), false, QueueMode.Before);
		});
	}

	private void OnCustomizationSubscribe()
	{
		System.Action onCompleted = () =>
		{
			// Runs after the subscription offer closes and refreshes achievements, reward popups
			// and both screens.
			Reward.UpdateRewardAchievements();

			RewardScreen.ShowRewardsIfNeeded();

			AbstractScreen<ProfileScreen>.Instance.ProfileWidget.UpdateWidgets();
			AbstractScreen<ProfileEditScreen>.Instance.UpdateStates();
		};

		ShopOfferScreen.ShowOffer(InAppPurchases.ProductID.subscription_2, onCompleted);
	}

	private void OnScreenBack()
	{
		fsm.ContinueQueue();
	}

	private void OnProfileEditBack()
	{
		fsm.ContinueQueue();
	}

	private void OnSeasonAvatarClicked(ProfileAvatar avatar)
	{
		Analytics.ScreenName screenName;
		string title;
		string info;

		// If the league was already reached this season, the reward is pending, not locked.
		if (avatar.RewardRequirement.IsTargetLeagueAchieved(Competitive.GetHighestLeagueThisSeason()))
		{
			screenName = Analytics.ScreenName.SEASON_REWARD_PENDING;
			title = Localization.GetTranslation("profile-edit-competitive-season-reward-pending-title");
			info = Localization.GetTranslation("profile-edit-competitive-season-reward-pending-info");
		}
		else
		{
			screenName = Analytics.ScreenName.SEASON_REWARD_LOCKED;
			title = Localization.GetTranslation("profile-edit-competitive-season-reward-locked-title");
			// The locked text names the league the avatar requires.
			info = Localization.GetTranslation("profile-edit-competitive-season-reward-locked-info", "league", avatar.RewardRequirement.League.Title.Translation);
		}

		AlertScreen.Show(Analytics.ScreenCategory.PROFILE, 
            screenName, 
            title,
			info,
            "avatar",
            overrideSprite: avatar.Thumbnail);
    }
}

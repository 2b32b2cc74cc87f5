/*
 * Runs the main menu. Activation starts the music, starts missions if needed, shows the menu,
 * logo, top bar and profile screens and subscribes to their events; deactivation hides the menu,
 * profile and logo and removes those handlers. The shop, settings, missions and profile editing
 * are reached by clearing the fsm queue and queuing the sub-state followed by MenuState, so
 * leaving them returns to the menu. Competitive mode is entered through a chain: authenticate if
 * needed, then make sure the server date is set, then require a display name before going to
 * CompetitiveStartState.
 */
using UnityEngine;


public class MenuState : AbstractState
{
    [SerializeField]
    private SurvivalStage introductionStartStage;
    /// <summary>
    /// Its requirement progress and hint fill the alert shown when competitive mode is locked.
    /// </summary>
    [SerializeField]
    private Reward competitiveReward;

    protected override void OnActivate()
    {
        Audio.PlayMusic("menu_music");

        MissionSlot.StartAnyIfNeeded();

        AbstractScreen<MenuScreen>.Instance.Show(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.MENU);
        AbstractScreen<MenuScreen>.Instance.OnPlaneSelect += OnScreenPlaneSelect;
        AbstractScreen<MenuScreen>.Instance.OnShop += OnScreenShop;
        AbstractScreen<MenuScreen>.Instance.OnSurvival += OnScreenSurvival;
        AbstractScreen<MenuScreen>.Instance.OnLevels += OnScreenLevels;
        AbstractScreen<MenuScreen>.Instance.OnLockedSurvival += OnScreenLockedSurvival;
        AbstractScreen<MenuScreen>.Instance.OnSettings += OnScreenSettings;
        AbstractScreen<MenuScreen>.Instance.OnMissions += OnScreenMissions;
        AbstractScreen<MenuScreen>.Instance.OnCompetitive += OnScreenCompetitive;
        AbstractScreen<MenuScreen>.Instance.OnLockedCompetitive += OnScreenLockedCompetitive;
        AbstractScreen<MenuScreen>.Instance.OnFollowUs += OnScreenFollowUs;

        Logo.Instance.Show();
        Logo.Instance.Move(Logo.Location.High);
        Logo.Instance.PlanAnimationVariation("Big", Random.Range(1f, 1.5f));

        AbstractScreen<TopBarScreen>.Instance.Show();
        AbstractScreen<TopBarScreen>.Instance.AddShopListener(OnTopBarShop);

        AbstractScreen<ProfileScreen>.Instance.Show();
        AbstractScreen<ProfileScreen>.Instance.OnClick += OnProfileClicked;

        RewardScreen.ShowRewardsIfNeeded();
    }

    protected override void OnDeactivate()
    {
        AbstractScreen<MenuScreen>.Instance.Hide(false);
        AbstractScreen<MenuScreen>.Instance.OnPlaneSelect -= OnScreenPlaneSelect;
        AbstractScreen<MenuScreen>.Instance.OnShop -= OnScreenShop;
        AbstractScreen<MenuScreen>.Instance.OnSurvival -= OnScreenSurvival;
        AbstractScreen<MenuScreen>.Instance.OnLevels -= OnScreenLevels;
        AbstractScreen<MenuScreen>.Instance.OnLockedSurvival -= OnScreenLockedSurvival;
        AbstractScreen<MenuScreen>.Instance.OnSettings -= OnScreenSettings;
        AbstractScreen<MenuScreen>.Instance.OnMissions -= OnScreenMissions;
        AbstractScreen<MenuScreen>.Instance.OnCompetitive -= OnScreenCompetitive;
        AbstractScreen<MenuScreen>.Instance.OnLockedCompetitive -= OnScreenLockedCompetitive;
        AbstractScreen<MenuScreen>.Instance.OnFollowUs -= OnScreenFollowUs;

        AbstractScreen<TopBarScreen>.Instance.RemoveShopListener(OnTopBarShop);

        AbstractScreen<ProfileScreen>.Instance.Hide(false);
        AbstractScreen<ProfileScreen>.Instance.OnClick -= OnProfileClicked;

        Logo.Instance.Hide();
    }

    protected override void OnActiveUpdate()
    {
    }

    private void OnScreenPlaneSelect()
    {
        fsm.GotoState<PlaneSelectState, PlaneSelectState.StateData>(new PlaneSelectState.StateData(null, null));
    }

    /// <summary>
    /// The page picked in the top bar is passed to ShopState; OnScreenShop does the same with a
    /// fixed Perks page.
    /// </summary>
    private void OnTopBarShop(ShopScreen.PageIndex pageIndex)
    {
        fsm.ClearQueue();
        fsm.GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(pageIndex), false, QueueMode.After);
        fsm.GotoState<MenuState>(false, QueueMode.After);
        fsm.ContinueQueue();
    }

    private void OnScreenShop()
    {
        fsm.ClearQueue();
        fsm.GotoState<ShopState, ShopState.StateData>(new ShopState.StateData(ShopScreen.PageIndex.Perks), false, QueueMode.After);
        fsm.GotoState<MenuState>(false, QueueMode.After);
        fsm.ContinueQueue();
    }

    private void OnScreenSurvival()
    {
        fsm.GotoState<SurvivalStartState, SurvivalStartState.StateData>(new SurvivalStartState.StateData());
    }

    private void OnScreenLevels()
    {
        fsm.GotoState<LevelPackSelectState, LevelPackSelectState.StateData>(new LevelPackSelectState.StateData());
    }

    private void OnScreenLockedSurvival()
    {
        AlertScreen.Show(Analytics.ScreenCategory.SURVIVAL, Analytics.ScreenName.LOCKED, Localization.GetTranslation("alert-locked-survival-title"),
            Localization.GetTranslation("alert-locked-survival-info"), "lock", null, null);
    }

    private void OnScreenSettings()
    {
        fsm.ClearQueue();
        fsm.GotoState<SettingsState>(false, QueueMode.After);
        fsm.GotoState<MenuState>(false, QueueMode.After);
        fsm.ContinueQueue();
    }

    private void OnScreenMissions()
    {
        fsm.ClearQueue();
        fsm.GotoState<MissionsState>(false, QueueMode.After);
        fsm.GotoState<MenuState>(false, QueueMode.After);
        fsm.ContinueQueue();
    }

    /// <summary>
    /// Already authenticated players go straight to the server date check; otherwise
    /// TryAuthentication connects first and continues the same chain only on success.
    /// </summary>
    private void OnScreenCompetitive()
    {
        if (Authentication.Service.IsAuthenticated())
            CheckIfServerDateSet();
        else
            TryAuthentication();
    }

    private void OnScreenLockedCompetitive()
    {
        // The requirement's progress fills the alert's counter, and a period is appended to the
        // hint text.
        int current, total;
        competitiveReward.RewardRequirement.GetProgress(out current, out total);

        AlertScreen.Show(Analytics.ScreenCategory.COMPETITIVE, Analytics.ScreenName.LOCKED, Localization.GetTranslation("alert-locked-competitive-title"),
            RewardHelper.GetHint(competitiveReward) + '.', "lock", null, null, null, null, null, null, null, current, total);
    }

    private void OnScreenFollowUs()
    {
        StateHelper.VisitFollowUs(this, Analytics.ScreenName.MENU, AbstractScreen<MenuScreen>.Instance.FollowUsCoinRewardLocator);
    }

    private void OnProfileClicked(ProfileScreen.Element element)
    {
        fsm.ClearQueue();
        // ProfileEditState receives true only when the avatar element was clicked.
        fsm.GotoState<ProfileEditState, ProfileEditState.StateData>(new ProfileEditState.StateData(element == ProfileScreen.Element.Avatar), false, QueueMode.After);
        fsm.GotoState<MenuState>(false, QueueMode.After);
        fsm.ContinueQueue();
    }

    /// <summary>
    /// If connecting fails, the player is sent to MenuState again and the pending screen is
    /// finished with false.
    /// </summary>
    private void TryAuthentication()
    {
        PendingScreen.ShowPending("competitive-not-authenticated", () =>
        {
            Authentication.ConnectIfNeeded(() =>
            {
                CheckIfServerDateSet();
                PendingScreen.FinishPending(true);
            },
            () =>
            {
                fsm.GotoState<MenuState>();
                PendingScreen.FinishPending(false);
            });
        }, true);
    }

    /// <summary>
    /// When the server date is already known, the registration check runs at once; otherwise the
    /// server time is refreshed behind a pending screen, and the check runs only if the refresh
    /// succeeds.
    /// </summary>
    private void CheckIfServerDateSet()
    {
        if (Competitive.IsServerDateSet)
        {
            CheckIfRegiseredUser();
        }
        else
        {
            PendingScreen.ShowPending("competitive-not-authenticated", () =>
            {
                Competitive.RefreshServerTime(() =>
                {
                    CheckIfRegiseredUser();
                    PendingScreen.FinishPending(true);
                },
                () =>
                {
                    PendingScreen.FinishPending(false);
                });
            }, true);
        }
    }

    /// <summary>
    /// A non-empty DisplayName counts as registered; otherwise RegisterScreen is shown, and
    /// CompetitiveStartState is entered from its callback without using the chosen name.
    /// </summary>
    private void CheckIfRegiseredUser()
    {
        if (!string.IsNullOrEmpty(Persistence.DisplayName))
        {
            fsm.GotoState<CompetitiveStartState, CompetitiveStartState.StateData>(new CompetitiveStartState.StateData(false));
        }
        else
        {
            Analytics.Service.DispatchUIScreenOpened(Analytics.ScreenCategory.COMPETITIVE, Analytics.ScreenName.NOT_REGISTERED);
            RegisterScreen.Show(false, displayName =>
            {
                fsm.GotoState<CompetitiveStartState, CompetitiveStartState.StateData>(new CompetitiveStartState.StateData(false));
            });
        }
    }
}

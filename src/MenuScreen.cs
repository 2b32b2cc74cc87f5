/*
 * Runs the main menu. It turns button clicks into its own events for other code to handle, and it
 * decides which mode buttons look locked or unlocked. Each time the menu is shown, it picks at
 * most one onboarding tooltip from the player's saved quest progress. Click handlers are added in
 * OnShow and removed in OnHide. The two must stay paired.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Purchasing;

// ReSharper disable once CheckNamespace
public class MenuScreen : AbstractScreen<MenuScreen>
{
    /// <summary>
    /// These events are raised only while the screen is shown, because the button handlers that
    /// raise them are attached in OnShow and detached in OnHide.
    /// </summary>
    public event Action OnPlaneSelect;
    public event Action OnShop;
    public event Action OnLevels;
    public event Action OnLockedSurvival;
    public event Action OnSurvival;
    public event Action OnSettings;
    public event Action OnMissions;
    public event Action OnCompetitive;
    public event Action OnLockedCompetitive;
    public event Action OnFollowUs;

    /// <summary>
    /// Gives a world position, for example as a target for a coin reward tied to the follow-us
    /// button.
    /// </summary>
    public Transform FollowUsCoinRewardLocator => followUsCoinRewardLocator;

    [Header("Resources")]
    [SerializeField] private Reward survivalReward;
    [SerializeField] private Reward competitiveReward;

    [Header("References")]
    [SerializeField] private AnimatedButton planeSelectButton;
    [SerializeField] private AnimatedButton shopButton;
    [SerializeField] private AnimatedButton survivalButton;
    [SerializeField] private AnimatedButton levelsButton;
    [SerializeField] private AnimatedButton lockedSurvivalButton;
    [SerializeField] private AnimatedButton competitiveButton;
    [SerializeField] private AnimatedButton lockedCompetitiveButton;
    [SerializeField] private AnimatedButton settingsButton;
    [SerializeField] private AnimatedButton missionsButton;
    [SerializeField] private AnimatedButton followUsButton;
    [Space]
    [SerializeField] private GameObject followUsLabelContainer;
    [SerializeField] private Transform followUsCoinRewardLocator;
    [Space]
    [SerializeField] private List<GameObject> survivalLockedVisuals;
    [SerializeField] private List<GameObject> survivalUnlockedVisuals;
    [Space]
    [SerializeField] private List<GameObject> competitiveLockedVisuals;
    [SerializeField] private List<GameObject> competitiveUnlockedVisuals;
    [Space]
    [SerializeField] private AnimatedWidget survivalTooltip;
    [SerializeField] private AnimatedWidget levelsTooltip;
    [SerializeField] private AnimatedWidget planeSelectTooltip;
    [SerializeField] private AnimatedWidget shopTooltip;
    [SerializeField] private AnimatedWidget settingsTooltip;
    [SerializeField] private AnimatedWidget missionsTooltip;
    [SerializeField] private AnimatedWidget competitiveTooltip;

    /// <summary>
    /// The label stays visible until the VisitedFacebook quest is marked completed. This method is
    /// public so callers can refresh the label after that happens, without re-showing the screen.
    /// </summary>
    public void UpdateFollowUsVisuals()
    {
        followUsLabelContainer.SetActive(!Persistence.IsQuestCompleted(Quest.VisitedFacebook));
    }

    #region AbstractScreen

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        // Visuals are refreshed before handlers are attached, so the buttons already match the
        // saved progress when they become clickable.
        UpdateLockedVisuals();
        UpdateFollowUsVisuals();
        // Each += needs a matching -= in OnHide. If the screen were shown twice without being
        // hidden, every click would raise its event twice.
        planeSelectButton.OnClick += OnPlaneSelectButtonClicked;
        shopButton.OnClick += OnShopButtonClicked;
        survivalButton.OnClick += OnSurvivalButtonClicked;
        levelsButton.OnClick += OnLevelsButtonClicked;
        lockedSurvivalButton.OnClick += OnLockedSurvivalButtonClicked;
        settingsButton.OnClick += OnSettingsButtonClicked;
        missionsButton.OnClick += OnMissionsButtonClicked;
        competitiveButton.OnClick += OnCompetitiveButtonClicked;
        lockedCompetitiveButton.OnClick += OnLockedCompetitiveButtonClicked;
        followUsButton.OnClick += OnFollowUsButtonClicked;

        ShowTooltipIfNeeded();
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);

        planeSelectButton.OnClick -= OnPlaneSelectButtonClicked;
        shopButton.OnClick -= OnShopButtonClicked;
        survivalButton.OnClick -= OnSurvivalButtonClicked;
        levelsButton.OnClick -= OnLevelsButtonClicked;
        lockedSurvivalButton.OnClick -= OnLockedSurvivalButtonClicked;
        settingsButton.OnClick -= OnSettingsButtonClicked;
        missionsButton.OnClick -= OnMissionsButtonClicked;
        competitiveButton.OnClick -= OnCompetitiveButtonClicked;
        lockedCompetitiveButton.OnClick -= OnLockedCompetitiveButtonClicked;
        followUsButton.OnClick -= OnFollowUsButtonClicked;
    }

    #endregion

    private void OnPlaneSelectButtonClicked()
    {
        OnPlaneSelect?.Invoke();
    }

    private void OnShopButtonClicked()
    {
        // The analytics call runs before OnShop is raised. It records the shop screen's name with
        // the menu as the source.
        Analytics.Service.DispatchUIClicked(
            Analytics.ScreenCategory.SHOP,
            AbstractScreen<ShopScreen>.Instance.GetScreenName(),
            Analytics.ScreenName.MENU
        );

        OnShop?.Invoke();
    }

    private void OnSurvivalButtonClicked()
    {
        OnSurvival?.Invoke();
    }

    private void OnLevelsButtonClicked()
    {
        OnLevels?.Invoke();
    }

    private void OnLockedSurvivalButtonClicked()
    {
        // Only this handler clears the tooltips before raising its event.
        HideTooltips();

        OnLockedSurvival?.Invoke();
    }

    private void OnSettingsButtonClicked()
    {
        OnSettings?.Invoke();
    }

    private void OnMissionsButtonClicked()
    {
        OnMissions?.Invoke();
    }

    private void OnCompetitiveButtonClicked()
    {
        OnCompetitive?.Invoke();
    }

    private void OnLockedCompetitiveButtonClicked()
    {
        OnLockedCompetitive?.Invoke();
    }

    private void OnFollowUsButtonClicked()
    {
        OnFollowUs?.Invoke();
    }

    /// <summary>
    /// Each mode has a locked set and an unlocked set of objects. Exactly one of the two is active,
    /// based on whether that mode's reward is unlocked.
    /// </summary>
    private void UpdateLockedVisuals()
    {
        bool isSurvivalUnlocked = RewardHelper.IsUnlocked(survivalReward);
        survivalLockedVisuals.ForEach(x => x.SetActive(!isSurvivalUnlocked));
        survivalUnlockedVisuals.ForEach(x => x.SetActive(isSurvivalUnlocked));

        bool isCompetitiveUnlocked = RewardHelper.IsUnlocked(competitiveReward);
        competitiveLockedVisuals.ForEach(x => x.SetActive(!isCompetitiveUnlocked));
        competitiveUnlockedVisuals.ForEach(x => x.SetActive(isCompetitiveUnlocked));
    }

    /// <summary>
    /// Hides every tooltip first, then shows the first one whose step is still open. The steps are
    /// checked in this order: levels, survival, plane switching, shop, settings, missions,
    /// competitive. Once every step is done, no tooltip is shown.
    /// </summary>
    private void ShowTooltipIfNeeded()
    {
        HideTooltips();

        bool isLevelsUnlocked = RewardHelper.IsUnlocked(survivalReward);
        bool playedSurvival = Persistence.IsQuestCompleted(Quest.PlaySurvival);
        bool unlockedPlane = Persistence.IsQuestCompleted(Quest.UnlockPlane);
        bool switchedPlane = Persistence.IsQuestCompleted(Quest.SwitchPlane);
        bool openedShop = Persistence.IsQuestCompleted(Quest.OpenShop);
        bool openedSettings = Persistence.IsQuestCompleted(Quest.OpenSettings);
        bool openedMissions = Persistence.IsQuestCompleted(Quest.OpenMissions);
        bool isCompetitiveUnlocked = RewardHelper.IsUnlocked(competitiveReward);
        bool playedCompetitive = Persistence.IsQuestCompleted(Quest.PlayCompetitive);

        if (!isLevelsUnlocked)
        {
            levelsTooltip.Show(false);
            return;
        }

        if (!playedSurvival)
        {
            survivalTooltip.Show(false);
            return;
        }

        // The plane tooltip waits until a plane has been unlocked. If the player has not unlocked
        // one yet, this step is skipped and the checks move on to the shop.
        if (unlockedPlane && !switchedPlane)
        {
            planeSelectTooltip.Show(false);
            return;
        }

        if (!openedShop)
        {
            shopTooltip.Show(false);
            return;
        }

        if (!openedSettings)
        {
            settingsTooltip.Show(false);
            return;
        }

        if (!openedMissions)
        {
            missionsTooltip.Show(false);
            return;
        }

        // The competitive tooltip is the last step and appears only once that mode is unlocked.
        // Until then, a player who has finished all the earlier steps sees no tooltip.
        if (isCompetitiveUnlocked && !playedCompetitive)
        {
            competitiveTooltip.Show(false);
            return;
        }
    }

    /// <summary>
    /// Hides all seven tooltips with the same argument, so ShowTooltipIfNeeded always starts from a
    /// state with none visible.
    /// </summary>
    private void HideTooltips()
    {
        survivalTooltip.Hide(true);
        levelsTooltip.Hide(true);
        planeSelectTooltip.Hide(true);
        shopTooltip.Hide(true);
        settingsTooltip.Hide(true);
        missionsTooltip.Hide(true);
        competitiveTooltip.Hide(true);
    }
}

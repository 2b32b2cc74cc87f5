/*
 * Shows one level pack's levels, reward and unlock or construct controls, and forwards clicks to
 * subscribers through the OnBuy, OnLevelSelect and OnRewardClick events. Initialize binds the pack
 * and its list widget, rebuilds one LevelWidget per level, and sets the unlock, construct and
 * reward visuals; OnShow and OnHide read that pack, so Initialize must run first. OnShow leaves
 * the pack content inactive, and Open activates it and shows its animated children, so Open
 * follows showing. The buyout, construct and unlock methods then animate state changes after
 * purchases or newly earned rewards, persisting the reward visits and paying coins.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

public class LevelSelectScreen : AbstractScreen<LevelSelectScreen>, IAnimatingWidget
{
    [Header("Resources")]
    [SerializeField]
    private LevelWidget levelWidgetPrefab = default;

    [SerializeField]
    private AudioSource levelSelectAudio = default;

    [SerializeField]
    private AudioSource levelPackSelectAudio = default;

    [Header("References")]
    [SerializeField]
    private LocalizedTextProUI levelPackTitleText = default;

    [SerializeField]
    private List<Transform> levelWidgetContainers = default;

    [SerializeField]
    private Transform levelPackLocator = default;

    [SerializeField]
    private Transform levelPackHiddenLocator = default;

    [SerializeField]
    private GameObject levelPackContent = default;

    [SerializeField]
    private List<Image> themeColoredImages = default;

    [Space]
    [SerializeField]
    private GameObject packUnlockRequirementContainer = default;

    [SerializeField]
    private GameObject packBuyoutContainer = default;

    [SerializeField]
    private LocalizedTextProUI packRewardUnlockText = default;

    [SerializeField]
    private TextMeshProUGUI packBuyoutPriceText = default;

    [SerializeField]
    private AnimatedButton buyoutPackButton = default;

    [SerializeField]
    private GameObject constructPackContainer = default;

    [SerializeField]
    private AnimatedButton constructPackButton = default;

    [SerializeField]
    private TextMeshProUGUI constructPriceText = default;

    [Space]
    [SerializeField]
    private AnimatedWidget rewardContainer = default;

    [SerializeField]
    private List<Image> rewardImages = default;

    [SerializeField]
    private TextMeshProUGUI rewardStarAmountText = default;

    [Space]
    [SerializeField]
    private AnimatedButton rewardButton = default;

    [SerializeField]
    private LockWidget rewardLockWidget = default;

    [SerializeField]
    private GameObject rewardStarsLock = default;

    [SerializeField]
    private GameObject rewardMedalsLock = default;

    [Space]
    [SerializeField]
    private AnimatedWidget levelLine = default;

    [SerializeField]
    private AnimatedWidget rewardLine = default;

    [Space]
    [SerializeField]
    private AnimatedWidget medalsTooltip = default;

    [Header("Animation")]
    [SerializeField]
    private float levelButtonsAnimationDelay = default;

    [SerializeField]
    private float levelButtonsAnimationInterval = default;

    [Space]
    [SerializeField]
    private float medalsInfoScreenDelay = default;

    /// <summary>
    /// One widget per level in the pack's order, so index 0 is the first level; GetLevelWidget and
    /// the buyout methods index straight into it.
    /// </summary>
    private readonly List<LevelWidget> levelWidgets = new List<LevelWidget>();

    private LevelPack levelPack;

    private LevelPackWidget levelPackWidget;

    /// <summary>
    /// Raised by the button callbacks below with a null check, so having no subscriber is allowed.
    /// </summary>
    public event Action OnBuy;

    public event Action<LevelWidget> OnLevelSelect;

    public event Action OnRewardClick;

    public Transform LevelPackLocator
    {
        get
        {
            return levelPackLocator;
        }
    }

    public Transform LevelPackHiddenLocator
    {
        get
        {
            return levelPackHiddenLocator;
        }
    }

    /// <summary>
    /// The pack and widget stored here are read by nearly every other method, including OnShow and
    /// OnHide.
    /// </summary>
    public void Initialize(LevelPack levelPack, LevelPackWidget levelPackWidget)
    {
        this.levelPack = levelPack;
        this.levelPackWidget = levelPackWidget;

        Audio.PlaySound(levelPackSelectAudio);

        levelPackTitleText.LocalizedText.Keyword = levelPack.Title.Keyword;

        themeColoredImages.ForEach(x => x.color = levelPack.Theme.UIColor);

        // The widgets must exist before the reward and line visuals are set, since later
        // animations address them by index.
        ReconstructLevelWidgets();

        UpdateUnlockAndConstructVisuals();
        UpdateReward();

        // Hiding instantly first resets the line from any previously shown pack, so it ends
        // visible only when the airstrip is constructed.
        levelLine.Hide(true);
        if (levelPack.IsAirstripConstructed())
        {
            levelLine.Show(true);
        }
    }

    public void Open(bool instant = false)
    {
        // Tooltip needs to be hidden because of canvas group animations causing errors
        medalsTooltip.Hide(true);
        // The tooltip is recomputed after the forced hide, so it is shown again only when its
        // conditions hold.
        UpdateMedalsTooltip();

        levelPackContent.SetActive(true);

        // The content is activated first, and passing true also finds inactive children, so hidden
        // widgets get shown; widgets flagged PreventAutoShow are left for other code to show.
        var animatedWidgets = levelPackContent.GetComponentsInChildren<AnimatedWidget>(true);
        foreach (AnimatedWidget animatedWidget in animatedWidgets)
        {
            if (animatedWidget.PreventAutoShow)
            {
                continue;
            }

            animatedWidget.Show(instant);
        }
    }

    public void Close(bool instant = false)
    {
        // Tooltip needs in early, because of how it's always visible by default, and then during refresh potentially hidden.
        medalsTooltip.Hide(instant);

        // Without the includeInactive argument only active children are found, so Close may touch
        // fewer widgets than Open.
        var animatedWidgets = levelPackContent.GetComponentsInChildren<AnimatedWidget>();
        foreach (AnimatedWidget animatedWidget in animatedWidgets)
        {
            if (animatedWidget.PreventAutoShow)
            {
                continue;
            }

            animatedWidget.Hide(instant);
        }
    }

    /// <summary>
    /// Starts a chained sequence: the first level pops in now, the first widget updates after 0.5
    /// s, and the rest plus the lines and reward follow after another 0.5 s. It needs at least one
    /// level widget, or index 0 throws.
    /// </summary>
    public void UpdateVisualsAfterPackBuyout()
    {
        levelPackWidget.UpdateVisuals(true);

        levelWidgets[0].PopInHolder();

        CoroutineHelper.Delay(0.5f, () =>
        {
            UpdateVisualsAfterPackConstructed();
        }, true, true);
    }

    public void UpdateVisualsAfterPackConstructed()
    {
        levelWidgets[0].UpdateVisualsAfterPackBought();

        CoroutineHelper.Delay(0.5f, () => 
        {
            // A copy is used so removing the first entry leaves levelWidgets unchanged.
            var buildings = new List<LevelWidget>(levelWidgets);
            buildings.RemoveAt(0);

            buildings.ForEach(x => x.UpdateVisualsAfterPackBought());

            levelLine.Show(false);
            rewardLine.Show(false);
            rewardContainer.Show(false);

        }, true, true);
    }

    /// <summary>
    /// Both containers are hidden first, so each call starts clean and at most one group ends up
    /// visible. Locked without a hint shows nothing; locked with a hint shows the requirement, plus
    /// the buyout price only once the PlaySurvival quest is done; unlocked but not constructed
    /// shows the construct price; unlocked and constructed shows nothing.
    /// </summary>
    public void UpdateUnlockAndConstructVisuals()
    {
        packUnlockRequirementContainer.SetActive(false);
        constructPackContainer.SetActive(false);

        if (!RewardHelper.IsUnlocked(levelPack))
        {
            if (!levelPack.RewardRequirement.HasHint())
            {
                return;
            }

            // A delegate is passed instead of a fixed string, so the hint text is produced by
            // RewardHelper.GetHint whenever the localized text asks for it.
            packRewardUnlockText.LocalizedText.SetDynamicTranslation(() =>
            {
                return RewardHelper.GetHint(levelPack);
            });

            bool mustUnlockFromAppLeavePopup = Persistence.IsQuestCompleted(Quest.PlaySurvival);

            packBuyoutContainer.SetActive(mustUnlockFromAppLeavePopup);

            if (mustUnlockFromAppLeavePopup)
            {
                int buyoutPrice = Monetization.Instance.GetLevelPackBuyoutPrice(levelPack);
                TextMeshProHelper.SetLocalizedText(packBuyoutPriceText, StringHelper.AbbreviateInt(buyoutPrice, 4));
            }

            packUnlockRequirementContainer.SetActive(true);
        }
        else
        {
            if (!levelPack.IsAirstripConstructed())
            {
                constructPackContainer.SetActive(true);

                TextMeshProHelper.SetLocalizedText(constructPriceText, StringHelper.AbbreviateInt(levelPack.Price, 4));
            }
        }
    }

    /// <summary>
    /// Each level widget first gets its own unlock animation. The reward lock opens only when a
    /// stars or medals reward is earned but not yet visited.
    /// </summary>
    public void ShowUnlockAnimationsIfNeeded()
    {
        levelWidgets.ForEach(x => x.AnimateUnlockLevelIfNeeded());

        bool starUnlockNeeded = levelPack.IsTimeTrialsUnlocked() && !Persistence.IsLevelPackStarsRewardVisited(levelPack);

        bool allMedalsUnlock = levelPack.AreAllMedalsAchieved() && !Persistence.IsLevelPackMedalsRewardVisited(levelPack);

        if (starUnlockNeeded || allMedalsUnlock)
        {
            // If both rewards are pending, the medals branch wins, so only the medals reward is
            // marked visited and paid on this pass.
            rewardLockWidget.Unlock(() =>
            {
                if (allMedalsUnlock)
                {
                    Persistence.VisitLevelPackMedalsReward(levelPack);

                    var transaction = new Transaction(TransactionName.ALL_MEDALS_PACK, 0, levelPack.GetAllMedalsCoinReward());
                    transaction.Process(TransactionType.REWARD);
                }
                else
                {
                    Persistence.VisitLevelPackStarsReward(levelPack);

                    var transaction = new Transaction(TransactionName.ALL_STARS_PACK, 0, levelPack.GetAllStarsCoinReward());
                    transaction.Process(TransactionType.REWARD);
                }
                
                AbstractScreen<TopBarScreen>.Instance.TweenCoins(rewardContainer.transform.position);

                rewardContainer.Hide(false);
                rewardLine.Hide(false);

                levelPack.TimeTrialsReward.RewardStatus.Visit();

                // Delay in order to have time for animations to complete
                float delay = Persistence.IsQuestCompleted(Quest.PlaySurvival) ? 0.5f : 1f;
                // Paired with RemoveAnimating inside the delayed callback, so the screen counts as
                // animating during the delay; keep the pair balanced when changing this flow.
                AnimatedWidget.AddAnimating(this);
                CoroutineHelper.Delay(delay, () =>
                {
                    AnimatedWidget.RemoveAnimating(this);

                    if (!Persistence.IsQuestCompleted(Quest.PlaySurvival))
                    {
                        RewardScreen.ShowRewardsIfNeeded();
                    }
                    else
                    {
                        // After the stars reward, the reward slot is relocked and switched to the
                        // medals lock, the same stage UpdateReward reaches once stars are visited.
                        if (!allMedalsUnlock)
                        {
                            levelWidgets.ForEach(x => x.AnimateUnlockMedal());
                            levelPackWidget.UpdateVisuals(true);

                            UpdateMedalsTooltip();
                            rewardLockWidget.LockInstant();
                            rewardStarsLock.SetActive(false);
                            rewardMedalsLock.SetActive(true);

                            rewardLine.Show(false);
                            rewardContainer.Show(false);
                        }
                        else
                        {
                            levelPackWidget.UpdateVisuals(true);

                            levelPackWidget.transform.DOPunchScale(Vector3.one * 0.1f, 0.1f, 5, 1f);
                        }
                    }
                }, true, false);
            });
        }
    }

    public LevelWidget GetLevelWidget(int index)
    {
        // No bounds check; an index outside 0..Count-1 throws from the list indexer.
        return levelWidgets[index];
    }

    protected override void OnInitialize()
    {
        // No implementation
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        // Content stays inactive until Open activates it.
        levelPackContent.SetActive(false);

        rewardButton.OnClick += OnRewardButtonClicked;

        // Construct and buyout share one handler, so OnBuy subscribers cannot tell which button
        // was pressed.
        constructPackButton.OnClick += OnBuyPackButtonClicked;
        buyoutPackButton.OnClick += OnBuyPackButtonClicked;

        // Prevent this from popping in the levels list back
        levelPackWidget.NewRewardWidget.RemoveReward(levelPack.TimeTrialsReward, true);
    }

    /// <summary>
    /// Unsubscribes exactly the handlers OnShow added; keep both methods symmetric, or repeated
    /// showing would raise each event several times.
    /// </summary>
    protected override void OnHide()
    {
        gameObject.SetActive(false);

        levelPackContent.SetActive(false);

        rewardButton.OnClick -= OnRewardButtonClicked;

        constructPackButton.OnClick -= OnBuyPackButtonClicked;
        buyoutPackButton.OnClick -= OnBuyPackButtonClicked;

        // Let red dots show again for this now that nothing else is popped in
        levelPackWidget.NewRewardWidget.AddReward(levelPack.TimeTrialsReward, true);
    }

#region Callbacks
    private void OnLevelWidgetSelect(LevelWidget levelButton)
    {
        Audio.PlaySound(levelSelectAudio);

        if (OnLevelSelect != null)
        {
            OnLevelSelect(levelButton);
        }
    }
    private void OnRewardButtonClicked()
    {
        if (OnRewardClick != null)
        {
            OnRewardClick();
        }
    }
    private void OnBuyPackButtonClicked()
    {
        if (OnBuy != null)
        {
            OnBuy();
        }
    }
#endregion

    /// <summary>
    /// Destroys the old widgets and creates the new ones from the current pack data
    /// </summary>
    private void ReconstructLevelWidgets()
    {
        // Entries whose Unity objects were already destroyed compare equal to null and are dropped
        // first, so reading gameObject below does not throw on them.
        levelWidgets.RemoveAll(x => x == null);
        
        levelWidgets.ForEach(x => Destroy(x.gameObject));
        levelWidgets.Clear();

        int index = 0;
        foreach (var level in levelPack.Levels)
        {
            // The container list needs at least as many entries as the pack has levels, or
            // indexing throws.
            var levelWidget = Instantiate(levelWidgetPrefab, levelWidgetContainers[index]);
            levelWidget.transform.Reset();

            levelWidget.OnSelect += OnLevelWidgetSelect;

            var animatedWidget = levelWidget.GetComponent<AnimatedWidget>();
            // Staggered show delay computed before Add: with delay 0.2 and interval 0.05, the
            // first widget waits 0.2 s and the third waits 0.3 s.
            animatedWidget.ShowDelay = levelButtonsAnimationDelay + levelWidgets.Count * levelButtonsAnimationInterval;

            levelWidgets.Add(levelWidget);

            levelWidget.Initialize(level);

            index++;
        }
    }

    private void UpdateMedalsTooltip()
    {
        // The tooltip shows only when time trials are unlocked, the stars reward has been visited,
        // no medal is earned yet and the PlaySurvival quest is complete.
        bool showTooltip = levelPack.IsTimeTrialsUnlocked() && Persistence.IsLevelPackStarsRewardVisited(levelPack) && !levelPack.IsAnyMedalAchieved() && Persistence.IsQuestCompleted(Quest.PlaySurvival);
        if (showTooltip)
        {
            medalsTooltip.Show(false);
        }
        else
        {
            medalsTooltip.Hide(false);
        }
    }

    /// <summary>
    /// Updates reward visuals
    /// </summary>
    private void UpdateReward()
    {
        // Starts in the stars stage: relocked with the stars lock showing. Each check below
        // returns once it decides whether the reward line and container are visible.
        rewardLockWidget.LockInstant();
        rewardStarsLock.SetActive(true);
        rewardMedalsLock.SetActive(false);

        // How many total stars are there in the referenced pack?
        TextMeshProHelper.SetLocalizedText(rewardStarAmountText, levelPack.StarCountMax.ToString());

        // Don't show reward if airstrip hasn't been built yet
        if (!levelPack.IsAirstripConstructed())
        {
            rewardLine.Hide(true);
            rewardContainer.Hide(true);
            return;
        }

        // Show locked reward if star count hasn't unlocked it yet
        if (!RewardHelper.IsUnlocked(levelPack.TimeTrialsReward))
        {
            rewardLine.Show(true);
            rewardContainer.Show(true);
            return;
        }

        // Show reward if star reward haven't been visited yet
        if (!Persistence.IsLevelPackStarsRewardVisited(levelPack))
        {
            rewardLine.Show(true);
            rewardContainer.Show(true);
            return;
        }

        // Update visuals to show the medals
        rewardStarsLock.SetActive(false);
        rewardMedalsLock.SetActive(true);

        // At this point, reward have been unlocked or visited already

        // Hide reward if medals haven't been unlocked yet
        if (!Persistence.IsQuestCompleted(Quest.PlaySurvival))
        {
            rewardLine.Hide(true);
            rewardContainer.Hide(true);
            return;
        }

        // Show reward if not all medals are achieved yet
        if (!levelPack.AreAllMedalsAchieved())
        {
            rewardLine.Show(true);
            rewardContainer.Show(true);
            return;
        }

        // All medals are earned here; the reward stays visible until its visit is recorded.
        if (!Persistence.IsLevelPackMedalsRewardVisited(levelPack))
        {
            rewardLine.Show(true);
            rewardContainer.Show(true);
            return;
        }

        // At this point, all medals are achieved and the reward have been unlocked or visited already

        rewardLine.Hide(true);
        rewardContainer.Hide(true);
    }
}

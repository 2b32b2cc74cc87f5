/*
 * Runs the end-of-level results screen: a score sequence, a tap to continue, then the reward panel
 * with retry and continue buttons. Initialize must come before showing, because it awards
 * experience, processes missions, builds the statistic rows and stores the level and score that
 * OnShow and ShowRewardContainer read. OnShow tweens a fresh level visual to the centre, plays its
 * score sequence and only then listens for the tap, which raises OnCloseUpTap. The listener is
 * expected to call ContinueToReward, which moves the visual aside and opens the reward panel.
 * OnHide removes every button handler and destroys the visual if it is still under this screen.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelScoreScreen : AbstractScreen<LevelScoreScreen>
{
    public event Action OnCloseUpTap;
    public event Action OnRetry;
    public event Action OnContinue;

    public LevelVisualWidget LevelVisualWidget { get; private set; }
    public CoinRewardWidget CoinRewardWidget { get { return coinRewardWidget; } }

    [Header("Resources")]
    [SerializeField]
    private LevelVisualWidget levelVisualWidgetPrefab = null;
    [SerializeField]
    private Sprite firesFlushedStatisticIcon = null;
    [SerializeField]
    private Sprite durationStatisticIcon = null;
    [SerializeField]
    private Sprite leaderboardStatisticIcon = null;

    [Header("References")]
    [SerializeField]
    private Transform levelContainer = null;
    [SerializeField]
    private Transform levelCenterLocator = null;
    [SerializeField]
    private Transform levelRewardLocator = null;
    [SerializeField, Space]
    private AnimatedWidget completeTitle = null;
    [SerializeField]
    private AnimatedWidget sunVisual = null;
    [SerializeField]
    private AnimatedWidget tapToContinue = null;
    [SerializeField]
    private AnimatedButton tapToContinueButton = null;
    [SerializeField, Space]
    private TextMeshProUGUI completeTitleText = null;
    [SerializeField]
    private TextMeshProUGUI levelTitle = null;
    [SerializeField]
    private GameObject interactionWidgetsContainer = null;
    [SerializeField]
    private CoinRewardWidget coinRewardWidget = null;
    [SerializeField]
    private AnimatedButton retryButton = null;
    [SerializeField]
    private AnimatedButton continueButton = null;
    [SerializeField, Space]
    private VerticalLayoutGroup widgetsGrid = null;
    [SerializeField]
    private LevelScoreStatisticWidget statisticWidgetTemplate = null;
    [SerializeField]
    private LevelScoreStatisticWidget statisticWidgetLinedThroughTemplate = null;

    [Header("Settings")]
    [SerializeField]
    private float statisticBaseDelay = 0;
    [SerializeField]
    private float statisticDelay = 0;

    /// <summary>
    /// Clones made from the templates, in display order; each clone's index sets its show delay.
    /// </summary>
    private readonly List<LevelScoreStatisticWidget> statisticWidgets = new List<LevelScoreStatisticWidget>();
    /// <summary>
    /// Set only when leaderboards are unavailable, so ShowRankPercentageStatistic can swap that row
    /// for the rank row.
    /// </summary>
    private LevelScoreStatisticWidget firesFlushedStatistic = null;

    private Level levelPrefab = null;
    private LevelScoreInfo scoreInfo = null;

    public void Initialize(Level levelPrefab, LevelScoreInfo scoreInfo)
    {
        this.levelPrefab = levelPrefab;
        this.scoreInfo = scoreInfo;

        // Experience and mission progress are applied on every call.
        int xpToAdd = Experience.CalculateExperience(Experience.RunType.Level, true);
        Experience.AddExperience(xpToAdd);
        MissionSlot.ProcessAll(LevelRunData.Instance);

        // Rows from an earlier result are destroyed before rebuilding, so the delay indices begin
        // at zero again.
        statisticWidgets.ForEach(x => Destroy(x.gameObject));
        statisticWidgets.Clear();

        // The templates sit in the grid themselves and stay inactive; only clones are shown.
        statisticWidgetTemplate.gameObject.SetActive(false);
        statisticWidgetLinedThroughTemplate.gameObject.SetActive(false);

        // A rank is shown only for a timed run with every star and a non-empty display name;
        // otherwise the fires-flushed row (for example 3 of 5 as "3/5") comes first.
        bool leaderboardsAvailable = scoreInfo.IsTimed && 
                                     !string.IsNullOrEmpty(Persistence.DisplayName) && 
                                     scoreInfo.IsMaxStars;

        if (!leaderboardsAvailable)
        {
            firesFlushedStatistic = AddCustomizeableStatistic("level-statistic-fires-flushed", firesFlushedStatisticIcon, string.Format("{0}/{1}", scoreInfo.FlushCount, scoreInfo.FireCount), scoreInfo.IsNewFlushCount);
        }

        if (scoreInfo.IsTimed)
        {
            // A timed run without every star shows its duration through the lined-through
            // template.
            LevelScoreStatisticWidget timeStatisticPrefab = scoreInfo.IsMaxStars ? statisticWidgetTemplate : statisticWidgetLinedThroughTemplate;
            AddStatistic("level-statistic-duration", durationStatisticIcon, StringHelper.GetTimerText(scoreInfo.Duration, 3), scoreInfo.IsNewBestTime, timeStatisticPrefab);

            if (leaderboardsAvailable)
            {
                ShowRankPercentageStatistic(scoreInfo);
            }
        }

        TextMeshProHelper.SetLocalizedText(completeTitleText, scoreInfo.StarCount == 0 ? Localization.GetTranslation("level-complete-screen-title-unsuccessful") : Localization.GetTranslation("level-complete-screen-title"));
        TextMeshProHelper.SetLocalizedText(levelTitle, levelPrefab.GetTranslatedLevelTitleInPack());
    }

    public void ShowRankPercentageStatistic(LevelScoreInfo scoreInfo)
    {
        // The fires-flushed row is dropped from the list and destroyed, so the rank row takes its
        // place.
        if (firesFlushedStatistic != null)
        {
            statisticWidgets.Remove(firesFlushedStatistic);
            Destroy(firesFlushedStatistic.gameObject);
        }

        string loading = Localization.GetTranslation("level-statistic-rank-percentage-loading");
        // The row shows loading text first and is overwritten by whichever callback
        // LoadLeaderboardRank invokes.
        LevelScoreStatisticWidget rankWidget = AddCustomizeableStatistic("level-statistic-rank-percentage", leaderboardStatisticIcon, loading, false);

        scoreInfo.LoadLeaderboardRank(
            (rankPercentage) =>
            {
                string rankValue = string.Empty;
                string percentageString = rankPercentage.ToString("F1");
                if ((rankPercentage % 2) == 0 || (rankPercentage % 2) == 1)
                {
                    rankValue = rankPercentage.ToString();
                }

                // A rank percentage of zero shows the "first" text; any other value is passed with
                // one decimal, so 12.34 becomes "12.3".
                if (rankPercentage == 0)
                {
                    rankValue = Localization.GetTranslation("level-statistic-rank-percentage-first");
                }
                else
                {
                    rankValue = Localization.GetTranslation("level-statistic-rank-percentage-value", new object[] { "percentage", percentageString });
                }

                rankWidget.ChangeStatisticValue(rankValue);
            },
            () =>
            {
                string rankValue = Localization.GetTranslation("level-statistic-rank-percentage-unavailable");
                rankWidget.ChangeStatisticValue(rankValue);
            });
    }

    #region Show Complete (Eclipse)

    public void HideTapToContinue()
    {
        tapToContinue.Hide(false);
    }

    public void ContinueToReward()
    {
        completeTitle.Hide(false);
        sunVisual.Hide(false);
        tapToContinue.Hide(false);

        // Removing the tap handler keeps further taps from raising OnCloseUpTap once the reward
        // panel is on the way.
        tapToContinueButton.OnClickDirect -= OnCloseUpTapped;

        // Both tweens run 0.4 seconds, matching the move into the centre in OnShow.
        LevelVisualWidget.transform.DOScale(levelRewardLocator.localScale, 0.4f);
        LevelVisualWidget.transform.DOMove(levelRewardLocator.position, 0.4f);

        ShowRewardContainer();
    }

    #endregion

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        // The reward panel, title and sun start hidden and appear at later stages of the sequence
        // below.
        interactionWidgetsContainer.gameObject.SetActive(false);
        completeTitle.gameObject.SetActive(false);
        sunVisual.gameObject.SetActive(false);

        gameObject.SetActive(true);

        tapToContinue.Hide(true);

        // A new visual is created on every show and begins at the detach canvas's hidden locator
        // so it appears to fly in.
        LevelVisualWidget = Instantiate(levelVisualWidgetPrefab, levelContainer);
        LevelVisualWidget.transform.position = DetachCanvas.Instance.HiddenLevelVisualLocator.position;
        LevelVisualWidget.transform.localScale = DetachCanvas.Instance.HiddenLevelVisualLocator.localScale;
        LevelVisualWidget.Initialize(levelPrefab);
        LevelVisualWidget.HideScore();

        LevelVisualWidget.transform.DOScale(levelCenterLocator.localScale, 0.4f);
        // Runs in order: a 0.4 second eased move, a 0.2 second pause, the star and time-medal
        // sequence, and only then the title, sun, tap prompt and tap handler, so taps during the
        // animation do nothing.
        LevelVisualWidget.transform.DOMove(levelCenterLocator.position, 0.4f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            CoroutineHelper.Delay(0.2f, () =>
            {
                var timeMedal = levelPrefab.GetTimeMedal(scoreInfo.Duration);
                LevelVisualWidget.PlayObtainScoreSequence(scoreInfo.StarCount, timeMedal, () =>
                {
                    completeTitle.gameObject.SetActive(true);
                    sunVisual.gameObject.SetActive(true);
                    tapToContinue.Show(false);

                    tapToContinueButton.OnClickDirect += OnCloseUpTapped;
                });
            });
        });
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);

        tapToContinueButton.OnClickDirect -= OnCloseUpTapped;
        retryButton.OnClick -= OnRetryButtonClicked;
        continueButton.OnClick -= OnContinueButtonClicked;

        // A visual moved under another parent is left to that parent and not destroyed here.
        if (LevelVisualWidget.transform.parent == levelContainer)
            Destroy(LevelVisualWidget.gameObject);
    }

    private void OnCloseUpTapped()
    {
        if (OnCloseUpTap != null)
            OnCloseUpTap();
    }

    private void OnRetryButtonClicked()
    {
        if (OnRetry != null)
            OnRetry();
    }

    private void OnContinueButtonClicked()
    {
        if (OnContinue != null)
            OnContinue();
    }

    private void ShowRewardContainer()
    {
        interactionWidgetsContainer.gameObject.SetActive(true);

        // The reward widget is reset with this run's coins before the buttons are hooked up and
        // the automatic doubling is applied.
        coinRewardWidget.Reset(scoreInfo.CoinReward, Analytics.ScreenCategory.LEVELS);
        retryButton.OnClick += OnRetryButtonClicked;
        continueButton.OnClick += OnContinueButtonClicked;

        coinRewardWidget.AutoDoubleIfNeeded();

        // Called after activating the panel so the grid arranges the widgets that just became
        // active.
        widgetsGrid.ForceUpdateLayout();
    }

    /// <summary>
    /// The returned row is discarded; AddCustomizeableStatistic is used where a row is kept.
    /// </summary>
    private void AddStatistic(string titleKeyword, Sprite icon, string valueText, bool isHighscore, LevelScoreStatisticWidget widgetTemplate)
    {
        AddCustomizeableStatistic(titleKeyword, icon, valueText, isHighscore, widgetTemplate);
    }

    private LevelScoreStatisticWidget AddCustomizeableStatistic(string titleKeyword, Sprite icon, string valueText, bool isHighscore)
    {
        return AddCustomizeableStatistic(titleKeyword, icon, valueText, isHighscore, statisticWidgetTemplate);
    }

    private LevelScoreStatisticWidget AddCustomizeableStatistic(string titleKeyword, Sprite icon, string valueText, bool isHighscore, LevelScoreStatisticWidget widgetTemplate)
    {
        var statistic = Instantiate(widgetTemplate, widgetTemplate.transform.parent);
        statistic.gameObject.SetActive(true);
        statisticWidgets.Add(statistic);

        // Delay grows with position. Example: base 0.5 and step 0.1 give the third row (index 2) a
        // delay of 0.7.
        int idx = statisticWidgets.Count - 1;
        var delay = statisticBaseDelay + (statisticDelay * idx);

        statistic.Initialize(icon, Localization.GetTranslation(titleKeyword), valueText, delay, isHighscore);

        return statistic;
    }
}

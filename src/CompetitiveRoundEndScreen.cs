/*
 * Runs the competitive round-end screen. OnInitialize creates the profile widgets and builds both
 * scoreboards. Initialize takes a match's run data each round to pick the solo or versus layout
 * and fill the matching scoreboard. It also shows the match result and tap-to-continue only for a
 * complete match, awards experience and clears the best-run widgets at round 0. OnShow dims the
 * best-run widgets and repaints them after a delay from the stored run data, so Initialize must
 * have run before that delay ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CompetitiveRoundEndScreen : AbstractScreen<CompetitiveRoundEndScreen>
{
    #region Properties

    /// <summary>
    /// Raised from the tap-to-continue button, which is hooked up only when the run is complete.
    /// </summary>
    public event Action OnContinue;

    #endregion

    #region Fields

    [Header("Resources")]
    [SerializeField] ProfileWidget localProfileWidgetPrefab;
    [SerializeField] ProfileWidget opponentProfileWidgetPrefab;

    [Header("References")]
    [SerializeField] TMPro.TextMeshProUGUI levelTitleText;
    [SerializeField] GameObject soloRunContainer;
    [SerializeField] GameObject versusRunContainer;
    [Space]
    [SerializeField] Transform versusLocalProfileLocator;
    [SerializeField] Transform soloLocalProfileLocator;
    [SerializeField] Transform opponentProfileContainer;
    [Space]
    [SerializeField] CompetitiveScoreboardWidget soloScoreboardWidget;
    [SerializeField] CompetitiveScoreboardWidget versusScoreboardWidget;
    [Space]
    [SerializeField] GameObject tapToContinueContainer;
    [SerializeField] AnimatedButton tapToContinueButton;
    [SerializeField] GameObject matchResultContainer;
    [Space]
    [SerializeField] GameObject matchResultWinVisual;
    [SerializeField] GameObject matchResultLossVisual;
    [SerializeField] GameObject matchResultDrawVisual;
    [Space]
    [SerializeField] List<CompetitiveBestRunWidget> bestLocalRunWidgets;
    [SerializeField] CompetitiveBestRunWidget bestOpponentRunWidget;
    [Header("Settings")]
    [SerializeField] float bestScoreDelay;

    ProfileWidget localProfileWidget;
    ProfileWidget opponentProfileWidget;

    CompetitiveRunData runData;

    /// <summary>
    /// Together with experienceRoundIndex, records the last run and round that granted experience;
    /// -1 means none has yet, since round 0 is treated as a match's first round.
    /// </summary>
    CompetitiveRunData experienceRunData;
    int experienceRoundIndex = -1;

    #endregion

    #region Methods

    public void Initialize(CompetitiveRunData runData)
    {
        this.runData = runData;

        // level title
        levelTitleText.SetLocalizedText(runData.LevelPrefab.GetTranslatedLevelTitleInCompetitive());

        // setup profiles
        soloRunContainer.gameObject.SetActive(!runData.HasOpponent);
        versusRunContainer.gameObject.SetActive(runData.HasOpponent);

        // The one local profile widget is moved between the versus and solo locators, then
        // refreshed with UpdateWidgets after the move.
        localProfileWidget.transform.SetParent(runData.HasOpponent ? versusLocalProfileLocator : soloLocalProfileLocator);
        localProfileWidget.transform.Reset();
        localProfileWidget.UpdateWidgets();

        // The opponent widget is refreshed only in versus runs; in solo runs it keeps whatever
        // profile it last had.
        if (runData.HasOpponent)
            opponentProfileWidget.SetProfile(runData.OpponentProfile, false);

        // setup scoreboard
        soloScoreboardWidget.gameObject.SetActive(runData.IsSoloRun);
        versusScoreboardWidget.gameObject.SetActive(!runData.IsSoloRun);

        // HasOpponent picks the profile layout, while IsSoloRun separately picks which scoreboard
        // is shown and filled.
        if (runData.IsSoloRun)
            soloScoreboardWidget.Initialize(runData);
        else
            versusScoreboardWidget.Initialize(runData);

        // tap to continue
        bool isRunComplete = runData.IsComplete;

        tapToContinueContainer.SetActive(isRunComplete);
        matchResultContainer.SetActive(isRunComplete);
        if (isRunComplete)
        {
            tapToContinueButton.OnClick += OnTapToContinue;

            matchResultWinVisual.SetActive(runData.MatchResult == CompetitiveRunData.Result.Win);
            matchResultLossVisual.SetActive(runData.MatchResult == CompetitiveRunData.Result.Loss);
            matchResultDrawVisual.SetActive(runData.MatchResult == CompetitiveRunData.Result.Draw);
        }

        // add experience
        if (experienceRunData != runData || experienceRoundIndex != runData.CurrentRoundIndex)
        {
            experienceRunData = runData;
            experienceRoundIndex = runData.CurrentRoundIndex;
            // The crash state for the award is read from the current LevelRunData, not from
            // runData.
            int addedExperience = Experience.CalculateExperience(Experience.RunType.Competitive, !LevelRunData.Instance.IsCrashed);
            Experience.AddExperience(addedExperience);
        }

        // reset best scores in the start of a new match
        if (runData.CurrentRoundIndex == 0)
        {
            bestLocalRunWidgets.ForEach(x => x.ResetScore());
            bestOpponentRunWidget.ResetScore();
        }
    }

    #region AbstractScreen
    protected override void OnInitialize()
    {
        // Created under the versus locator and re-parented per layout by Initialize. The local
        // profile is assigned once here, while the opponent profile is set per match.
        localProfileWidget = Instantiate(localProfileWidgetPrefab, versusLocalProfileLocator);
        localProfileWidget.transform.Reset();
        localProfileWidget.SetProfile(LocalProfileData.Instance, false);

        opponentProfileWidget = Instantiate(opponentProfileWidgetPrefab, opponentProfileContainer);
        opponentProfileWidget.transform.Reset();

        // Builds each scoreboard's round widgets, which must exist before Initialize fills them.
        soloScoreboardWidget.Construct();
        versusScoreboardWidget.Construct();
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        // dim best scores
        bestLocalRunWidgets.ForEach(x => x.DimScore());
        bestOpponentRunWidget.DimScore();

        // draw best scores after delay
        CoroutineHelper.Delay(bestScoreDelay, () =>
        {
            int firesInLevel = runData.LevelPrefab.GetFireCount();

            bestLocalRunWidgets.ForEach(x => x.ShowScore(runData.BestLocalRun, firesInLevel, runData.IsNewLocalPersonalBestAchieved));
            bestOpponentRunWidget.ShowScore(runData.BestOpponentRun, firesInLevel, runData.IsNewOpponentPersonalBestAchieved);
        }, true, true);
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);
        // Removes the handler that Initialize adds for a completed run.
        tapToContinueButton.OnClick -= OnTapToContinue;
    }

    void OnTapToContinue()
    {
        if (OnContinue != null)
            OnContinue();
    }

    void UpdatePlaneThumbnail(PlaneThumbnailImage planeThumb, LevelRunRecording runRecording)
    {
        Plane plane = Plane.Load(runRecording.PlaneKey);
        PlaneSkin skin = plane.GetSkin(runRecording.PlaneSkinKey);

        planeThumb.SetPlane(plane, skin.Thumbnail);
    }
    #endregion

    #endregion
}

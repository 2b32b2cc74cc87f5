/*
 * Drives the opponent search screen. OnShow resets the visual state machine to Searching, starts a
 * looping search sound under a fixed loop id and hides the versus hint. NotifyPlayerFound stops
 * that loop, fills in the level thumbnail and title, places the local profile widget, compares
 * personal bests and switches to the Versus or Solo state. OnHide stops the loop too, so leaving
 * mid-search also silences it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompetitiveSearchingScreen : AbstractScreen<CompetitiveSearchingScreen>
{
    #region Fields

    /// <summary>
    /// Loop id shared by Audio.PlayLoop and both StopLoop calls.
    /// </summary>
    const string LoopId = "searchingCompetitiveOpponent";

    [Header("Resources")]
    [SerializeField] ProfileWidget localProfileWidgetPrefab;
    [SerializeField] ProfileWidget opponentProfileWidgetPrefab;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Animation", typeof(AudioSource), true)] AudioSource searchingLoopSound;

    [Header("References")]
    [SerializeField] Transform localProfileContainer;
    [SerializeField] Transform opponentProfileContainer;
    [Space]
    [SerializeField] Transform versusLocalProfileLocator;
    [SerializeField] Transform soloLocalProfileLocator;
    [Space]
    [SerializeField] Image levelThumbnailImage;
    [SerializeField] TextMeshProUGUI levelTitleText;
    [SerializeField] TextMeshProUGUI opponentAgeText;
    [SerializeField] GameObject versusHint;
    [Space]
    [SerializeField] List<CompetitivePersonalBestWidget> localPersonalBestWidget;
    [SerializeField] CompetitivePersonalBestWidget opponentPersonalBestWidget;
    [Space]
    [SerializeField] VisualStateMachine visualStateMachine;

    ProfileWidget localProfileWidget;
    ProfileWidget opponentProfileWidget;

    #endregion

    #region Methods

    public void NotifyPlayerFound(CompetitiveRunData runData)
    {
        levelThumbnailImage.sprite = runData.LevelPrefab.Thumbnail;
        levelTitleText.SetLocalizedText(runData.LevelPrefab.GetTranslatedLevelTitleInCompetitive());

        // The one local profile widget moves to the versus or solo locator, then is refreshed.
        localProfileWidget.transform.SetParent(runData.HasOpponent ? versusLocalProfileLocator : soloLocalProfileLocator);
        localProfileWidget.transform.Reset();
        localProfileWidget.UpdateWidgets();

        Audio.StopLoop(LoopId, false);

        int firesInLevel = runData.LevelPrefab.GetFireCount();

        // Each side's best is compared against the other's, so the local and opponent widgets show
        // mirrored statuses. For example, local 12.5 against opponent 10 marks local favoured and
        // opponent unfavoured.
        float localPersonalBest = runData.LevelPrefab.GetPersistenceCompetitiveScore();
        localPersonalBestWidget.ForEach(x => x.Initialize(localPersonalBest, runData.OpponentPersonalBest, firesInLevel));
        opponentPersonalBestWidget.Initialize(runData.OpponentPersonalBest, localPersonalBest, firesInLevel);

        if (runData.HasOpponent)
        {
            opponentProfileWidget.SetProfile(runData.OpponentProfile, false);

            // Age of the opponent's run is measured against local DateTime.Now and passed to the
            // countdown formatter in seconds.
            TimeSpan timePassed = DateTime.Now - runData.OpponentTimestamp;
            string countdown = StringHelper.GetCountdownText((float)timePassed.TotalSeconds);

            opponentAgeText.SetLocalizedText(Localization.GetTranslation("competitive-opponent-run-age", "countdown", countdown));

            visualStateMachine.SetState("Versus", false);
        }
        else
        {
            visualStateMachine.SetState("Solo", false);
        }
    }

    public void ShowVersusHint()
    {
        versusHint.SetActive(true);
    }

    #region AbstractScreen
    protected override void OnInitialize()
    {
        // The local profile is assigned once; later matches only re-parent and refresh this
        // widget.
        localProfileWidget = Instantiate(localProfileWidgetPrefab, versusLocalProfileLocator);
        localProfileWidget.SetProfile(LocalProfileData.Instance, false);

        opponentProfileWidget = Instantiate(opponentProfileWidgetPrefab, opponentProfileContainer);
        opponentProfileWidget.transform.Reset();
    }

    protected override void OnShow()
    {
        // Clears any previous state before entering Searching, so a screen left in Versus or Solo
        // starts over.
        visualStateMachine.SetNone(true);
        visualStateMachine.SetState("Searching", false);

        Audio.PlayLoop(searchingLoopSound, LoopId);

        versusHint.SetActive(false);

        gameObject.SetActive(true);
    }

    protected override void OnHide()
    {
        Audio.StopLoop(LoopId, false);

        gameObject.SetActive(false);
    }
    #endregion

    #endregion
}

/*
 * Shows the player's competitive career: the list of past months, the current month from the
 * server date, the time left in the season, and the highest league reached this season. The league
 * widget is created once and reused on every show; only the countdown is refreshed afterwards.
 */
using TMPro;
using UnityEngine;

public class CompetitiveCareerScreen : AbstractScreen<CompetitiveCareerScreen>
{
#region Inspector

    [Header("Resources")]
    [SerializeField]
    private CompetitiveLeagueContainerWidget leagueContainerPrefab = null;

    [Header("References")]
    [SerializeField]
    private CompetitiveCareerHistoryWidget careerHistory = null;

    [Space]
    [SerializeField]
    private TextMeshProUGUI monthText = null;

    [SerializeField]
    private TextMeshProUGUI endsInText = null;

    [SerializeField]
    private TextMeshProUGUI rankText = null;

    [SerializeField]
    private Transform leagueContainer = null;

#endregion

#region Private Fields

    private CompetitiveLeagueContainerWidget leagueContainerWidget;

#endregion

#region Unity Callbacks

    protected override void OnInitialize()
    {
        // Created a single time under leagueContainer and reused by every show.
        leagueContainerWidget = Instantiate(leagueContainerPrefab, leagueContainer);
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        careerHistory.UpdateContainer(Persistence.GetCompetitiveCareerHistory());
        // Uses Competitive.ServerDate, not the device clock.
        TextMeshProHelper.SetLocalizedText(monthText, Competitive.ServerDate.ToString("MMMM yyy"));
        TextMeshProHelper.SetLocalizedText(endsInText, Competitive.CurrentSeasonCountdown);

        CompetitiveLeague league = Competitive.GetHighestLeagueThisSeason();
        TextMeshProHelper.SetLocalizedText(rankText, league.Title.Translation);
        leagueContainerWidget.SetLeague(league);
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);
    }

    protected override void Update()
    {
        base.Update();

        // Refreshed every frame; OnHide deactivates the object, so Unity stops calling Update
        // while the screen is hidden.
        TextMeshProHelper.SetLocalizedText(endsInText, Competitive.CurrentSeasonCountdown);
    }

#endregion
}

/*
 * Builds one league widget per library league from a scene template, then marks progress on each
 * show. Leagues before the player's current league show their full star count, the current league
 * shows the stars earned in it, and later leagues show zero. The shared current-rank marker is
 * moved under the current league's widget, and the scroll view scrolls to that widget.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CompetitiveLeaguesScreen : AbstractScreen<CompetitiveLeaguesScreen>
{
    #region Fields

    [Header("References")]
    [SerializeField] CompetitiveLeaguesLeagueWidget leagueWidgetTemplate;
    [SerializeField] ScrollRect scrollRect;
    [SerializeField] Transform currentRankWidget;

    List<CompetitiveLeaguesLeagueWidget> leagueWidgets = new List<CompetitiveLeaguesLeagueWidget>();

    #endregion

    #region Methods

    #region Unity

    protected override void OnInitialize()
    {
        int index = 0;
        foreach (CompetitiveLeague eachLeague in CompetitiveLibrary.Instance.Leagues)
        {
            // Clones sit beside the template under the same parent, in library order, and index
            // passes each league's position.
            CompetitiveLeaguesLeagueWidget widget = Instantiate(leagueWidgetTemplate, leagueWidgetTemplate.transform.parent);
            widget.Initialize(eachLeague, index);
            leagueWidgets.Add(widget);

            index++;
        }

        // Only the clones stay under the parent once the template is destroyed.
        Destroy(leagueWidgetTemplate.gameObject);
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        int currentLeagueStarCount;
        CompetitiveLeague currentLeague = Competitive.GetLeague(Persistence.CompetitiveLeagueStars, out currentLeagueStarCount);

        // Turns true once the current league is passed, which sends every later widget to zero
        // stars. For example, with leagues A, B and C and current league B, A shows its StarCount,
        // B shows the earned count and C shows 0.
        bool scrollToTargetWidget = false;
        foreach (CompetitiveLeaguesLeagueWidget eachLeagueWidget in leagueWidgets)
        {
            if (eachLeagueWidget.League != currentLeague)
            {
                eachLeagueWidget.UpdateStars(scrollToTargetWidget ? 0 : eachLeagueWidget.League.StarCount);
                continue;
            }

            scrollToTargetWidget = true;
            eachLeagueWidget.UpdateStars(currentLeagueStarCount);

            currentRankWidget.SetParent(eachLeagueWidget.CurrentRankLocator);
            currentRankWidget.Reset();

            UIHelper.ScrollTo(scrollRect, eachLeagueWidget.transform);
        }
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);
    }
    #endregion

    #endregion
}

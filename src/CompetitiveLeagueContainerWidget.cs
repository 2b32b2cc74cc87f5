/*
 * Builds the visual for one league from a league-specific widget prefab plus stars cloned from a
 * template and split over two rows. The one-argument SetLeague shows the league with no stars. The
 * three-argument one builds the stars and marks how many are achieved. currentLeague and
 * starsConstructed decide whether a later call reuses what exists or rebuilds it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CompetitiveLeagueContainerWidget : MonoBehaviour {
    [Header("References")]
    [SerializeField] private Transform leagueContainer;
    
    [Space]
    [SerializeField] private Transform starsContainer;
    [SerializeField] private Transform starsRowTop;
    [SerializeField] private Transform starsRowBottom;
    [SerializeField] private CompetitiveLeagueStarWidget starTemplate;

    [Header("Settings")]
    [SerializeField] private int maxStarsPerRow = 4;
    [SerializeField] private float starShowDelay = 0.5f;
    [SerializeField] private float starShowInterval = 0.05f;

    public CompetitiveLeagueWidget LeagueWidget { get; private set; }
    
    private readonly List<CompetitiveLeagueStarWidget> stars = new List<CompetitiveLeagueStarWidget>();

    private CompetitiveLeague currentLeague;
    private bool starsConstructed;
    
    public void SetLeague(CompetitiveLeague league) {
        // The same league keeps its widget.
        if (league != currentLeague) {
            DestroyLeagueWidget();
            LeagueWidget = Instantiate(league.Widget, leagueContainer);
            GameObjectHelper.Reset(LeagueWidget.transform);
        }

        currentLeague = league;
        
        GameObjectHelper.TakeOverPosition(starsContainer, LeagueWidget.StarsLocator);
        
        stars.ForEach(x => Destroy(x.gameObject));
        stars.Clear();

        starTemplate.gameObject.SetActive(false);
        starsConstructed = false;
    }
    
    /// <summary>
    /// Rebuilds when the league changes or when the one-argument overload has cleared the stars;
    /// otherwise only the achieved flags change.
    /// </summary>
    public void SetLeague(CompetitiveLeague league, int achievedStars, bool animateStars) {
        if (currentLeague == league && starsConstructed) {
            SetAchievedStars(achievedStars);
        } else {
            currentLeague = league;
            
            stars.ForEach(x => Destroy(x.gameObject));
            stars.Clear();
            
            // The template is switched on so its clones start active, then switched off after the
            // loop so the template itself stays hidden.
            starTemplate.gameObject.SetActive(true);

            DestroyLeagueWidget();
            
            LeagueWidget = Instantiate(league.Widget, leagueContainer);
            
            GameObjectHelper.TakeOverPosition(starsContainer, LeagueWidget.StarsLocator);

            // Stars beyond maxStarsPerRow go to the top row, and that row never holds a single
            // star. With 4 per row, 5 stars give 2 top and 3 bottom, 6 give 2 and 4, and 3 put
            // every star in the bottom row.
            var topStarCount = Mathf.Max(0, league.StarCount - maxStarsPerRow);

            if (topStarCount == 1) topStarCount = 2;

            for (var i = 0; i < league.StarCount; i++) {
                var row = i < topStarCount ? starsRowTop : starsRowBottom;
                var starWidget = Instantiate(starTemplate, row);
                // Star i is achieved when achievedStars > i, so the first achievedStars stars
                // light up.
                starWidget.SetAchieved(achievedStars > i);
                // Staggers the reveal: with the default settings, star 3 appears after 0.5 + 3 ×
                // 0.05 = 0.65 seconds.
                starWidget.AnimatedWidget.ShowDelay = starShowDelay + i * starShowInterval;
                
                stars.Add(starWidget);
            }
            
            starTemplate.gameObject.SetActive(false);
            starsConstructed = true;
        }
        
        // Hiding and then showing again replays each star's reveal with its staggered delay.
        if (animateStars) {
            stars.ForEach(x => {
                x.AnimatedWidget.Hide(true);
                x.AnimatedWidget.Show(false);
            });    
        } else {
            stars.ForEach(x => { x.AnimatedWidget.Show(true); });
        }
    }

    public void SetAchievedStars(int achievedStars) {
        for (var i = 0; i < stars.Count; i++) {
            stars[i].SetAchieved(achievedStars > i);
        }
    }
    
    /// <summary>
    /// The index must be below the number of built stars, and after the one-argument SetLeague the
    /// list is empty.
    /// </summary>
    public Transform GetStarTransform(int index) {
        return stars[index].transform;
    }

    private void DestroyLeagueWidget() {
        if (LeagueWidget != null) {
            Destroy(LeagueWidget.gameObject);
        }
    }
}

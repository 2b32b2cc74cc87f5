/*
 * Is one entry in a list of leagues, holding its own container widget that shows the league's
 * stars and title. Each entry reveals after a delay staggered by its list position.
 */
using UnityEngine;

public class CompetitiveLeaguesLeagueWidget : MonoBehaviour {
    [Header("Resources")]
    [SerializeField] private CompetitiveLeagueContainerWidget leagueContainerWidget;

    [Header("References")]
    [SerializeField] private AnimatedWidget animatedWidget;
    [SerializeField] private Transform containerTransform;
    [SerializeField] private LocalizedTextProUI leagueTitleText;

    [SerializeField] private Transform currentRankLocator;

    [Header("Settings")]
    [SerializeField] private float showDelay = 0.05f;
    [SerializeField] private float showInterval = 0.05f;

    public CompetitiveLeague League { get; private set; }
    public Transform CurrentRankLocator => currentRankLocator;

    private CompetitiveLeagueContainerWidget containerWidget;

    public void Initialize(CompetitiveLeague league, int index) {
        League = league;

        containerWidget = Instantiate(leagueContainerWidget, containerTransform);
        // Builds the stars with one achieved and no animation; UpdateStars later changes only the
        // achieved flags.
        containerWidget.SetLeague(league, 1, false);

        leagueTitleText.LocalizedText.Keyword = league.Title.Keyword;

        animatedWidget.StartOpacity = 1f;
        // With the defaults, index 3 appears after 0.05 + 0.05 × 3 = 0.2 seconds.
        animatedWidget.ShowDelay = showDelay + showInterval * index;
    }

    public void UpdateStars(int achievedStars) {
        containerWidget.SetAchievedStars(achievedStars);
    }
}

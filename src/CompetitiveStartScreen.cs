/*
 * Entry screen for competitive play: shows the current league from the saved star total, its world
 * rank and the season title. It rewrites the season countdown each frame and forwards its two
 * button clicks to OnCareer and OnLeague.
 */
using TMPro;
using UnityEngine;

public class CompetitiveStartScreen : AbstractScreen<CompetitiveStartScreen> {
    public System.Action OnCareer;
    public System.Action OnLeague;
    
    [Header("Resources")]
    [SerializeField] private CompetitiveLeagueContainerWidget leagueWidgetPrefab;
    
    [Header("References")]
    [SerializeField] private Transform leagueContainer;
    [SerializeField] private AnimatedButton leagueButton;
    [SerializeField] private AnimatedButton careerButton;
    [SerializeField] private TextMeshProUGUI currentSeasonText;
    [SerializeField] private TextMeshProUGUI seasonCountdownText;

    [Space]
    [SerializeField] private Transform currentLeagueTitleContainer;
    [SerializeField] private TextMeshProUGUI currentLeagueTitleText;
    
    private CompetitiveLeagueContainerWidget leagueContainerWidget;

    protected override void OnInitialize() {
        leagueContainerWidget = Instantiate(leagueWidgetPrefab, leagueContainer);

        // Subscribed once here and never removed on hide, since OnShow and OnHide only toggle the
        // object.
        careerButton.OnClick += OnCareerClicked;
        leagueButton.OnClick += OnLeagueClicked;
    }

    protected override void OnShow() {
        gameObject.SetActive(true);

        var currentStars = 0;
        // The saved total is split into a league and the stars held inside it, which are shown
        // without animation.
        var league = Competitive.GetLeague(Persistence.CompetitiveLeagueStars, out currentStars);
        TextMeshProHelper.SetLocalizedText(currentLeagueTitleText, league.Title.Translation);
        leagueContainerWidget.SetLeague(league, currentStars, false);
        // false shows the rank directly instead of counting from the limit.
        leagueContainerWidget.LeagueWidget.LoadAndShowWorldRank(false);
        GameObjectHelper.TakeOverPosition(currentLeagueTitleContainer, leagueContainerWidget.LeagueWidget.TitleLocator);

        TextMeshProHelper.SetLocalizedText(currentSeasonText, Competitive.CurrentSeasonTitle);
        TextMeshProHelper.SetLocalizedText(seasonCountdownText, Competitive.CurrentSeasonCountdown);
    }

    protected override void OnHide() {
        gameObject.SetActive(false);
    }

    protected override void Update() {
        base.Update();
        
        // Rewritten every frame so the countdown stays current while the screen is shown.
        TextMeshProHelper.SetLocalizedText(seasonCountdownText, Competitive.CurrentSeasonCountdown);
    }

    private void OnLeagueClicked() {
        if (OnLeague != null) OnLeague();
    }

    private void OnCareerClicked() {
        if (OnCareer != null) OnCareer();
    }
}

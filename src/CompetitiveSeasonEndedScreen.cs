/*
 * Shows the league a finished season ended in, with a title, the month and a caption taken from
 * the given localization keys. It then reveals a tap-to-continue button whose click raises
 * OnContinue. The league is built without stars, so its star slot holds the best-rank title
 * instead. OnInitialize creates the container widget that Initialize needs.
 */
using System;
using TMPro;
using UnityEngine;

public class CompetitiveSeasonEndedScreen : AbstractScreen<CompetitiveSeasonEndedScreen> {
    [Header("Resources")]
    [SerializeField] private CompetitiveLeagueContainerWidget leagueContainerPrefab;
    [SerializeField] private SparkEffect starSparkPrefab;

    [Header("References")]
    [SerializeField] private Transform leagueContainer;
    [SerializeField] private GameObject tapToContinueContainer;
    [SerializeField] private AnimatedButton tapToContinueButton;

    [Space]
    [SerializeField] private AnimatedWidget animatedLeague;
    
    [SerializeField] private Transform bestRankTitleContainer;
    [SerializeField] private Transform leagueTitleContainer;

    [Space]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI monthText;
    [SerializeField] private TextMeshProUGUI leagueCaptionText;
    [SerializeField] private TextMeshProUGUI leagueTitleText;

    private CompetitiveLeagueContainerWidget leagueWidget;

    public event Action OnContinue;

    public void Initialize(int stars, string titleKey, string leagueCaptionKey, DateTime month) {
        TextMeshProHelper.SetLocalizedText(titleText, Localization.GetTranslation(titleKey));
        // Full month name and four-digit year, formatted with the current culture.
        TextMeshProHelper.SetLocalizedText(monthText, month.ToString("MMMM yyyy"));
        TextMeshProHelper.SetLocalizedText(leagueCaptionText, Localization.GetTranslation(leagueCaptionKey));
        
        var league = Competitive.GetLeague(stars);
        TextMeshProHelper.SetLocalizedText(leagueTitleText, league.Title.Translation);

        // The one-argument overload builds the league widget but no stars.
        leagueWidget.SetLeague(league);
        
        animatedLeague.Show(true);
        
        // Both title containers move onto locators of the built league widget, so they follow
        // whichever league prefab was used.
        GameObjectHelper.TakeOverPosition(bestRankTitleContainer, leagueWidget.LeagueWidget.StarsLocator);
        GameObjectHelper.TakeOverPosition(leagueTitleContainer, leagueWidget.LeagueWidget.TitleLocator);
        
        // Hidden and shown again so the league reveal plays after placement.
        animatedLeague.Hide(true);
        animatedLeague.Show(false);
        
        tapToContinueContainer.SetActive(false);
        // The button appears after a fixed 0.7 seconds, whatever the animation length.
        CoroutineHelper.Delay(0.7f, () => {
            tapToContinueContainer.SetActive(true);
        });
    }

    protected override void OnInitialize() {
        leagueWidget = Instantiate(leagueContainerPrefab, leagueContainer);
    }

    protected override void OnShow() {
        gameObject.SetActive(true);
        tapToContinueButton.OnClick += OnTapToContinue;
    }

    protected override void OnHide() {
        gameObject.SetActive(false);
        tapToContinueButton.OnClick -= OnTapToContinue;
    }

    private void OnTapToContinue() {
        if (OnContinue != null) OnContinue();
    }
}

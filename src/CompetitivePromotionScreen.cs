/*
 * Presents a match result as a change from previousTotalStars to newTotalStars. Each total becomes
 * a league and the stars held inside it, the title picks one of six messages, and the old league
 * is shown with its old stars. If the league stays the same, the stars update after a fixed delay.
 * If it changes, the league widget's evolve animation runs and swaps in the new league halfway
 * through, and the star update follows. The star update also reveals tap-to-continue, whose click
 * raises OnContinue; OnInitialize must create the container before Initialize runs.
 */
using System;
using TMPro;
using UnityEngine;

public class CompetitivePromotionScreen : AbstractScreen<CompetitivePromotionScreen> {
    [Header("Resources")]
    [SerializeField] private CompetitiveLeagueContainerWidget leagueWidgetPrefab;
    [SerializeField] private SparkEffect starSparkPrefab;
    [SerializeField] private SparkEffect promoteSparkPrefab;

    [SerializeField] [AssetDropdown("Audio/SFX/UI/Animation/Competitive", typeof(AudioSource), true)] public AudioSource gainStarSound;
    [SerializeField] [AssetDropdown("Audio/SFX/UI/Animation/Competitive", typeof(AudioSource), true)] public AudioSource loseStarSound;
    [SerializeField] [AssetDropdown("Audio/SFX/UI/Animation/Competitive", typeof(AudioSource), true)] public AudioSource leaguePromotionSound;
    [SerializeField] [AssetDropdown("Audio/SFX/UI/Animation/Competitive", typeof(AudioSource), true)] public AudioSource leagueDemotionSound;

    [Header("References")]
    [SerializeField] private Transform leagueContainer;
    [SerializeField] private AnimatedWidget leagueAnimatedWidget;
    [SerializeField] private GameObject tapToContinueContainer;
    [SerializeField] private AnimatedButton tapToContinueButton;
    
    [Space]
    [SerializeField] private TextMeshProUGUI bigChangeText = null;
    [SerializeField] private TextMeshProUGUI smallChangeText = null;
    
    [Space]
    [SerializeField] private AnimatedWidget sunWidget;

    [Space]
    [SerializeField] private Transform leagueTitleContainer;
    [SerializeField] private AnimatedWidget leagueTitleWidget;
    [SerializeField] private TextMeshProUGUI leagueTitleText;

    [Header("Settings")]
    [SerializeField] private float starOnlyDelay = 0.7f;
    [SerializeField] private float starAfterPromotionDelay = 0.2f;
    [SerializeField] private float starCoinsDelay = 0.3f;
    [SerializeField] private float starSparkScale = 0.3f;
    [SerializeField] private float promotionSparkScale = 2f;
    [SerializeField] private float demotionSparkScale = 1.5f;

    private CompetitiveLeagueContainerWidget leagueWidgetContainer;

    public event Action OnContinue;

    public void Initialize(int previousTotalStars, int newTotalStars) {
        AbstractScreen<TopBarScreen>.Instance.Show();

        leagueAnimatedWidget.Hide(true);

        sunWidget.Hide(true);

        var oldStars = 0;
        // GetLeague also returns, through oldStars, how many stars the total leaves inside that
        // league.
        var league = Competitive.GetLeague(previousTotalStars, out oldStars);
        
        var newStars = 0;
        var newLeague = Competitive.GetLeague(newTotalStars, out newStars);

        TextMeshProHelper.SetLocalizedText(leagueTitleText, league.Title.Translation);
        leagueTitleWidget.Hide(true);
        leagueTitleWidget.Show(false);

        // Promotion is judged by total stars, so a league change with fewer stars runs as a
        // demotion.
        var isPromotion = newTotalStars > previousTotalStars;
        if (newTotalStars > previousTotalStars) {
            if (newLeague == league) {
                SetTitleText("competitive-promotion-star-earned", true);
            } else {
                SetTitleText("competitive-promotion-promote", true);
            }
        } else if (newTotalStars < previousTotalStars) {
            if (newLeague == league) {
                SetTitleText("competitive-promotion-star-lost", true);
            } else {
                SetTitleText("competitive-promotion-demote", true);
            }
        }
        else if (!newLeague.CanLoseStars) {
            SetTitleText("competitive-promotion-no-star-lost", false);
        } 
        else {
            SetTitleText("competitive-promotion-no-star-earned", false);
        }

        // Shown at once while the old league is built and the title is placed on its locator, then
        // hidden and shown again so the reveal plays.
        leagueAnimatedWidget.Show(true);
        leagueWidgetContainer.SetLeague(league, oldStars, false);
        GameObjectHelper.TakeOverPosition(leagueTitleContainer, leagueWidgetContainer.LeagueWidget.TitleLocator);

        leagueAnimatedWidget.Hide(true);
        leagueAnimatedWidget.Show(false);
        
        tapToContinueContainer.SetActive(false);

        // Takes the callback to run after the whole evolve animation; the "Promotion" animating
        // mark added here is removed only when the end half finishes.
        var startLeagueEvolution = new Action<Action>(onDone => {
            AnimatedWidget.AddAnimating("Promotion");

            Audio.PlaySound(isPromotion ? leaguePromotionSound : leagueDemotionSound);
            leagueWidgetContainer.LeagueWidget.PlayEvolveAnimationStart(() => {
                if (isPromotion) {
                    sunWidget.Show(false);
                    // Halfway through, the new league replaces the old one. A promotion shows it
                    // with no stars and brings up the sun; a demotion fills all but one star, e.g.
                    // 4 of 5.
                    leagueWidgetContainer.SetLeague(newLeague, 0, true);
                } else {
                    leagueWidgetContainer.SetLeague(newLeague, newLeague.StarCount - 1, true);
                }
                
                // The new league widget has its own title locator, so the title is moved and its
                // text replaced.
                GameObjectHelper.TakeOverPosition(leagueTitleContainer, leagueWidgetContainer.LeagueWidget.TitleLocator);
                TextMeshProHelper.SetLocalizedText(leagueTitleText, newLeague.Title.Translation);
                leagueTitleWidget.Hide(true);
                leagueTitleWidget.Show(false);
                
                var starSpark = ParticleCanvas.Play(promoteSparkPrefab, leagueWidgetContainer.LeagueWidget.SparkLocation.position);
                starSpark.transform.localScale = Vector3.one * (isPromotion ? promotionSparkScale : demotionSparkScale);
                
                leagueWidgetContainer.LeagueWidget.PlayEvolveAnimationEnd(() => {
                    AnimatedWidget.RemoveAnimating("Promotion");
                    onDone();
                }, isPromotion);
            }, isPromotion);
        });

        // A league demotion has already played the demotion sound, so the lost-star sound is
        // skipped in that case.
        var isLeagueDemotion = newLeague.LeagueIndex < league.LeagueIndex;
        var playStarObtain = new Action<float>(delay => {
            CoroutineHelper.Delay(delay, () => {
                // Sets the final count, replacing the 0 or StarCount - 1 shown halfway through an
                // evolve.
                leagueWidgetContainer.SetAchievedStars(newStars);
                tapToContinueContainer.SetActive(true);

                // Play sound + spark
                if (newTotalStars > previousTotalStars) {
                    // The gained star is the last achieved one: with newStars 3 this is index 2,
                    // the third star.
                    var starTransform = leagueWidgetContainer.GetStarTransform(newStars - 1);
                    
                    var starSpark = ParticleCanvas.Play(starSparkPrefab, starTransform.position);
                    starSpark.Initialize(Color.white);
                    starSpark.transform.localScale = Vector3.one * starSparkScale;
                    
                    Audio.PlaySound(gainStarSound);

                    // Coins fly from that star's position once starCoinsDelay has passed.
                    CoroutineHelper.Delay(starCoinsDelay, () => {
                        AbstractScreen<TopBarScreen>.Instance.TweenCoins(starTransform.position);
                    });
                } else if (newTotalStars < previousTotalStars && !isLeagueDemotion) {
                    Audio.PlaySound(loseStarSound);
                }
            });
        });

        // Within the same league, the stars change after starOnlyDelay. Otherwise they change
        // after the evolve animation plus starAfterPromotionDelay. Both paths tween the world
        // rank.
        if (newLeague == league) {
            sunWidget.Show(false);
            
            leagueWidgetContainer.LeagueWidget.LoadAndShowWorldRank(true);
            playStarObtain(starOnlyDelay);
        }
        else {
            startLeagueEvolution(() => {
                leagueWidgetContainer.LeagueWidget.LoadAndShowWorldRank(true);
                playStarObtain(starAfterPromotionDelay);
            });
        }
    }

    protected override void OnInitialize() {
        leagueWidgetContainer = Instantiate(leagueWidgetPrefab, leagueContainer);
    }

    protected override void OnShow() {
        gameObject.SetActive(true);
        // Subscribed on show and removed on hide, so repeated showings do not stack handlers.
        tapToContinueButton.OnClick += OnTapToContinue;
    }

    protected override void OnHide() {
        gameObject.SetActive(false);
        tapToContinueButton.OnClick -= OnTapToContinue;
    }

    private void OnTapToContinue() {
        if (OnContinue != null) OnContinue();
    }

    private void SetTitleText(string localizationKey, bool useBig) {
        bigChangeText.gameObject.SetActive(useBig);
        smallChangeText.gameObject.SetActive(!useBig);

        var translation = Localization.GetTranslation(localizationKey);
        // Both texts get the same translation, but only the one chosen by useBig is active.
        TextMeshProHelper.SetLocalizedText(bigChangeText, translation);
        TextMeshProHelper.SetLocalizedText(smallChangeText, translation);
    }
}

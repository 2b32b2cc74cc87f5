/*
 * Builds the row of avatars rewarded for reaching a league in the current competitive season. Each
 * avatar is marked as achieved or not against the player's best league this season, with arrows
 * between neighbours. Widgets and arrows are cloned from hidden templates on demand and pooled:
 * Destruct only hides them, and the next Construct reuses them by index. Clicks on any clone are
 * forwarded through OnAvatarClick, and the countdown to the season's end is refreshed every frame.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ProfileEditSeasonAvatarsWidget : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private ProfileEditSeasonAvatarWidget avatarWidgetTemplate = default;
    [SerializeField]
    private GameObject arrowTemplate = default;
    [Space]
    [SerializeField]
    private TextMeshProUGUI countdownText = default;

    /// <summary>
    /// Kept in step with arrows, because every new widget adds one arrow, so arrows[i] is the arrow
    /// after widget i.
    /// </summary>
    private readonly List<ProfileEditSeasonAvatarWidget> avatarWidgets = new List<ProfileEditSeasonAvatarWidget>();
    private readonly List<GameObject> arrows = new List<GameObject>();

    public Action<ProfileAvatar> OnAvatarClick;

    public void Initialize() {
        avatarWidgetTemplate.gameObject.SetActive(false);
        arrowTemplate.SetActive(false);
    }

    public void Construct() {
        var competitiveAvatars = new List<ProfileAvatar>();

        foreach (var avatar in ProfileAvatar.LoadAll()) {
            if (avatar.RewardRequirement.RequirementType != RewardRequirement.Type.CompetitiveHighestLeagueSeasonal) {
                continue;
            }

            if (!avatar.RewardRequirement.IsRewardForCurrentSeason()) {
                continue;
            }

            competitiveAvatars.Add(avatar);
        }

        // With no matching avatars, the widget's active state is left unchanged.
        if (competitiveAvatars.Count == 0) {
            return;
        }

        competitiveAvatars.Sort((x, y) => x.RewardRequirement.CompareTo(y.RewardRequirement));

        var highestSeasonStars = Persistence.GetCompetitiveSeasonHighestStars(Competitive.ServerDate);
        var highestSeasonLeague = Competitive.GetLeague(highestSeasonStars);

        for (int i = 0; i < competitiveAvatars.Count; i++) {
            var avatarWidget = GetOrCreateAvatar(i);
            avatarWidget.gameObject.SetActive(true);

            var isAchieved = competitiveAvatars[i].RewardRequirement.IsTargetLeagueAchieved(highestSeasonLeague);

            avatarWidget.Construct(competitiveAvatars[i], isAchieved);

            // Arrows sit between widgets: three avatars light widgets 0 to 2 and arrows 0 and 1,
            // leaving arrow 2 hidden.
            if (i > 0) {
                arrows[i - 1].SetActive(true);
            }
        }

        UpdateCountdownText();

        gameObject.SetActive(true);
    }

    public void Destruct() {
        // Hides pooled clones instead of destroying them, so GetOrCreateAvatar can reuse them.
        avatarWidgets.ForEach(x => {
            x.Destruct();
            x.gameObject.SetActive(false);
        });
        
        arrows.ForEach(x => {
            x.SetActive(false);
        });
        
        gameObject.SetActive(false);
    }

    public ProfileEditSeasonAvatarWidget GetOrCreateAvatar(int index) {
        // Clones until the requested index exists. For example, index 4 with two existing clones
        // creates three more, each with its own arrow and click hook.
        while (index >= avatarWidgets.Count) {
            var avatarWidget = Instantiate(avatarWidgetTemplate, avatarWidgetTemplate.transform.parent);
            avatarWidget.OnClick += OnAvatarClicked;
            avatarWidgets.Add(avatarWidget);
            
            arrows.Add(Instantiate(arrowTemplate, arrowTemplate.transform.parent));
        }

        return avatarWidgets[index];
    }

    private void Update() {
        UpdateCountdownText();
    }

    private void UpdateCountdownText() {
        var countdown = StringHelper.GetCountdownText((float)Competitive.TimeLeftForSeason.TotalSeconds);

        TextMeshProHelper.SetLocalizedText(countdownText, Localization.GetTranslation("profile-edit-competitive-season-rewards-ends-in", "countdown", countdown));
    }

    private void OnAvatarClicked(ProfileAvatar avatar) {
        OnAvatarClick?.Invoke(avatar);
    }
}

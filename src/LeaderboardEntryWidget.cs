/*
 * Fills one leaderboard row from an entry. Each value goes into every text or icon in its matching
 * list, and the local-user visuals are switched on or off.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntryWidget : MonoBehaviour
{
    #region Fields
    // References
    [Header("References")]
    [SerializeField]
    private List<GameObject> isLocalUserVisuals;
    [SerializeField]
    private List<GameObject> isNotLocalUserVisuals;
    [Space, SerializeField]
    private List<TextMeshProUGUI> rankTexts;

    [SerializeField]
    private List<LeaderboardPlaneIcon> planeIcons;
    [SerializeField]
    private List<TextMeshProUGUI> nameTexts;
    [SerializeField]
    private List<TextMeshProUGUI> durationTexts;
    [SerializeField]
    private List<TextMeshProUGUI> topPercentageTexts;
    #endregion //Fields
    #region Methods

    public void SetEntry(LeaderboardEntry entry)
    {
        // Exactly one of the two visual sets is active, depending on whether the entry is the
        // local user.
        isLocalUserVisuals.ForEach(x => x.SetActive(entry.IsLocalUser));
        isNotLocalUserVisuals.ForEach(x => x.SetActive(!entry.IsLocalUser));

        nameTexts.ForEach(x => TextMeshProHelper.SetLocalizedText(x, entry.UserName));
        rankTexts.ForEach(x => TextMeshProHelper.SetLocalizedText(x, entry.Rank.ToString()));

        // The percentage is inserted into the localized template under the "percentage" key,
        // formatted once and shared by all its texts.
        string localizedPercentage = Localization.GetTranslation("level-leaderboard-top-percent", "percentage", entry.RankPercentage);
        topPercentageTexts.ForEach(x => TextMeshProHelper.SetLocalizedText(x, localizedPercentage));

        // The time is formatted once with StringHelper and shared by every duration text.
        string timerText = StringHelper.GetTimerText(entry.TimeInSeconds, 3);
        durationTexts.ForEach(x => TextMeshProHelper.SetLocalizedText(x, timerText));

        planeIcons.ForEach(x => x.Set(entry.PlaneID, entry.PlaneSkinID));
    }
    #endregion //Methods
}

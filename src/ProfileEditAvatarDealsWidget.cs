/*
 * Lists the avatars from the current bundle that can still be bought, shows a countdown until the
 * bundle ends, and forwards purchase presses through OnAvatarBuy. Deal widgets are cloned from a
 * template and kept in two lists: active ones are shown and subscribed, while retired ones are
 * hidden and wait to be reused by CreateDeal. Each frame, Update recomputes the time left; once it
 * reaches zero the whole list is torn down and rebuilt, which picks up the current bundle and its
 * new end time.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ProfileEditAvatarDealsWidget : MonoBehaviour
{
    public Action<ProfileAvatar> OnAvatarBuy;

    [Header("References")]
    [SerializeField]
    ProfileEditAvatarDealWidget dealTemplate;

    [SerializeField]
    TextMeshProUGUI countdownText;

    /// <summary>
    /// The local end time of the bundle, fixed in Construct from the bundle's remaining seconds.
    /// </summary>
    DateTime dealOverDateTime;
    float secondsLeft;

    readonly List<ProfileEditAvatarDealWidget> activeDealWidgets = new List<ProfileEditAvatarDealWidget>();
    readonly List<ProfileEditAvatarDealWidget> retiredDealWidgets = new List<ProfileEditAvatarDealWidget>();

    public void UpdateStates()
    {
        activeDealWidgets.ForEach(x => x.UpdateState());
    }

    public void Construct()
    {
        ProfileAvatarBundle currentBundle = ProfileAvatarBundle.GetCurrentBundle();

        // Avatars that RewardHelper does not report as buyable get no deal widget.
        foreach (ProfileAvatar avatar in currentBundle.Avatars)
        {
            if (RewardHelper.IsBuyable(avatar))
                CreateDeal(avatar);
        }

        dealOverDateTime = DateTime.Now.AddSeconds(ProfileAvatarBundle.GetSecondsLeftInCurrentBundle());

        UpdateCountdownText();

        gameObject.SetActive(true);
    }

    public void Destruct()
    {
        foreach (ProfileEditAvatarDealWidget dealWidget in activeDealWidgets)
        {
            // Unsubscribing before retiring matters: CreateDeal subscribes again on reuse, and a
            // leftover handler would raise OnAvatarBuy twice for one press.
            dealWidget.OnBuy -= OnDealBuyClicked;
            dealWidget.Destruct();

            retiredDealWidgets.Add(dealWidget);
        }

        activeDealWidgets.Clear();

        gameObject.SetActive(false);
    }

    // =============================================================================
    // Monobehaviour
    // =============================================================================

    void Awake()
    {
        // The template is hidden so it never shows as a deal of its own; clones are placed under
        // its parent.
        dealTemplate.Destruct();
    }

    void Update()
    {
        // For example, an end time 90 seconds away yields 90; the value drops to zero or below
        // once the bundle has ended.
        secondsLeft = (float)dealOverDateTime.Subtract(DateTime.Now).TotalSeconds;

        if (secondsLeft > 0.0F)
        {
            UpdateCountdownText();
        }
        else
        {
            // The order matters: Destruct retires the current widgets so that Construct can reuse
            // them for the new bundle.
            Destruct();
            Construct();
        }
    }

    // =============================================================================
    // Private methods
    // =============================================================================

    void UpdateCountdownText()
    {
        string countdownString = StringHelper.GetCountdownText(secondsLeft);

        countdownText.text = Localization.GetTranslation("profile-edit-avatar-deals-ends-in",
            "countdown", countdownString);

        // The countdown text is hidden when no time remains.
        countdownText.gameObject.SetActive(secondsLeft > 0.0F);
    }

    ProfileEditAvatarDealWidget CreateDeal(ProfileAvatar avatar)
    {
        ProfileEditAvatarDealWidget dealWidget;

        // Retired widgets are reused first in, first out; a new clone is made only when none are
        // left.
        if (retiredDealWidgets.Count == 0)
        {
            dealWidget = Instantiate(dealTemplate, dealTemplate.transform.parent);
        }
        else
        {
            dealWidget = retiredDealWidgets[0];
            retiredDealWidgets.RemoveAt(0);
        }

        dealWidget.Construct(avatar);

        dealWidget.OnBuy += OnDealBuyClicked;

        activeDealWidgets.Add(dealWidget);

        return dealWidget;
    }

    void OnDealBuyClicked(ProfileAvatar avatar)
    {
        if (OnAvatarBuy != null)
            OnAvatarBuy(avatar);
    }
}

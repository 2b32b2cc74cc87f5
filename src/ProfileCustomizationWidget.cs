/*
 * Shows one avatar or title as a selectable customization entry and reports select, buy and
 * subscribe presses to its owner through events that pass the widget itself. One of the two public
 * Initialize overloads stores the reward and clears the other, then the private Initialize sets up
 * the fixed layout: avatar or title visuals, the hint text, and one of the buy, subscribe,
 * progress or lock containers. UpdateState refreshes the parts that can change: selection, locked
 * versus unlocked, the progress numbers and the new-reward marker. UpdateState can be called again
 * on its own after profile data changes, but it relies on Initialize having run first for the
 * reward and the hasProgress flag.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfileCustomizationWidget : MonoBehaviour
{
    public event Action<ProfileCustomizationWidget> OnSelect;
    public event Action<ProfileCustomizationWidget> OnBuy;
    public event Action<ProfileCustomizationWidget> OnSubscribe;

    /// <summary>
    /// Each public Initialize overload sets one of these and nulls the other; GetReward returns
    /// Avatar when it is set, else Title.
    /// </summary>
    public ProfileAvatar Avatar { get; private set; }
    public ProfileTitle Title { get; private set; }

    [Header("References")]
    [SerializeField]
    GameObject avatarVisuals;

    [SerializeField]
    GameObject titleVisuals;

    [Space, SerializeField]
    TextMeshProUGUI profileTitleText;

    [Space, SerializeField]
    Image profileAvatarImage;

    [Space, SerializeField]
    List<TextMeshProUGUI> hintTexts;

    [Space, SerializeField]
    GameObject unlockedContainer;

    [SerializeField]
    GameObject lockedContainer;

    [SerializeField]
    GameObject progressContainer;

    [SerializeField]
    GameObject lockContainer;

    [SerializeField]
    GameObject buyContainer;

    [SerializeField]
    GameObject subscribeContainer;

    [Space, SerializeField]
    AnimatedButton selectButton;

    [SerializeField]
    Transform progressBar;

    [SerializeField]
    TextMeshProUGUI progressText;

    [SerializeField]
    AnimatedButton buyButton;

    [SerializeField]
    TextMeshProUGUI priceText;

    [SerializeField]
    AnimatedButton subscribeButton;

    [Space, SerializeField]
    NewRewardWidget newRewardWidget;

    [Space, SerializeField]
    List<GameObject> selectedVisuals;

    [SerializeField]
    List<GameObject> unselectedVisuals;

    /// <summary>
    /// Set by the private Initialize when the reward's progress target is above 1; UpdateState
    /// fills the progress text and bar only when it is set.
    /// </summary>
    bool hasProgress;

    public void Initialize(ProfileAvatar avatar)
    {
        Avatar = avatar;
        Title = null;

        profileAvatarImage.sprite = Avatar.Thumbnail;

        Initialize();
        UpdateState();
    }

    public void Initialize(ProfileTitle title)
    {
        Title = title;
        Avatar = null;

        profileTitleText.SetLocalizedText(Title.Title.Translation);
        profileTitleText.color = title.Color;

        Initialize();
        UpdateState();
    }

    public void UpdateState()
    {
        bool isSelected = IsSelected();

        // The selected and unselected lists are toggled opposite each other, so only one set is
        // shown at a time.
        selectedVisuals.ForEach(x => x.SetActive(isSelected));
        unselectedVisuals.ForEach(x => x.SetActive(!isSelected));

        // ==============================================================================
        // Check if unlocked
        // ==============================================================================

        IReward reward = GetReward();
        bool unlocked = RewardHelper.IsUnlocked(reward);

        unlockedContainer.SetActive(unlocked);
        lockedContainer.SetActive(!unlocked);

        // Progress is drawn only for locked rewards whose requirement has a target above 1.
        if (!unlocked && hasProgress)
        {
            reward.RewardRequirement.GetProgress(out int progress, out int target);
            progressText.SetLocalizedText(progress + "/" + target);
            // The bar width is the completed fraction: progress 3 of target 10 gives an x scale of
            // 0.3. The float cast avoids integer division, which would give 0 here.
            progressBar.localScale = new Vector3((float)progress / target, 1.0F, 1.0F);
        }

        newRewardWidget.UpdateVisibility();
    }

    /// <summary>
    /// Only the avatar sprite is cleared; title text is left alone and is overwritten on the next
    /// Initialize.
    /// </summary>
    public void Deconstruct()
    {
        profileAvatarImage.sprite = null;
    }

    // =============================================================================
    // Monobehaviour
    // =============================================================================

    void Awake()
    {
        // Button hooks are made once in Awake and never removed, so a reused widget keeps them.
        selectButton.OnClick += OnSelectClicked;
        buyButton.OnClick += OnBuyClicked;
        subscribeButton.OnClick += OnSubscribeClicked;
    }

    // =============================================================================
    // Private methods
    // =============================================================================

    void OnSelectClicked()
    {
        // The null check skips the call when no listener is subscribed.
        if (OnSelect != null)
            OnSelect(this);
    }

    void OnBuyClicked()
    {
        if (OnBuy != null)
            OnBuy(this);
    }

    void OnSubscribeClicked()
    {
        if (OnSubscribe != null)
            OnSubscribe(this);
    }

    void Initialize()
    {
        avatarVisuals.SetActive(Avatar != null);
        titleVisuals.SetActive(Title != null);

        // ==============================================================================
        // New reward widget
        // ==============================================================================

        IReward reward = GetReward();

        // Clears any reward left from a previous Initialize so the marker tracks only this
        // widget's current reward.
        newRewardWidget.ClearRewards(false);
        newRewardWidget.AddReward(reward);

        // ==============================================================================
        // Hints
        // ==============================================================================

        hintTexts.ForEach(x => x.SetLocalizedText(RewardHelper.GetHint(reward)));

        // ==============================================================================
        // Check if buyable
        // ==============================================================================

        buyContainer.SetActive(false);
        // All four state containers are turned off first, so at most one of them ends up active
        // below.
        subscribeContainer.SetActive(false);
        progressContainer.SetActive(false);
        lockContainer.SetActive(false);

        // Order matters: a buyable reward shows its price first, subscription rewards come next,
        // and anything else is shown as progress or locked.
        if (RewardHelper.IsBuyable(reward))
        {
            buyContainer.SetActive(true);
            // The price is the requirement amount shortened by StringHelper.AbbreviateInt.
            priceText.SetLocalizedText(StringHelper.AbbreviateInt(reward.RewardRequirement.Amount));
        }
        else if (reward.RewardRequirement.IsRewardForSubscribing())
        {
            subscribeContainer.SetActive(true);
        }
        else
        {
            reward.RewardRequirement.GetProgress(out int progress, out int target);

            // A target of 1 has no in-between steps to show, so the lock is used instead; for
            // example, a target of 5 shows the progress container.
            if (target > 1)
            {
                progressContainer.SetActive(true);

                hasProgress = true;
            }
            else
            {
                lockContainer.SetActive(true);
            }
        }
    }

    bool IsSelected()
    {
        // && binds tighter than ||, so this is selected when the avatar key matches the profile's
        // avatar key, or the title key matches the profile's title key.
        return Avatar != null && Avatar.Key == LocalProfileData.Instance.AvatarKey ||
               Title != null && Title.Key == LocalProfileData.Instance.TitleKey;
    }

    IReward GetReward()
    {
        // The cast lets ?? combine the two reward types; Avatar wins when both are set.
        return (IReward)Avatar ?? Title;
    }
}

/*
 * Drives the profile edit screen, which has two tabs. The avatars tab is built from the season,
 * deals and inventory sub-widgets; the titles tab is a list of customization widgets cloned from a
 * template. The State field records which tab is built: ShowAvatars and ShowTitles return early
 * for the tab already shown, and otherwise tear down the previous one through Deconstruct before
 * building their own. Clicks from every sub-widget are turned into this screen's public select,
 * buy, subscribe and back events. Hiding the screen tears everything down and unloads the avatar
 * thumbnail textures the current profile does not use.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ProfileEditScreen : AbstractScreen<ProfileEditScreen>
{
    public event Action<ProfileAvatar> OnAvatarSelect;
    public event Action<ProfileTitle> OnTitleSelect;
    public event Action<ProfileAvatar> OnSeasonAvatarClick;
    public event Action<IReward> OnBuy;
    public event Action OnSubscribe;
    public event Action OnBack;

    [Header("References")]
    [SerializeField]
    AnimatedButton overlayButton;

    [SerializeField]
    GameObject avatarArrow;

    [SerializeField]
    GameObject titleArrow;

    [Space, SerializeField]
    ProfileCustomizationWidget customizationTemplate;

    [SerializeField]
    ProfileEditSeasonAvatarsWidget seasonAvatarsWidget;

    [SerializeField]
    ProfileEditAvatarDealsWidget avatarDealsWidget;

    [SerializeField]
    ProfileEditAvatarInventoryWidget avatarInventoryWidget;

    /// <summary>
    /// None is the default value of the field, so the first Deconstruct call does not return early
    /// and still tears down the sub-widgets.
    /// </summary>
    enum State
    {
        None,
        NotConstructed,
        ConstructedAvatars,
        ConstructedTitles
    };

    State state;

    /// <summary>
    /// Title widgets removed by Deconstruct are parked here, hidden under the screen, and
    /// InstantiateWidget hands them out again before it makes any new clone.
    /// </summary>
    readonly List<ProfileCustomizationWidget> retiredCustomizationWidgets = new List<ProfileCustomizationWidget>();
    readonly List<ProfileCustomizationWidget> customizationWidgets = new List<ProfileCustomizationWidget>();

    public void ShowAvatars()
    {
        if (state == State.ConstructedAvatars)
            return;

        Analytics.Service.DispatchUIScreenOpened(Analytics.ScreenCategory.PROFILE, Analytics.ScreenName.EDIT_AVATAR);

        // Deconstruct must run before the state is assigned, because it sets the state to
        // NotConstructed itself.
        Deconstruct();

        state = State.ConstructedAvatars;

        // Season avatars are built only for an authenticated player.
        if (Authentication.Service.IsAuthenticated())
            seasonAvatarsWidget.Construct();

        avatarDealsWidget.Construct();
        avatarInventoryWidget.Construct();

        SetActiveArrow(avatarArrow);
    }

    public void ShowTitles()
    {
        if (state == State.ConstructedTitles)
            return;

        Analytics.Service.DispatchUIScreenOpened(Analytics.ScreenCategory.PROFILE, Analytics.ScreenName.EDIT_TITLE);

        Deconstruct();

        state = State.ConstructedTitles;

        // The template is active only while the title widgets are being built, and is hidden again
        // afterwards so it never shows as an extra entry.
        customizationTemplate.gameObject.SetActive(true);

        // ==============================================================================
        // Setup titles
        // ==============================================================================

        foreach (ProfileTitle profileTitle in ProfileTitle.LoadAll())
        {
            // Titles whose GetShowable returns false are left out of the list.
            if (!profileTitle.GetShowable())
                continue;

            ProfileCustomizationWidget widget = InstantiateWidget();
            widget.Initialize(profileTitle);
        }

        // ==============================================================================
        // Disable template
        // ==============================================================================

        customizationTemplate.gameObject.SetActive(false);

        SetActiveArrow(titleArrow);
    }

    public void UpdateStates()
    {
        // With the avatars tab built, Deconstruct has already emptied the customization list, so
        // only the deals and inventory refresh.
        customizationWidgets.ForEach(x => x.UpdateState());

        avatarDealsWidget.UpdateStates();
        avatarInventoryWidget.UpdateStates();
    }

    // =============================================================================
    // Screen
    // =============================================================================

    protected override void OnInitialize()
    {
        // OnInitialize hooks the sub-widget events once; unlike the overlay button, they are not
        // removed in OnHide.
        customizationTemplate.gameObject.SetActive(false);

        seasonAvatarsWidget.Initialize();
        seasonAvatarsWidget.OnAvatarClick += OnSeasonAvatarClicked;

        avatarDealsWidget.OnAvatarBuy += OnAvatarBuyClicked;

        avatarInventoryWidget.OnAvatarClick += OnInventoryAvatarClicked;
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        // The overlay handler is added on show and removed on hide, so each show and hide pair
        // leaves no extra subscription.
        overlayButton.OnClick += OnOverlayClicked;
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);

        overlayButton.OnClick -= OnOverlayClicked;

        Deconstruct();

        // Unloads the thumbnail textures of every avatar except the one whose key matches the
        // local profile's avatar key.
        foreach (ProfileAvatar avatar in ProfileAvatar.LoadAll())
        {
            if (LocalProfileData.Instance.AvatarKey == avatar.Key)
                continue;

            Resources.UnloadAsset(avatar.Thumbnail.texture);
        }
    }

    // =============================================================================
    // Private methods
    // =============================================================================

    ProfileCustomizationWidget InstantiateWidget()
    {
        ProfileCustomizationWidget widget;

        if (retiredCustomizationWidgets.Count == 0)
        {
            widget = Instantiate(customizationTemplate, customizationTemplate.transform.parent);
        }
        else
        {
            widget = retiredCustomizationWidgets[0];

            // A reused widget is moved back beside the template and its transform is reset before
            // it is shown again.
            widget.transform.SetParent(customizationTemplate.transform.parent);
            widget.transform.Reset();

            retiredCustomizationWidgets.RemoveAt(0);
        }

        widget.gameObject.SetActive(true);

        // These subscriptions are removed in Deconstruct; without that, a reused widget would
        // raise each event twice.
        widget.OnSelect += OnWidgetSelect;
        widget.OnBuy += OnWidgetBuy;
        widget.OnSubscribe += OnWidgetSubscribe;

        customizationWidgets.Add(widget);

        return widget;
    }

    void Deconstruct()
    {
        // Skips the teardown when nothing is built, for example when the screen is hidden twice in
        // a row.
        if (state == State.NotConstructed)
            return;

        state = State.NotConstructed;

        foreach (ProfileCustomizationWidget widget in customizationWidgets)
        {
            widget.OnSelect -= OnWidgetSelect;
            widget.OnBuy -= OnWidgetBuy;
            widget.OnSubscribe -= OnWidgetSubscribe;

            widget.Deconstruct();

            // Parking retired widgets under the screen takes them out of the list's parent.
            widget.transform.SetParent(transform);
            widget.gameObject.SetActive(false);

            retiredCustomizationWidgets.Add(widget);
        }

        customizationWidgets.Clear();

        seasonAvatarsWidget.Destruct();
        avatarDealsWidget.Destruct();
        avatarInventoryWidget.Destruct();
    }

    void OnWidgetSelect(ProfileCustomizationWidget widget)
    {
        if (widget.Avatar != null)
        {
            if (OnAvatarSelect != null)
                OnAvatarSelect(widget.Avatar);
        }
        else if (widget.Title != null)
        {
            if (OnTitleSelect != null)
                OnTitleSelect(widget.Title);
        }
    }

    void OnWidgetBuy(ProfileCustomizationWidget widget)
    {
        if (OnBuy != null)
            OnBuy(widget.Avatar ?? (IReward)widget.Title);
    }

    void OnWidgetSubscribe(ProfileCustomizationWidget widget)
    {
        if (OnSubscribe != null)
            OnSubscribe();
    }

    void OnOverlayClicked()
    {
        if (OnBack != null)
            OnBack();
    }

    void OnSeasonAvatarClicked(ProfileAvatar avatar)
    {
        if (OnSeasonAvatarClick != null)
            OnSeasonAvatarClick(avatar);
    }

    void OnAvatarBuyClicked(ProfileAvatar avatar)
    {
        if (OnBuy != null)
            OnBuy(avatar);
    }

    void OnInventoryAvatarClicked(ProfileAvatar avatar)
    {
        if (OnAvatarSelect != null)
            OnAvatarSelect(avatar);
    }

    void SetActiveArrow(GameObject arrow)
    {
        // Only the arrow passed in stays on.
        avatarArrow.SetActive(arrow == avatarArrow);
        titleArrow.SetActive(arrow == titleArrow);
    }
}

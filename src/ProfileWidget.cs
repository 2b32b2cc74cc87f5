/*
 * Displays a profile's username, title, avatar and league miniature from an IProfileData, plus
 * optional new-reward markers. It can also offer three edit buttons, whose presses become the
 * OnAvatarEdit, OnUsernameEdit and OnTitleEdit events. SetProfile stores the data and the marker
 * flag, and UpdateWidgets redraws everything from them, so SetProfile must be called before
 * UpdateWidgets. The edit buttons may be left unassigned: when editAvatarButton is null, Awake and
 * SetEditable do nothing and the widget acts only as a display. PunchAvatar and PunchTitle play a
 * short scale bounce on the avatar and title containers.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfileWidget : MonoBehaviour
{
    /// <summary>
    /// Identifies which edit button SetEditMode highlights.
    /// </summary>
    public enum EditMode
    {
        Avatar,
        Username,
        Title
    }

    public event Action OnAvatarEdit;
    public event Action OnUsernameEdit;
    public event Action OnTitleEdit;

    [Header("References")]
    [SerializeField]
    TextMeshProUGUI usernameText;

    [SerializeField]
    TextMeshProUGUI titleText;

    [SerializeField]
    Image avatarImage;

    [SerializeField]
    Image leagueMiniatureImage;

    [Space, SerializeField]
    Transform avatarContainer;

    [SerializeField]
    Transform titleContainer;

    [Space, SerializeField]
    List<NewRewardWidget> newRewardWidgets;

    [SerializeField]
    ProfileWidgetEditButton editAvatarButton;

    [SerializeField]
    ProfileWidgetEditButton editUsernameButton;

    [SerializeField]
    ProfileWidgetEditButton editTitleButton;

    /// <summary>
    /// Set by SetProfile; UpdateWidgets reads every displayed value from it.
    /// </summary>
    IProfileData profileData;
    bool showNewRewardWidgets;

    public void SetProfile(IProfileData profileData, bool showNewRewardWidgets = false)
    {
        this.profileData = profileData;
        this.showNewRewardWidgets = showNewRewardWidgets;

        UpdateWidgets();
    }

    public void UpdateWidgets()
    {
        // ==============================================================================
        // Set username
        // ==============================================================================

        Color usernameColor = usernameText.color;

        // An empty or null username shows the registration placeholder at half opacity so it reads
        // as a hint rather than a real name. Only the alpha of the existing colour is changed, so
        // the hue set on the text stays.
        if (string.IsNullOrEmpty(profileData.Username))
        {
            usernameColor.a = 0.5F;
            usernameText.SetLocalizedText(Localization.GetTranslation("register-name-input-placeholder"));
        }
        else
        {
            usernameColor.a = 1F;
            usernameText.SetLocalizedText(profileData.Username);
        }

        usernameText.color = usernameColor;

        // ==============================================================================
        // Set avatar
        // ==============================================================================

        avatarImage.sprite = ProfileAvatar.Load(profileData.AvatarKey).Thumbnail;

        // ==============================================================================
        // Set title
        // ==============================================================================

        var profileTitle = ProfileTitle.Load(profileData.TitleKey);

        titleText.SetLocalizedText(profileTitle.Title.Translation);
        titleText.color = profileTitle.Color;

        // ==============================================================================
        // Set new rewards widget
        // ==============================================================================

        newRewardWidgets.ForEach(x => x.gameObject.SetActive(showNewRewardWidgets));

        if (showNewRewardWidgets)
            newRewardWidgets.ForEach(x => x.UpdateVisibility());

        // ==============================================================================
        // Set league miniature
        // ==============================================================================

        var league = Competitive.GetLeague(profileData.CompetitiveStars);
        leagueMiniatureImage.sprite = league.Thumbnail;
    }

    public void PunchAvatar()
    {
        // Stops any running punch without jumping it to its end. The scale is then reset to 1 so
        // that repeated punches don't start from a mid-bounce size and drift.
        avatarContainer.DOKill(false);

        avatarContainer.localScale = Vector3.one;
        // The scale is briefly pushed by 0.1 on each axis, over 0.1 seconds with 5 vibrations and
        // elasticity 1, and then returns to the starting scale.
        avatarContainer.DOPunchScale(Vector3.one * 0.1F, 0.1F, 5, 1F);
    }

    public void PunchTitle()
    {
        titleContainer.DOKill(false);

        titleContainer.localScale = Vector3.one;
        titleContainer.DOPunchScale(Vector3.one * 0.1F, 0.1F, 5, 1F);
    }

    public void SetEditable(bool editable)
    {
        // Checking only the avatar button treats all three edit buttons as present or absent
        // together.
        if (editAvatarButton == null)
            return;

        editAvatarButton.gameObject.SetActive(editable);
        editUsernameButton.gameObject.SetActive(editable);
        editTitleButton.gameObject.SetActive(editable);
    }

    public void SetEditMode(EditMode mode)
    {
        // Each button compares itself against the mode, so only the matching one is highlighted.
        editAvatarButton.SetHighlighted(mode == EditMode.Avatar);
        editUsernameButton.SetHighlighted(mode == EditMode.Username);
        editTitleButton.SetHighlighted(mode == EditMode.Title);
    }

    // =============================================================================
    // Monobehaviour
    // =============================================================================

    void Awake()
    {
        if (editAvatarButton == null)
            return;

        editAvatarButton.OnClick += OnAvatarEditClicked;
        editUsernameButton.OnClick += OnUsernameEditClicked;
        editTitleButton.OnClick += OnTitleEditClicked;

        // The edit buttons start hidden; a caller has to show them with SetEditable(true).
        SetEditable(false);
    }

    // =============================================================================
    // Private methods
    // =============================================================================

    void OnAvatarEditClicked()
    {
        if (OnAvatarEdit != null)
            OnAvatarEdit();
    }

    void OnUsernameEditClicked()
    {
        if (OnUsernameEdit != null)
            OnUsernameEdit();
    }

    void OnTitleEditClicked()
    {
        if (OnTitleEdit != null)
            OnTitleEdit();
    }
}

/*
 * Represents one owned avatar in the inventory list. It shows the avatar's thumbnail, marks
 * whether it is the avatar the local profile currently uses, and reports clicks with that avatar
 * through OnClick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using VeryGenericContainer;

public class ProfileEditAvatarWidget : ContainerItem<ProfileAvatar>
{
    public Action<ProfileAvatar> OnClick;

    [Header("References")]
    [SerializeField]
    Image avatarImage;

    [SerializeField]
    AnimatedButton button;

    [SerializeField]
    NewRewardWidget newRewardWidget;

    [Space, SerializeField]
    GameObject unselectedVisual;

    [SerializeField]
    GameObject selectedVisual;

    ProfileAvatar avatar;

    public override void OnSetup(ProfileAvatar avatar)
    {
        this.avatar = avatar;

        avatarImage.sprite = avatar.Thumbnail;

        // Selection is decided by comparing keys with the local profile's avatar key.
        bool  isSelected = avatar.Key == LocalProfileData.Instance.AvatarKey;

        unselectedVisual.SetActive(!isSelected);
        selectedVisual.SetActive(isSelected);

        // Only avatars that are not the current one get a click handler, so pressing the avatar
        // already in use raises nothing.
        if (isSelected == false)
        {
            button.OnClick += OnButtonClicked;
        }

        newRewardWidget.ClearRewards(false);
        newRewardWidget.AddReward(avatar, true);
    }

    public override void OnDispose()
    {
        avatar = null;

        avatarImage.sprite = null;

        // Removing a handler that was never added has no effect, so this line also works for the
        // selected avatar, which never subscribed.
        button.OnClick -= OnButtonClicked;

        newRewardWidget.ClearRewards(true);
    }

    // =============================================================================
    // Private methods
    // =============================================================================

    void OnButtonClicked()
    {
        if (OnClick != null)
            OnClick(avatar);
    }
}

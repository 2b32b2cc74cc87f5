/*
 * Shows the avatars the player owns as a pooled list of avatar widgets and relays a click on any
 * of them through OnAvatarClick. UpdateStates hands the owned avatars to the base PoolContainer.
 * Its OnItemAdded and OnItemDestroyed hooks attach and detach the click handler for each item.
 */
using System;
using VeryGenericContainer;

public class ProfileEditAvatarInventoryWidget : PoolContainer<ProfileEditAvatarWidget, ProfileAvatar>
{
    public Action<ProfileAvatar> OnAvatarClick;

    public void Construct()
    {
        gameObject.SetActive(true);
        UpdateStates();
    }

    public void Destruct()
    {
        gameObject.SetActive(false);
    }

    public void UpdateStates()
    {
        UpdateContainer(ProfileAvatar.GetOwnedAvatars());
    }

    // =============================================================================
    // Container
    // =============================================================================

    protected override void OnItemAdded(ProfileEditAvatarWidget item)
    {
        // Paired with the removal in OnItemDestroyed, so a reused item does not gain a second
        // handler.
        item.OnClick += OnAvatarClicked;
    }

    protected override void OnItemDestroyed(ProfileEditAvatarWidget item)
    {
        item.OnClick -= OnAvatarClicked;
    }

    // =============================================================================
    // Private methods
    // =============================================================================

    void OnAvatarClicked(ProfileAvatar avatar)
    {
        if (OnAvatarClick != null)
            OnAvatarClick(avatar);
    }
}

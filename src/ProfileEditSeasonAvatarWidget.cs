/*
 * Displays one seasonal avatar thumbnail in either a locked or an achieved look, and raises
 * OnClick with that avatar when its button is pressed. Construct fills it in, Destruct drops the
 * sprite, and Awake wires the button once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProfileEditSeasonAvatarWidget : MonoBehaviour {
    [Header("References")]
    [SerializeField]
    private Image avatarImage = default;
    [SerializeField]
    private GameObject lockedVisual = default;
    [SerializeField]
    private GameObject achievedVisual = default;
    [SerializeField]
    private AnimatedButton button = default;

    private ProfileAvatar avatar;

    public event Action<ProfileAvatar> OnClick;

    public void Construct(ProfileAvatar avatar, bool isAchieved) {
        this.avatar = avatar;
        avatarImage.sprite = avatar.Thumbnail;
        lockedVisual.SetActive(!isAchieved);
        achievedVisual.SetActive(isAchieved);
    }

    public void Destruct() {
        avatarImage.sprite = null;
    }

    private void Awake() {
        button.OnClick += OnButtonClicked;
    }

    private void OnButtonClicked() {
        // Sends whichever avatar the last Construct call stored.
        OnClick?.Invoke(avatar);
    }
}

/*
 * Hosts one ProfileWidget, created at init, and moves it between a default and an edit locator
 * with tweens. Hiding is deferred to LateUpdate through hideNextFrame, and an OnShow in the same
 * frame clears the flag and cancels it. Clicks on the avatar and title buttons are raised as
 * OnClick with an Element. The widget's edit events are forwarded as this screen's own events.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class ProfileScreen : AbstractScreen<ProfileScreen>
{
    #region Enums

    public enum State
    {
        Default,
        Edit,
    }

    public enum Element
    {
        Avatar,
        Title,
    }

    #endregion

    #region Events

    public event Action<Element> OnClick;

    public event Action OnAvatarEdit;

    public event Action OnUsernameEdit;

    public event Action OnTitleEdit;

    #endregion

    #region Exposed

    [Header("Resources")]
    [SerializeField] private ProfileWidget profileWidgetPrefab;

    [Header("References")]
    [SerializeField] private Transform defaultLocator;
    [SerializeField] private Transform editLocator;

    [Space]
    [SerializeField] private AnimatedButton avatarButton;
    [SerializeField] private AnimatedButton titleButton;

    [Header("Settings")]
    [SerializeField] private float tweenDuration;

    #endregion

    #region Accessors

    public ProfileWidget ProfileWidget { get; private set; }

    #endregion

    #region Fields

    private State state;

    private bool hideNextFrame;

    #endregion

    #region Methods Public

    public void UpdateWidgets()
    {
        ProfileWidget.SetProfile(LocalProfileData.Instance, true);
    }

    public void SetState(State newState)
    {
        // Repeating the current state does nothing, so the tweens are not restarted.
        if (state == newState) return;

        state = newState;
        Transform destination = defaultLocator;
        switch (newState)
        {
            case State.Default:
                ProfileWidget.SetEditable(false);
                break;

            case State.Edit:
                // The widget becomes editable only after a 0.3s delay, while it is moving to the
                // edit locator.
                CoroutineHelper.Delay(0.3f, () =>
                {
                    ProfileWidget.SetEditable(true);
                }, true, true);

                destination = editLocator;
                break;
        }

        ProfileWidget.transform.DOKill();
        // SetParent keeps the world position by default, so the tweens below carry the widget from
        // where it was to the new locator's origin and scale.
        ProfileWidget.transform.SetParent(destination);
        ProfileWidget.transform.DOLocalMove(Vector3.zero, tweenDuration).SetEase(Ease.InOutSine);
        ProfileWidget.transform.DOScale(Vector3.one, tweenDuration).SetEase(Ease.InOutSine);
    }

    #endregion

    #region Main

    protected override void OnInitialize()
    {
        ProfileWidget = Instantiate(profileWidgetPrefab, defaultLocator);
        ProfileWidget.OnAvatarEdit += OnAvatarEditClicked;
        ProfileWidget.OnUsernameEdit += OnUsernameEditClicked;
        ProfileWidget.OnTitleEdit += OnTitleEditClicked;
        ProfileWidget.SetProfile(LocalProfileData.Instance, true);
    }

    protected override void OnShow()
    {
        hideNextFrame = false;

        // Still active means a hide is pending and the earlier subscriptions are in place.
        // Returning here avoids subscribing twice and keeps the current state and position.
        if (gameObject.activeSelf) return;

        gameObject.SetActive(true);

        ProfileWidget.transform.DOKill();
        ProfileWidget.transform.SetParent(defaultLocator);
        GameObjectHelper.Reset(ProfileWidget.transform);
        // Set directly rather than through SetState, so no tween runs.
        state = State.Default;

        ProfileWidget.UpdateWidgets();

        avatarButton.OnClick += OnAvatarClicked;
        titleButton.OnClick += OnTitleClicked;
    }

    protected override void OnHide()
    {
        hideNextFrame = true;
    }

    private void LateUpdate()
    {
        // LateUpdate runs only while the object is active. It performs the deferred deactivation
        // and removes the button handlers added in OnShow.
        if (!hideNextFrame) return;

        hideNextFrame = false;
        gameObject.SetActive(false);

        avatarButton.OnClick -= OnAvatarClicked;
        titleButton.OnClick -= OnTitleClicked;
    }

    #endregion

    #region Event Handling

    private void OnAvatarClicked()
    {
        OnClick?.Invoke(Element.Avatar);
    }


    private void OnTitleClicked()
    {
        OnClick?.Invoke(Element.Title);
    }

    private void OnAvatarEditClicked()
    {
        OnAvatarEdit?.Invoke();
    }

    private void OnUsernameEditClicked()
    {
        OnUsernameEdit?.Invoke();
    }

    private void OnTitleEditClicked()
    {
        OnTitleEdit?.Invoke();
    }
    #endregion
}

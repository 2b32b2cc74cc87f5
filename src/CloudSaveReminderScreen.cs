/*
 * Offers to connect cloud saving or skip, raising OnConnect or OnSkip; the button handlers are
 * attached only while the screen is shown. Showing it also marks the SeenCloudSaveReminder quest
 * complete.
 */
using System;
using UnityEngine;

public class CloudSaveReminderScreen : AbstractScreen<CloudSaveReminderScreen>
{
#region Inspector

    [SerializeField]
    private AnimatedButton connectButton = null;

    [SerializeField]
    private AnimatedButton skipButton = null;

#endregion

#region Public Events

    public event Action OnConnect;

    public event Action OnSkip;

#endregion

#region Unity Callbacks

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        connectButton.OnClick += OnConnectClicked;
        skipButton.OnClick += OnSkipClicked;

        // Completed at show time, so the reminder counts as seen even if the player picks neither
        // option.
        Persistence.CompleteQuest(Quest.SeenCloudSaveReminder);
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);

        connectButton.OnClick -= OnConnectClicked;
        skipButton.OnClick -= OnSkipClicked;
    }

#endregion

#region Private Methods

    private void OnConnectClicked()
    {
        OnConnect?.Invoke();
    }

    private void OnSkipClicked()
    {
        OnSkip?.Invoke();
    }

#endregion
}

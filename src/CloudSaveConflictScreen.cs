/*
 * Lets the player choose between the cloud save and the local save when CloudSave raises
 * OnConflict. A conflict fills one widget with the cloud metadata and the other with metadata
 * generated from local data, stores the caller's callback and shows the screen. Choosing local
 * uploads through SaveToCloud and reports true; choosing cloud loads and reports the load result.
 * Either way the callback is cleared once used, and again on hide.
 */
using System;
using UnityEngine;

public class CloudSaveConflictScreen : AbstractScreen<CloudSaveConflictScreen>
{
#region Inspector

    [SerializeField]
    private CloudSaveConflictSaveWidget cloudSaveWidget = null;

    [SerializeField]
    private CloudSaveConflictSaveWidget localSaveWidget = null;

#endregion

#region Private Fields

    /// <summary>
    /// Set per conflict and invoked at most once by the click handlers before being nulled.
    /// </summary>
    private Action<bool> onDoneCallback;

#endregion

#region Unity Callbacks

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        // Handlers are added on show and removed on hide, so repeated shows do not stack
        // subscriptions.
        cloudSaveWidget.OnClicked += OnUseCloudClicked;
        localSaveWidget.OnClicked += OnUseLocalClicked;
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);

        onDoneCallback = null;

        cloudSaveWidget.OnClicked -= OnUseCloudClicked;
        localSaveWidget.OnClicked -= OnUseLocalClicked;
    }

    protected override void Awake()
    {
        base.Awake();

        // Subscribed from Awake until OnDestroy, so conflicts reach this screen even while it is
        // hidden.
        CloudSave.OnConflict += OnConflict;
    }

    private void OnDestroy()
    {
        CloudSave.OnConflict -= OnConflict;
    }

#endregion

#region Private Methods

    private void OnConflict(SaveObject.Meta metadata, Action<bool> onDoneCallback)
    {
        cloudSaveWidget.Setup(metadata);
        localSaveWidget.Setup(Persistence.GenerateSaveObjectMetadata());

        this.onDoneCallback = onDoneCallback;

        Show(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.CLOUD_SAVE_CONFLICT);
    }

    private void OnUseLocalClicked()
    {
        CloudSave.SaveToCloud();
        // Choosing the local save always reports true to the caller.
        onDoneCallback(true);
        onDoneCallback = null;

        Hide(false);
    }

    private void OnUseCloudClicked()
    {
        // The cloud handler is detached at once, so further taps while the load is under way do
        // not start another load; the local button remains subscribed.
        cloudSaveWidget.OnClicked -= OnUseCloudClicked;
        CloudSave.LoadFromCloud(OnLoadedFromCloud);
    }

    private void OnLoadedFromCloud(bool isSuccess)
    {
        // The load result is passed straight to the caller.
        onDoneCallback(isSuccess);
        onDoneCallback = null;

        Hide(false);
    }

#endregion
}

/*
 * Reconciles the local save with a GameSparks cloud save through LogEventRequest events.
 * Initialize starts a coroutine that waits for Authentication's first connect attempt and, if
 * authenticated, synchronises. Synchronise fetches cloud metadata and compares its timestamp to
 * the local one. Equal timestamps upload the local save, and any other outcome is handed to the
 * OnConflict hook. SaveToCloud merges repeated requests into one pending delayed upload through
 * isCloudSavePlanned. Sync, upload and load all stop early when the service reports cloud save as
 * disabled.
 */
using System;
using System.Collections;
using UnityEngine;
using GameSparks.Core;
using GameSparks.Api.Responses;
using GameSparks.Api.Requests;

using GSResponse = GameSparks.Core.GSData;

public static class CloudSave
{
    // properties
    public static bool IsSynchronizeTried { get; private set; }
    public static bool IsConflictResolved { get; private set; }

    // private variables
    private static bool isCloudSavePlanned = false;

    // methods
    public static void Initialize()
    {
        // CoroutineHelper runs the wait loop; Initialize returns immediately.
        CoroutineHelper.Start(WaitForAuthentication());
    }

    // coroutines
    private static IEnumerator WaitForAuthentication()
    {
        while (!Authentication.IsInitializedTried) yield return null;

        // Authentication.Service is safe to read here because IsInitializedTried is set only after
        // the service was assigned.
        if (Authentication.Service.IsAuthenticated())
        {
            // isSuccess is ignored, so the flags are set and notifications rescheduled whenever
            // Synchronise calls back, even on failure. A conflict only calls back if the
            // OnConflict handler invokes the callback.
            Synchronise((isSuccess) =>
            {
                IsSynchronizeTried = true;
                IsConflictResolved = true;
                LocalNotificationManager.Reschedule();
            });
        }
        else
        {
            IsSynchronizeTried = true;
            IsConflictResolved = true;
            Debug.Log("CloudSave: Not synchronizing cloud save because we are not authenticated");
        }
    }

    public static void Synchronise(Action<bool> onDoneCallback)
    {
        Debug.Log("CloudSave: Synchronise called");
        if (!Authentication.Service.IsCloudSaveEnabled)
        {
            Debug.Log("CloudSave: Synchronise canceled because we are not connected to Facebook");
            // This callback runs synchronously, before Synchronise returns; every other path calls
            // back later from a response.
            onDoneCallback(false);
            return;
        }

        Debug.Log("CloudSave: Synchronising");

        new LogEventRequest().SetEventKey("GET_SAVE_METADATA")
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    Debug.LogError("CloudSave: Synchronising threw errors: " + response.Errors);
                    onDoneCallback(false);
                    return;
                }

                // A missing or null metadata entry is treated as no cloud save: the local one is
                // uploaded and sync reports success, so the caller stays connected for the upload.
                if (!response.ScriptData.ContainsKey("metadata") || response.ScriptData.GetGSData("metadata") == null)
                {
                    Debug.LogError("CloudSave: Could not find \"metadata\" key in cloud save response, forcing a save to the cloud");
                    SaveToCloud();
                    onDoneCallback(true);
                    return;
                }

                // The metadata GSData is converted back to JSON and parsed with JsonUtility into
                // SaveObject.Meta.
                SaveObject.Meta cloudMeta = JsonUtility.FromJson<SaveObject.Meta>(response.ScriptData.GetGSData("metadata").JSON);

                // Both sides are converted to UTC before the equality test, but the greater and
                // less tests below compare raw ticks. So the final else is reached when ticks
                // match but the Kind values differ, because the UTC conversion then makes them
                // unequal.
                if (cloudMeta.TimestampDateTime.ToUniversalTime() == Persistence.Timestamp.ToUniversalTime())
                {
                    Debug.Log("CloudSave: IS SYNCHRONIZED");
                    // Matching timestamps still trigger an upload, which stamps a fresh local
                    // timestamp.
                    SaveToCloud();
                    onDoneCallback(true);
                }
                else if (cloudMeta.TimestampDateTime > Persistence.Timestamp)
                {
                    Debug.Log("CloudSave: CLOUD SAVE IS NEWER");
                    // Only the OnConflict handler can call onDoneCallback from here; the default
                    // handler never does.
                    OnConflict(cloudMeta, onDoneCallback);
                }
                else if (cloudMeta.TimestampDateTime < Persistence.Timestamp)
                {
                    Debug.Log("CloudSave: LOCAL SAVE IS NEWER");

                    OnConflict(cloudMeta, onDoneCallback);
                }
                else
                {
                    Debug.LogError("CloudSave: Rare state? this should not happen");
                    OnConflict(cloudMeta, onDoneCallback);
                }
            });
    }

    public static void SaveToCloud(float delay = 0)
    {
        Debug.Log("CloudSave: Planned cloud save in " + delay + " seconds");
        // Only the first request while one is pending is scheduled, and later delays are ignored.
        // Example: SaveToCloud(5) followed a second later by SaveToCloud(0) gives one upload, at
        // about 5 seconds.
        if (!isCloudSavePlanned)
        {
            isCloudSavePlanned = true;
            CoroutineHelper.Delay(delay, ActualSaveToCloud);
        }
    }

    private static void ActualSaveToCloud()
    {
        // The flag is cleared before the enabled check, so a later SaveToCloud can schedule again
        // even if this upload is skipped.
        isCloudSavePlanned = false;
        Debug.Log("CloudSave: Save to cloud");
        if (!Authentication.Service.IsCloudSaveEnabled)
        {
            Debug.Log("CloudSave: Won't save to cloud because we are not authenticated with Facebook");
            return;
        }

        DateTime utcNow = DateTime.UtcNow;
        // Subtracts the whole milliseconds, so 12:00:00.750 becomes 12:00:00.000. Ticks finer than
        // a millisecond are not removed.
        DateTime roundedToSecond = utcNow.AddMilliseconds(-utcNow.Millisecond);
        // The timestamp is written before GenerateSaveObject runs, so the save built from
        // Persistence can carry it. Synchronise compares this value against the cloud metadata.
        Persistence.Timestamp = roundedToSecond;

        SaveObject saveObject = Persistence.GenerateSaveObject();

        string json = JsonUtility.ToJson(saveObject);
        GSRequestData logEventData = new GSRequestData(json);

        new LogEventRequest().SetEventKey("SET_SAVE").SetEventAttribute("SAVE", logEventData)
            .Send((response) =>
            {
                if (response.HasErrors)
                {
                    Debug.LogError("CloudSave: Saved to cloud contained errors: " + response.Errors.JSON);
                }
                else
                {
                    Debug.Log("CloudSave: Saved to cloud:");
                    Debug.Log(saveObject);
                }
            });

        Debug.Log(logEventData.JSON);
    }

    public static void LoadFromCloud(Action<bool> onDone)
    {
        Debug.Log("CloudSave: Load from cloud");
        if (!Authentication.Service.IsCloudSaveEnabled)
        {
            Debug.Log("CloudSave: Won't load from cloud because we are not authenticated with Facebook");
            // Returns without invoking onDone, so a caller waiting on it gets no callback when
            // cloud save is disabled.
            return;
        }

        new LogEventRequest().SetEventKey("GET_SAVE").Send((response) =>
        {
            if (response.HasErrors)
            {
                Debug.LogError("CloudSave: Load from cloud failed with error message: " + response.Errors);
                onDone(false);
                return;
            }
            
            GSResponse scriptResponse = response.ScriptData;
            // Expects a "save" entry in the script data. It is parsed the same way as the metadata
            // in Synchronise.
            SaveObject saveObject = JsonUtility.FromJson<SaveObject>(response.ScriptData.GetGSData("save").JSON);
            
            // The cloud save is loaded before the emptiness check, so an empty save is applied
            // locally too and then triggers an upload.
            Persistence.LoadSaveObject(saveObject);

            Debug.Log("CloudSave: Loaded from cloud:");
            Debug.Log(saveObject);

            if (saveObject.IsEmpty())
            {
                Debug.Log("CloudSave: Downloaded SaveObject from cloud is empty; forcing initial save to the cloud");
                SaveToCloud();
            }

            onDone(true);
        });
    }

    /// <summary>
    /// A replaceable hook that receives the cloud metadata and Synchronise's done callback.
    /// Assigning it decides how conflicts resolve and whether the caller is ever notified.
    /// </summary>
    public static Action<SaveObject.Meta, Action<bool>> OnConflict = (meta, callback) => { };
}

/*
 * A lazily created singleton MonoBehaviour that relays Unity pause, focus and quit events to
 * analytics and to optional Action fields. The first read of Instance creates its GameObject.
 * Pause and focus both go through UpdateGameFocus, which drops events that don't change the state.
 */
using System;
using UnityEngine;

public class GameEventListener : MonoBehaviour
{
    // properties
    public static GameEventListener Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject eventListener = new GameObject("Game Event Listener");
                instance = eventListener.AddComponent<GameEventListener>();
            }

            return instance;
        }
    }

    // public variables
    public Action OnGameEnded;
    public Action<bool> OnGameFocusChanged;

    // private variables
    private static GameEventListener instance;
    /// <summary>
    /// Starts true, so a first focus-gained event is treated as no change and not dispatched.
    /// </summary>
    private bool isGameFocussed = true;

    // MonoBehaviour methods
    private void OnApplicationPause(bool pause)
    {
        // Pausing counts as losing focus. When a pause and a focus loss arrive with the same
        // state, only one of them is dispatched.
        UpdateGameFocus(!pause);
    }

    private void OnApplicationFocus(bool focus)
    {
        UpdateGameFocus(focus);
    }

    private void UpdateGameFocus(bool focus)
    {
        if (isGameFocussed == focus)
        {
            return;
        }

        isGameFocussed = focus;

        Analytics.Service.DispatchGameFocusChanged(focus);
        if(OnGameFocusChanged != null)
        {
            OnGameFocusChanged.Invoke(isGameFocussed);
        }
    }

    private void OnApplicationQuit()
    {
        // Analytics is told before subscribers, and OnGameEnded is optional.
        Analytics.Service.DispatchGameEnded();
        if(OnGameEnded != null)
        {
            OnGameEnded.Invoke();
        }
    }
}

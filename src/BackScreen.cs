/*
 * Keeps a stack of back actions: the Escape key or the on-screen button pops the most recently
 * added action and runs it. The button is meant to be visible while at least one action is
 * registered and no suppress id is held. Every hide request only sets hideNextFrame, and
 * LateUpdate turns it into one animated hide, during which isHiding is true. AddListener, OnShow
 * and Suppress all read or reset these two flags, so their order within a frame decides whether
 * the button ends up shown or hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackScreen : AbstractScreen<BackScreen>
{
#region Inspector

    [SerializeField]
    private AnimatedButton backButton = null;

#endregion

#region Private Fields

    /// <summary>
    /// Used as a stack: the last action added is the first one GoBack runs.
    /// </summary>
    private readonly List<Action> layeredCallbacks = new List<Action>();
    /// <summary>
    /// AddDistinct keeps each id once, so suppressing with the same id twice needs only one
    /// Unsuppress to undo it.
    /// </summary>
    private readonly List<string> suppressIds = new List<string>();
    /// <summary>
    /// Several requests in one frame collapse into a single hide, because LateUpdate consumes the
    /// flag once.
    /// </summary>
    private bool hideNextFrame;
    private bool isHiding;

#endregion

#region Public Properties

    public bool IsSuppressed => suppressIds.Count > 0;

#endregion

#region Public Methods

    /// <summary>
    /// The first listener makes the button visible and cancels any pending hide, unless the
    /// button is suppressed; then Unsuppress shows it.
    /// </summary>
    public void AddListener(Action onBack)
    {
        layeredCallbacks.Add(onBack);
        if (layeredCallbacks.Count == 1 && !IsSuppressed)
        {
            // A hide under way is cut short, so Show replays the button's show instead of
            // returning early while the hide goes on to deactivate it.
            if (isHiding)
            {
                gameObject.SetActive(false);
                IsShowing = false;
            }
            hideNextFrame = false;
            isHiding = false;
            Show();
        }
    }

    public void RemoveListener(Action onBack)
    {
        layeredCallbacks.Remove(onBack);
        // A hide is scheduled only when the last action goes; if a hide is already under way
        // nothing more is needed.
        if (layeredCallbacks.Count == 0 && !isHiding)
        {
            hideNextFrame = true;
        }
    }

    public void Suppress(string suppressId)
    {
        int prevCount = suppressIds.Count;
        suppressIds.AddDistinct(suppressId);
        int newCount = suppressIds.Count;

        // Only the change from zero ids to one hides the button; a second distinct id changes
        // nothing visible.
        if (!isHiding && prevCount == 0 && newCount == 1)
        {
            hideNextFrame = true;
        }
    }

    public void Unsuppress(string suppressId)
    {
        int prevCount = suppressIds.Count;
        suppressIds.Remove(suppressId);
        int newCount = suppressIds.Count;

        // With ids "a" and "b", removing "a" leaves one id and the button stays hidden; removing
        // "b" then shows it, but only if actions are waiting.
        if (prevCount > 0 && newCount == 0 && layeredCallbacks.Count > 0)
        {
            Show();
        }
    }

#endregion

#region Unity Callbacks

    protected override void OnInitialize()
    {
        backButton.OnClick += OnBackButtonClicked;
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);
        hideNextFrame = false;
        isHiding = false;
    }

    protected override void OnHide()
    {
        // Hiding goes through the same deferred path as RemoveListener and Suppress instead of
        // animating at once.
        hideNextFrame = true;
    }


    protected override void Update()
    {
        base.Update();

        // Escape is ignored while AnimatedWidget.IsAnimating is true.
        if (Input.GetKeyDown(KeyCode.Escape) && !AnimatedWidget.IsAnimating)
        {
            GoBack();
        }
    }

#endregion

#region Private Methods

    private void OnBackButtonClicked()
    {
        GoBack();
    }

    private void GoBack()
    {
        // Null entries are dropped first, so a null is never invoked; if only nulls were left, the
        // press does nothing.
        layeredCallbacks.RemoveAll((x) => x == null);
        if (layeredCallbacks.Count == 0)
        {
            return;
        }

        Action lastCallback = layeredCallbacks.GetLast();
        // The action is removed before it runs, so it can register a new action without that one
        // being popped. Popping here does not go through RemoveListener, so emptying the stack
        // this way schedules no hide.
        layeredCallbacks.RemoveAt(layeredCallbacks.Count - 1);
        lastCallback();
    }

    private void LateUpdate()
    {
        // LateUpdate runs after every Update in the frame, so all hide requests made during the
        // frame are applied together here.
        if (hideNextFrame)
        {
            hideNextFrame = false;
            isHiding = true;
            DeactivateAfterAnimatedHide();
        }
    }

#endregion
}

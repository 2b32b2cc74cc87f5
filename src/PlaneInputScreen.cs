/*
 * Turns keyboard keys, gamepad axes and on-screen HoldButtons into a steering value, a
 * throttle-held flag and two events, and controls how the gameplay buttons look. Each Update polls
 * acceleration, then steering, then bombing. Touch presses of the throttle and bomb buttons arrive
 * separately, through HoldButton.OnDown handlers subscribed in OnInitialize. Button size, spacing,
 * padding and opacity are read from Persistence and applied to the grids each time the screen is
 * shown. The bomb event is never raised while Time.timeScale is 0.
 */
using System;
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>The control screen shown during gameplay.</summary>
public class PlaneInputScreen : AbstractScreen<PlaneInputScreen>
{
    #region Events
    /// <summary>
    /// Raised once per press, either from the drop bomb HoldButton or from an extinguish key or
    /// "Bomb" button going down in HandleBombingInput.
    /// </summary>
    public event Action OnDropBomb;
    /// <summary>
    /// Raised on the frame the throttle becomes held, either by the throttle HoldButton handler or
    /// by the polled edge in HandleAccelerationInput.
    /// </summary>
    public event Action OnThrottleDown;
    #endregion

    #region Customization constants
    /// <summary>
    /// Each group gives a default and its MIN and MAX bounds for a button setting.
    /// UpdatePositionsAndSizes reads the matching values from Persistence: size becomes the square
    /// cell size, spacing the vertical grid spacing, offset the left and right padding, and
    /// position the bottom padding.
    /// </summary>
    public const int BUTTON_SIZE_DEFAULT = 225;
    public const int BUTTON_SIZE_MIN = 150;
    public const int BUTTON_SIZE_MAX = 350;
    public const int BUTTON_SPACING_DEFAULT = 30;
    public const int BUTTON_SPACING_MIN = 10;
    public const int BUTTON_SPACING_MAX = 180;
    public const int BUTTON_OFFSET_DEFAULT = 33;
    public const int BUTTON_OFFSET_MIN = 5;
    public const int BUTTON_OFFSET_MAX = 150;
    public const int BUTTON_POSITION_DEFAULT = 30;
    public const int BUTTON_POSITION_MIN = 0; // Rendered height of the buttons from the bottom
    public const int BUTTON_POSITION_MAX = 400;
    /// <summary>
    /// This 1..100 range matches the InverseLerp(1, 100, ...) in UpdatePositionsAndSizes. A value
    /// of 1 gives alpha 0, 100 gives alpha 1, and 50 gives 49/99, about 0.49.
    /// </summary>
    public const int BUTTON_TRANSPARENCY_DEFAULT = 100;
    public const int BUTTON_TRANSPARENCY_MIN = 1;
    public const int BUTTON_TRANSPARENCY_MAX = 100;
    #endregion

    #region Inspector
    [Header("Canvas Groups")]
    [SerializeField] private CanvasGroup steeringButtonsCanvasGroup;
    [SerializeField] private CanvasGroup dropBombButtonCanvasGroup;
    [SerializeField] private CanvasGroup throttleButtonCanvasGroup;

    [Header("Keyboard Input")]
    [SerializeField] private List<KeyCode> accelerateKey;
    [SerializeField] private List<KeyCode> extinguishKey;
    [SerializeField] private List<KeyCode> pullUpKey;
    [SerializeField] private List<KeyCode> pullDownKey;

    [Header("Touch Input")]
    [SerializeField] private HoldButton throttleButton;
    [SerializeField] private DropBombButton dropBombButton;
    [SerializeField] private HoldButton pullUpButton;
    [SerializeField] private HoldButton pullDownButton;
    [SerializeField] private HoldButton pullUpInversed;
    [SerializeField] private HoldButton pullDownInversed;

    [Header("Button Highlights")]
    [SerializeField] private ControlButtonHighlight throttleHighlight;
    [SerializeField] private ControlButtonHighlight dropBombHighlight;
    [SerializeField] private List<ControlButtonHighlight> pullUpHighlights;
    [SerializeField] private List<ControlButtonHighlight> pullDownHighlights;

    [Header("Steering Buttons Container")]
    [SerializeField] private GameObject defaultButtons;
    [SerializeField] private GameObject inversedButtons;

    [Header("Customization")]
    [SerializeField] private List<GridLayoutGroup> buttonGrids;
    [SerializeField] private CanvasGroup allButtonsCanvasGroup;

    [Header("Other References")]
    [SerializeField] private CanvasGroup overlay;

    [Header("Hint Locators")]
    [SerializeField] private List<Transform> diveHintLocators;
    [SerializeField] private List<Transform> pullUpHintLocators;
    [SerializeField] private Transform accelerateHintLocator;
    [SerializeField] private Transform bombHintLocator;
    #endregion

    #region Properties
    public float SteeringValue
    {
        get
        {
            // Returns 0 while the screen's GameObject is inactive. Otherwise the raw value's sign
            // is flipped unless inverse steering is on. For example, a held pull-up key stores 1,
            // which reads as -1 by default and as 1 with inverse steering.
            return gameObject.activeSelf ? (Persistence.InverseSteeringEnabled ? 1f : -1f) * steeringValue : 0f;
        }
    }

    public bool IsHoldingThrottle
    {
        get
        {
            // True if any source is held: the throttle button, an accelerate key, the "Accelerate"
            // button or a positive "Accelerate" axis. An inactive screen always reports false.
            return gameObject.activeSelf && (throttleButton.IsDown || InputHelper.QueryAnyKeyState(accelerateKey, KeyState.Hold) || Input.GetButton("Accelerate") || Input.GetAxis("Accelerate") > 0f);
        }
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Zeroes steering and initializes the bomb button, which subscribes to the plane's water tank.
    /// It then instantly shows every control group and clears all highlights.
    /// </summary>
    public void Initialize()
    {
        // Reset state
        steeringValue = 0f;

        // Initialize sub-elements
        dropBombButton.Initialize();

        // Reset seen animtions
        SetSteeringButtonsVisible(true, true);
        SetDropBombButtonVisible(true, true);
        SetThrottleButtonVisible(true, true);
        HideHighlights();
    }

    public void SetSteeringButtonsVisible(bool show, bool instant)
    {
        SetCanvasGroupVisible(steeringButtonsCanvasGroup, show, instant);
    }

    public void SetDropBombButtonVisible(bool show, bool instant)
    {
        SetCanvasGroupVisible(dropBombButtonCanvasGroup, show, instant);
    }

    public void SetThrottleButtonVisible(bool show, bool instant)
    {
        SetCanvasGroupVisible(throttleButtonCanvasGroup, show, instant);
    }

    /// <summary>
    /// Any running overlay fade is killed first, so a new call overrides the old one. The animated
    /// path takes half a second and, unlike the button groups, never changes the active state.
    /// </summary>
    public void SetOverlayVisible(bool show, bool instant)
    {
        // Kill tweens
        overlay.DOKill();

        // Run tween
        if (instant)
        {
            overlay.alpha = (show) ? 1f : 0f;
        }
        else
        {
            overlay.DOFade((show) ? 1f : 0f, .5f);
        }
    }

    /// <summary>
    /// With hideOthers, every highlight is cleared first and then only this one is set.
    /// </summary>
    public void SetThrottleHighlight(bool highlight, bool hideOthers = false)
    {
        if (hideOthers)
        {
            HideHighlights();
        }
        throttleHighlight.Highlight = highlight;
    }

    public void SetDropBombHighlight(bool highlight, bool hideOthers = false)
    {
        if (hideOthers)
        {
            HideHighlights();
        }
        dropBombHighlight.Highlight = highlight;
    }

    public void SetPullUpHighlight(bool highlight, bool hideOthers = false)
    {
        if (hideOthers)
        {
            HideHighlights();
        }
        foreach (var highlight_ in pullDownHighlights)
        {
            highlight_.Highlight = highlight;
        }
    }

    public void SetPullDownHighlight(bool highlight, bool hideOthers = false)
    {
        if (hideOthers)
        {
            HideHighlights();
        }
        foreach (var highlight_ in pullUpHighlights)
        {
            highlight_.Highlight = highlight;
        }
    }

    public void HideHighlights()
    {
        // Each setter is called with hideOthers false, so this does not call itself again.
        SetThrottleHighlight(false);
        SetDropBombHighlight(false);
        SetPullUpHighlight(false);
        SetPullDownHighlight(false);
    }

    public void UpdatePositionsAndSizes()
    {
        // Update buttons
        foreach (var grid in buttonGrids)
        {
            // Vector2.up zeroes the x component, so spacing is applied vertically only.
            grid.cellSize = Vector2.one * Persistence.GameButtonSize;
            grid.spacing = Vector2.up * Persistence.GameButtonSpacing;
            grid.padding = new RectOffset(Persistence.GameButtonOffset, Persistence.GameButtonOffset, 0, Persistence.GameButtonPosition);
        }

        // Update opacity
        allButtonsCanvasGroup.alpha = Mathf.InverseLerp(1, 100, Persistence.GameButtonTransparency);

        // Update sub-elements (it's 0 in pause menu)
        if (Time.timeScale > 0)
        {
            // Snaps the fill and bomb icons back to their rest layout, reloading the bomb icon
            // instantly when the tank has ammo.
            dropBombButton.ResetPositions();
        }
    }

    public Vector3 GetDiveHintPosition()
    {
        // List.Find returns null when no locator is active in the hierarchy, and the method then
        // falls back to Vector3.zero.
        var locator = diveHintLocators.Find(x => x.gameObject.activeInHierarchy);
        return locator == null ? Vector3.zero : locator.position;
    }

    public Vector3 GetPullUpHintPosition()
    {
        var locator = pullUpHintLocators.Find(x => x.gameObject.activeInHierarchy);
        return locator == null ? Vector3.zero : locator.position;
    }

    public Vector3 GetAccelerateHintPosition()
    {
        return accelerateHintLocator.position;
    }

    public Vector3 GetFlushHintPosition()
    {
        return bombHintLocator.position;
    }
    #endregion

    /// <summary>
    /// Raw steering in -1..1, before SteeringValue applies its sign. It is rewritten every Update.
    /// </summary>
    private float steeringValue;
    /// <summary>
    /// The previous frame's IsHoldingThrottle result, used to detect the change from not held to
    /// held.
    /// </summary>
    private bool wasAccelerating;

    #region Event handlers
    /// <summary>
    /// Only the down half of these HoldButtons is listened to. Holding is read through IsDown
    /// instead.
    /// </summary>
    protected override void OnInitialize()
    {
        dropBombButton.HoldButton.OnDown += OnDropButtonDown;
        throttleButton.OnDown += OnThrottleButtonDown;
    }

    protected override void OnShow()
    {
        // Activating the GameObject makes SteeringValue and IsHoldingThrottle report input again,
        // since both return neutral values while it is inactive.
        gameObject.SetActive(true);

        // Ensure steering button group sides are correct
        inversedButtons.SetActive(Persistence.InverseSteeringEnabled);
        defaultButtons.SetActive(!Persistence.InverseSteeringEnabled);

        // Refresh UI
        UpdatePositionsAndSizes();
    }

    protected override void OnHide()
    {
        // Once inactive, Update no longer polls input.
        gameObject.SetActive(false);
    }
    #endregion

    #region Unity lifecycle
    protected override void Update()
    {
        // base.Update runs first, then the three input handlers in a fixed order each frame.
        base.Update();

        // Process input state
        HandleAccelerationInput();
        HandleSteeringInput();
        HandleBombingInput();
    }
    #endregion

    #region Helper methods
    private void OnDropButtonDown()
    {
        // Touch bomb presses during a pause are discarded, not deferred.
        if (Time.timeScale == 0)
        {
            return;
        }

        OnDropBomb?.Invoke();
    }

    private void OnThrottleButtonDown()
    {
        if (Time.timeScale == 0)
        {
            return;
        }

        OnThrottleDown?.Invoke();
    }

    private void SetCanvasGroupVisible(CanvasGroup element, bool show, bool instant)
    {
        // interactable and blocksRaycasts switch immediately, so a group that is fading out stops
        // taking touches before its fade ends.
        var opacity = show ? 1f : 0f;

        // Kill any tweens
        element.DOKill();

        // Update interactiveness state - do it here instead of onComplete and it will avoid issues with the order of operations that onInitialize causes
        element.interactable = show;
        element.blocksRaycasts = show;

        // Run tween
        if (instant)
        {
            element.alpha = opacity;
            if (show)
            {
                element.gameObject.SetActive(true);
            }
        }
        else
        {
            // The GameObject is toggled after an animated fade; an instant show activates it and
            // an instant hide leaves the active state alone.
            element.DOFade(opacity, 1f).OnComplete(() =>
            {
                // Update active state
                element.gameObject.SetActive(show);
            });
        }
    }

    private void HandleAccelerationInput()
    {
        // Trigger down state
        var isAccelerating = IsHoldingThrottle;
        // Fires only on the transition from not held to held; touch presses while time runs are
        // raised by OnThrottleButtonDown instead.
        if (isAccelerating && !wasAccelerating && (!throttleButton.IsDown || Time.timeScale == 0))
        {
            OnThrottleDown?.Invoke();
        }

        // Update state
        wasAccelerating = isAccelerating;
    }

    private void HandleBombingInput()
    {
        // Only trigger if there are listeners
        if (OnDropBomb == null)
        {
            // Without listeners, the keys are not even queried. This check also keeps the direct
            // OnDropBomb() call below from hitting null.
            return;
        }

        // Trigger on down
        if (InputHelper.QueryAnyKeyState(extinguishKey, KeyState.Down) || Input.GetButtonDown("Bomb"))
        {
            // Keyboard and gamepad bomb input is ignored while paused, like the touch path.
            if (Time.timeScale == 0)
            {
                return;
            }

            OnDropBomb();
        }
    }

    private void HandleSteeringInput()
    {
        // Down
        if (InputHelper.QueryAnyKeyState(pullUpKey, KeyState.Hold))
        {
            // Keys take priority over touch and axes. A held pull-up key wins even if a pull-down
            // key or button is also held, and stores 1.
            steeringValue = 1f;
            return;
        }

        // Up
        if (InputHelper.QueryAnyKeyState(pullDownKey, KeyState.Hold))
        {
            steeringValue = -1f;
            return;
        }

        // Touch
        if (pullUpButton.IsDown || pullDownInversed.IsDown)
        {
            // Touch is checked next, with the default and inversed layouts mapped to the same raw
            // values.
            steeringValue = 1f;
        }
        else if (pullDownButton.IsDown || pullUpInversed.IsDown)
        {
            steeringValue = -1f;
        }
        else
        {
            // With no key or button held, the two axes are summed and clamped. For example, Steer
            // 0.8 plus SteerX 0.5 gives 1.3, which is clamped to 1.
            steeringValue = Mathf.Clamp(Input.GetAxis("Steer") + Input.GetAxis("SteerX"), -1f, 1f);
        }
    }
    #endregion
}

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;

/// <summary>
/// Water-bomb button: moves the fill level with the tank's bomb progress, sways the wave sprites,
/// and animates the bomb and arrow icons for reload, drop and plane loops.
/// </summary>
public class DropBombButton : MonoBehaviour
{
    // NOTE: This button does not have an AnimationButtonMediator because it works differently than all buttons. It shows a cooldown animation after an interaction, before being available again.

    #region Inspector
    [Header("General References")]
    [SerializeField] private HoldButton holdButton;
    [SerializeField] private WaterBombAmmoWidget waterBombAmmoWidget;

    [Header("Waves")]
    [SerializeField] private List<Transform> waterWaveFills;
    [SerializeField] private float waveAmplitude;
    [SerializeField] private float waveSpeed;
    [SerializeField] private float waveDelay;

    [Header("Fill")]
    [SerializeField] private Transform fillContainer;
    [SerializeField] private Transform fillBottomLocator;
    [SerializeField] private Transform fillTopLocator;
    [SerializeField] private Image fillImageFront;
    [SerializeField] private Image fillImageEdge;
    [SerializeField] private Image fillImageBack;

    [Header("Icons")]
    [SerializeField] private Image bombIcon;
    [SerializeField] private Image arrowIcon;
    [SerializeField] private Image emptyIcon;

    [Header("Icon Locators")]
    [SerializeField] private Transform bombReloadLocator;
    [SerializeField] private Transform bombArrowContainer;
    [SerializeField] private Transform bombIdleLocator;
    [SerializeField] private Transform bombDropLocator;
    [SerializeField] private Transform arrowIdleLocator;
    [SerializeField] private Transform arrowDropLocator;
    #endregion

    #region Unity lifecycle
    private void Awake()
    {
        Theme.OnCurrentChange += OnThemeChanged;
        UpdateFillColors();
    }

    private void OnDestroy()
    {
        Theme.OnCurrentChange -= OnThemeChanged;
    }

    private void Update()
    {
        // Skips fill and wave updates while paused, so the button holds still during a pause.
        if (Time.timeScale == 0)
        {
            return;
        }

        // Calculate progress
        var progress = 0f;
        // With no tank the fill sits at the bottom locator, because progress stays 0.
        if (waterTank != null)
        {
            progress = EasingHelper.EaseOutSine(waterTank.FillBombProgress);
        }

        // Position fill level
        var fromY = fillBottomLocator.localPosition;
        var toY = fillTopLocator.localPosition;
        // Progress eases out, so the fill rises fast at first and slows near the top; at raw
        // progress 0.5 the fill is about 71% of the way up.
        fillContainer.localPosition = Vector3.Lerp(fromY, toY, progress);

        // Move waves
        MoveWaterFills();
    }
    #endregion

    private WaterTank waterTank;
    private bool isDroppingBomb;

    public HoldButton HoldButton
    {
        get
        {
            return holdButton;
        }
    }

    #region Public methods
    public void Initialize()
    {
        // Initialize widget
        waterBombAmmoWidget.Initialize();

        // Register callbacks
        if (PlaneController.Instance != null)
        {
            // Removing before adding keeps the loop handler to one subscription when Initialize
            // runs more than once.
            PlaneController.Instance.OnLoop -= OnPlaneLooping;
            PlaneController.Instance.OnLoop += OnPlaneLooping;

            waterTank = PlaneController.Instance.WaterTank;
            if (waterTank != null)
            {
                // These subscriptions have no matching removal, so each Initialize call adds
                // another handler to the tank.
                waterTank.OnBombGain += OnBombGained;
                waterTank.OnBombDrop += OnBombDropped;
            }
        }

        // Reset positions and animations
        ResetPositions();

        // Reset state
        isDroppingBomb = false;
    }

    public void ResetPositions()
    {
        // Fill position
        fillContainer.localPosition = fillBottomLocator.localPosition;

        // Kill any tweens
        bombArrowContainer.DOKill();

        // Reset arrow rotation
        bombArrowContainer.localRotation = Quaternion.identity;

        // Kill any tweens
        bombIcon.transform.DOKill();

        // Position bomb
        bombIcon.transform.position = bombReloadLocator.transform.position;

        // Reset rotation
        bombIcon.transform.rotation = Quaternion.identity;

        // Kill any tweens
        arrowIcon.transform.DOKill();

        // Add arrow to idle locator
        arrowIcon.transform.SetParent(arrowIdleLocator);
        // Clears the local offset left from the drop locator before the arrow is hidden at scale
        // zero.
        arrowIcon.transform.Reset();

        // Position at idle
        arrowIcon.transform.localScale = Vector3.zero;

        // Kill any tweens
        emptyIcon.DOKill();

        // Set alpha to 1
        emptyIcon.SetAlpha(1f);

        // Kill any tweens
        emptyIcon.transform.DOKill();
        emptyIcon.transform.localScale = Vector3.one;

        // If there is ammo, hide the empty icon and show the bomb
        if (waterTank != null && waterTank.AmmoCount > 0)
        {
            // The empty icon alpha is set to 0
            emptyIcon.DOKill();
            // A zero-length fade hides the empty icon at once; the alpha of 1 set above only
            // counts when there is no ammo.
            emptyIcon.DOFade(0f, 0f);

            // Kill any tweens
            emptyIcon.transform.DOKill();

            // Update state
            PlayReloadSequence(true);
        }
    }
    #endregion

    #region Animation methods
    /// <summary>
    /// Runs on every bomb gained, but only the first bomb after empty plays the reload; later gains
    /// leave the bomb icon where it is.
    /// </summary>
    private void OnBombGained()
    {
        // Only reload if this is a 0->1 transition
        if (waterTank.AmmoCount == 1)
        {
            // Hide the empty icon
            emptyIcon.DOKill();
            emptyIcon.DOFade(0f, .1f);

            // Kill any tweens
            emptyIcon.transform.DOKill();

            // The reload tween places the bomb icon, so this assumes the previous drop animation
            // has already finished.
            PlayReloadSequence(false);
        }
    }

    /// <summary>
    /// Moves the bomb and arrow from their idle spots into the drop locators, then reloads or shows
    /// the empty icon, depending on the ammo left.
    /// </summary>
    private void OnBombDropped(WaterBomb waterBomb)
    {
        // Disable flag
        isDroppingBomb = false;

        // Set flag to true after 1 frame (that's how the previous code was acting...)
        CoroutineHelper.DelayFrame(() => isDroppingBomb = true);

        // Kill any tweens
        bombIcon.transform.DOKill();

        // Position bomb
        bombIcon.transform.position = bombIdleLocator.position;

        // Position at drop locator
        bombIcon.transform.SetParent(bombDropLocator);

        // Reset rotation
        bombIcon.transform.rotation = Quaternion.identity;

        // Tween
        bombIcon.transform.DOLocalMove(Vector3.zero, .2f).SetEase(Ease.InSine).OnUpdate(() =>
        {
            // Set rotation
            bombIcon.transform.localRotation = Quaternion.identity;
        })
        .OnComplete(() => {

            // Reset flag
            isDroppingBomb = false;

            // If any left, reload. otherwise, show empty icon
            if (waterTank.AmmoCount > 0)
            {
                // Reads the ammo count when the 0.2 s tween ends, so bombs gained during the drop
                // are included.
                PlayReloadSequence();
            }
            else
            {
                // Kill any tweens
                emptyIcon.DOKill();
                emptyIcon.SetAlpha(1f);

                // Kill any tweens
                emptyIcon.transform.DOKill();
                // The empty icon pops in from scale zero with an overshoot ease.
                emptyIcon.transform.localScale = Vector3.zero;
                emptyIcon.transform.DOScale(1f, .2f).SetEase(Ease.OutBack);
            }
        });

        // Kill any tweens
        arrowIcon.transform.DOKill();

        // Position arrow
        arrowIcon.transform.position = arrowIdleLocator.position;

        // Position at drop locator
        arrowIcon.transform.SetParent(arrowDropLocator);

        // Position at idle
        arrowIcon.transform.localScale = Vector3.one;

        // Tween
        arrowIcon.transform.DOLocalMove(Vector3.zero, .2f).SetEase(Ease.InSine);
    }

    /// <summary>
    /// Spins the arrow container one full turn over 0.9 s each time the plane loops.
    /// </summary>
    private void OnPlaneLooping()
    {
        // Play arrow animation
        bombArrowContainer.DOKill();
        bombArrowContainer.localRotation = Quaternion.identity;

        // Tweens a float angle rather than the rotation, because a rotation from 0° to 360° is no
        // change and would not spin.
        var getter = new DOGetter<float>(() => bombArrowContainer.localEulerAngles.z);
        var setter = new DOSetter<float>((angle) =>
        {
            // Stop animation if we're dropping
            if (isDroppingBomb)
            {
                // While a bomb is falling, the angle keeps advancing but is not applied, so the
                // arrow holds still.
                return;
            }

            // Update rotation manually
            bombArrowContainer.localRotation = Quaternion.Euler(0f, 0f, angle);
        });

        // SetTarget lets DOKill on the container stop this tween.
        DOTween.To(getter, setter, 360f, .9f).SetTarget(bombArrowContainer).SetEase(Ease.OutSine).OnUpdate(() =>
        {
            // Set rotation
            bombIcon.transform.rotation = Quaternion.identity;
        })
        .OnComplete(() =>
        {
            // Kill any tweens
            bombArrowContainer.DOKill();
            bombArrowContainer.localRotation = Quaternion.identity;
        });
    }

    private void OnThemeChanged()
    {
        UpdateFillColors();
    }

    /// <summary>
    /// Moves the bomb icon from the reload locator to the idle locator and scales the arrow in;
    /// when instant, every duration and delay becomes zero.
    /// </summary>
    private void PlayReloadSequence(bool instant = false) // if instant, there is no delay to avoid coroutine delay
    {
        // Mutiply
        var multiplier = instant ? 0f : 1f;

        // Kill any tweens
        bombIcon.transform.DOKill();

        // Position at reload locator
        bombIcon.transform.SetParent(bombReloadLocator);
        bombIcon.transform.localPosition = Vector3.zero;

        // Reset rotation
        bombIcon.transform.rotation = Quaternion.identity;

        // Tween this shit, because the iOS animation messes it up :(
        var progress = 0f;
        var getter = new DOGetter<float>(() => progress);
        var setter = new DOSetter<float>((newProgress) =>
        {
            progress = newProgress;
            // Lerps the world position by hand each step instead of tweening the transform.
            bombIcon.transform.position = Vector3.Lerp(bombReloadLocator.position, bombIdleLocator.position, progress);
            bombIcon.transform.localRotation = Quaternion.identity;
        });

        DOTween.To(getter, setter, 1f, .3f * multiplier).SetTarget(bombIcon.transform).OnComplete(() => 
        {
            // Position at idle
            bombIcon.transform.SetParent(bombIdleLocator);
            // Reparenting keeps the world pose, so Reset is needed to snap the icon onto the idle
            // locator.
            bombIcon.transform.Reset();

            // Ensure final rotation
            bombIcon.transform.rotation = Quaternion.identity;
        });

        // Kill any tweens
        arrowIcon.transform.DOKill();

        // Position at arrow idle
        arrowIcon.transform.SetParent(arrowIdleLocator);
        arrowIcon.transform.Reset();

        // Position at idle
        arrowIcon.transform.localScale = Vector3.zero;

        // Tween delayed
        arrowIcon.transform.DOScale(1f, .2f * multiplier).SetEase(Ease.OutBack).SetDelay(.1f * multiplier);
    }
    #endregion

    #region Helper methods
    private void UpdateFillColors()
    {
        fillImageBack.color = Theme.CurrentTheme.BombButtonTopColor;
        fillImageEdge.color = Theme.CurrentTheme.BombButtonEdgeColor;
        fillImageFront.color = Theme.CurrentTheme.BombButtonFillColor;
    }

    /// <summary>
    /// Uses the level clock instead of tweens, so the waves keep moving for the whole level.
    /// </summary>
    private void MoveWaterFills() // Waves move across the whole game, not just the time we're controlling the bomb, that's why we're not using Tweens...
    {
        var index = 0;
        foreach (var fill in waterWaveFills)
        {
            // Calculate the positon
            var positionX = fill.localPosition;
            // Each fill is offset in phase by waveDelay times its index, so neighbouring waves
            // sway out of step.
            positionX.x = Mathf.Sin(waveSpeed * Time.timeSinceLevelLoad + waveDelay * index) * waveAmplitude;

            // Update the transform
            fill.localPosition = positionX;

            index++;
        }
    }
    #endregion
}

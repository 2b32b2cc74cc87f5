/*
 * Makes a button blink while Highlight is true. Update adds unscaled frame time and, each time
 * more than BLINK_DURATION has built up, flips between the default visual and the highlight
 * visuals. The button falls back to the default visual when highlighting is switched on or off and
 * on every frame while the game's time scale is zero.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Highlights own object if requested
/// </summary>
public class ControlButtonHighlight : MonoBehaviour
{
    private const float BLINK_DURATION = 0.20f;

    [Header("References")]
    [SerializeField] private GameObject defaultVisual;
    [SerializeField] private List<GameObject> highlightVisuals;
    
    private bool isHighlighting;
    private float timeSinceLastBlink;
    private bool isBlinked;

    public bool Highlight
    {
        get => isHighlighting;
        set
        {
            // Setting the same value again does nothing, so a caller that sets Highlight to true
            // every frame does not keep resetting the timer.
            if (isHighlighting == value)
            {
                return;
            }

            isHighlighting = value;
            if (isHighlighting)
            {
                // Starting from zero means the first flip comes a full BLINK_DURATION after
                // highlighting is switched on.
                timeSinceLastBlink = 0;
            }
            // The default visual is shown in both directions, so turning highlighting off never
            // leaves the highlight visuals on.
            SetBlink(false);
        }
    }

    private void Awake()
    {
        SetBlink(false);
    }

    private void Update()
    {
        if (!isHighlighting)
        {
            return;
        }

        if (Time.timeScale == 0)
        {
            SetBlink(false);
            return;
        }

        // Unscaled time keeps the blink rate the same under any non-zero time scale.
        timeSinceLastBlink += Time.unscaledDeltaTime;
        if (timeSinceLastBlink > BLINK_DURATION)
        {
            // Subtracting keeps the overshoot: a value of 0.25 becomes 0.05, which counts toward
            // the next flip.
            timeSinceLastBlink -= BLINK_DURATION;

            // don't wait twice if lagged
            timeSinceLastBlink = Mathf.Max(timeSinceLastBlink, -BLINK_DURATION);

            SetBlink(!isBlinked);
        }
    }

    /// <summary>
    /// Sets both groups of objects and isBlinked together. Update reads isBlinked to decide the
    /// next flip, so it must stay in step with what is shown.
    /// </summary>
    private void SetBlink(bool blink)
    {
        isBlinked = blink;

        defaultVisual.SetActive(!blink);
        highlightVisuals.ForEach(x => x.SetActive(blink));
    }
}

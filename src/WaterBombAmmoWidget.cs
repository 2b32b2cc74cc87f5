using UnityEngine;
using TMPro;
using System.Collections;

/// <summary>
/// Shows the bomb count and pulses its scale whenever the count changes.
/// </summary>
public class WaterBombAmmoWidget : MonoBehaviour
{
    #region Constants
    private const float PULSE_DURATION = .1f;
    private const float PULSE_AMPLITUDE = .1f;
    #endregion

    #region Inspector
    [SerializeField] private CustomEase pulseEase;
    [SerializeField] private TextMeshProUGUI text;
    #endregion

    private WaterTank waterTank;

    #region Public methods
    public void Initialize()
    {
        // Register callbacks
        if (PlaneController.Instance != null)
        {
            // Handlers are never removed, so each Initialize call adds another pair.
            waterTank = PlaneController.Instance.WaterTank;
            if (waterTank != null)
            {
                waterTank.OnBombGain += OnBombGained;
                waterTank.OnBombDrop += OnBombDropped;
            }
        }

        // Reset animations
        StopCoroutine("Pulse");

        // Update text
        text.SetLocalizedText("0");
    }
    #endregion

    #region Helper methods
    private void OnBombGained()
    {
        UpdateCounter();
    }

    private void OnBombDropped(WaterBomb waterBomb)
    {
        UpdateCounter();
    }

    private void UpdateCounter()
    {
        text.SetLocalizedText((waterTank.AmmoCount).ToString());

        // Don't play animation if GameObject is not active
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Ensure no weird inconsistencies. We're using coroutines instead of DOTween because of iOS bug with multiple tweens on the same transform...
        StopCoroutine("Pulse");
        StartCoroutine("Pulse");
    }
    #endregion

    #region Coroutines
    private IEnumerator Pulse()
    {
        var timeInPulse = 0f;
        // Lasts about 0.1 s; with a frame time of 1/60 s that is about 6 frames.
        while (timeInPulse < PULSE_DURATION)
        {
            // Update time
            timeInPulse += Time.deltaTime;

            // Calculate progress
            var progress = timeInPulse / PULSE_DURATION;
            var easedState = EasingHelper.EaseCustom(pulseEase, progress);

            // Update scale directly
            transform.localScale = Vector3.one + PULSE_AMPLITUDE * (2 * Vector3.one * easedState - Vector3.one);
            yield return new WaitForEndOfFrame();
        }
        // Restores scale 1, since the last frame can overshoot the duration.
        transform.localScale = Vector3.one;
    }
    #endregion
}

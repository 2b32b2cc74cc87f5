/*
 * Shows how far one mission slot has progressed. It animates the count text and the bar from the
 * last value shown to the slot's current progress, then plays an effect and a sound when the
 * mission is complete. When nothing has changed and the mission is not complete, the widget stays
 * hidden.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class MissionProgressWidget : MonoBehaviour
{
    [Header("Resources")]
    [SerializeField] private SparkEffect completeEffectPrefab;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Animation", typeof(AudioSource))] 
    private AudioSource progressCompleteSound;
    
    [Header("References")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI progressText;
    [SerializeField] private Transform progressBar;
    [SerializeField] private Transform completeEffectLocator;

    [Header("Settings")]
    [SerializeField] private float progressDelay;
    [SerializeField] private float progressDuration;
    
    private MissionSlot slot;
    /// <summary>
    /// The progress value this widget last finished showing. Comparing it with slot.Progress
    /// decides whether UpdateState animates.
    /// </summary>
    private int previousProgress;

    #region GameFramework

    public void Initialize(MissionSlot slot)
    {
        this.slot = slot;
        previousProgress = slot.Progress;
        // The first refresh is instant, so a new widget shows the current progress without
        // animating from zero.
        UpdateState(true);

        // Any mission change triggers an instant refresh, so a replaced mission snaps to its own
        // progress instead of animating from the old mission's count.
        slot.OnMissionChanged += OnMissionChanged;
    }
    
    public void UpdateState(bool instant = false)
    {
        gameObject.SetActive(slot.IsActive);

        if (!slot.IsActive)
        {
            gameObject.SetActive(false);
            return;
        }

        titleText.SetLocalizedText(slot.MissionType.GetTranslatedProgressTitle());

        // Instant mode makes the previous value equal the current one, which sends the call into
        // the no-change branch below.
        if (instant)
        {
            previousProgress = slot.Progress;
        }

        if (previousProgress == slot.Progress)
        {
            progressText.SetLocalizedText(slot.GetProgressText(slot.Progress));
            progressBar.localScale = new Vector3(slot.NormalizedProgress, 1, 1);

            // When progress has not changed, the widget stays visible only for a completed
            // mission.
            if (!slot.IsComplete)
            {
                gameObject.SetActive(false);
            }

            return;
        }
        
        // The counter tween below also targets progressBar, so this one call stops both the bar
        // tween and the counter tween left from an earlier refresh.
        progressBar.DOKill();

        float t = 0;
        DOTween.To(() => t, newT =>
        {
            t = newT;
            
            // Counts the text from the old value to the new one. For example, going from 2 to 5,
            // at t = 0.4 the lerp gives 3.2, which rounds to 3.
            int progress = Mathf.RoundToInt(Mathf.Lerp(previousProgress, slot.Progress, t));
            progressText.SetLocalizedText(slot.GetProgressText(progress));
            
        }, 1, progressDuration)
            .SetTarget(progressBar)
            .SetEase(Ease.Linear)
            .SetDelay(progressDelay);

        progressBar.DOScaleX(slot.NormalizedProgress, progressDuration)
            .SetEase(Ease.OutSine)
            .SetDelay(progressDelay)
            .OnComplete(() =>
            {
                // The baseline is updated only when the bar tween finishes. If that tween is
                // killed early, the next call animates again from the older value.
                previousProgress = slot.Progress;
                
                if (slot.IsComplete)
                {
                    ParticleCanvas.Play(completeEffectPrefab, completeEffectLocator.position);
                    Audio.PlaySound(progressCompleteSound);
                }
            });
    }
    
    #endregion
    
    /// <summary>
    /// Handler for the slot's OnMissionChanged event. It refreshes instantly.
    /// </summary>
    private void OnMissionChanged()
    {
        UpdateState(true);
    }
}

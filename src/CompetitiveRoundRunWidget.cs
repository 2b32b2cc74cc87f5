/*
 * Fills one player's cell for one round. It sets the text color by whether this is the current
 * round, loads the plane thumbnail from the recording's plane and skin keys, and then hides the
 * score for a crash or shows a time or flushed-fire count. For the current round, the number
 * counts up with a DOTween tween while a throttled tick sound plays. The best-run status marker
 * appears only after resultShowDelay.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class CompetitiveRoundRunWidget : MonoBehaviour
{
    #region Fields

    [Header("Resources")]
    [SerializeField, AssetDropdown("Audio/SFX/UI/Other", typeof(AudioSource), true)] AudioSource changeSound;

    [Header("References")]
    [SerializeField] GameObject losingBestWidget;
    [SerializeField] GameObject drawingBestWidget;
    [SerializeField] GameObject winningBestWidget;
    [SerializeField] GameObject crashedVisual;
    [SerializeField] TextMeshProUGUI scoreText;
    [SerializeField] PlaneThumbnailImage planeImage;
    [SerializeField] List<TextMeshProUGUI> coloredTexts;
    [Space]
    [Header("Settings")]
    [SerializeField] Color pastTextColor;
    [SerializeField] Color presentTextColor;

    /// <summary>
    /// Time.time of the last tick sound; PlayChangeSound compares against it to throttle ticks.
    /// </summary>
    float timeLastChangeSound;

    [Space]
    [SerializeField] float timerTweenDuration = 1f;
    [SerializeField] float fireCountTweenDelay = 0.5f;
    [SerializeField] float fireCountTweenDuration = 0.4f;
    [SerializeField] float resultShowDelay = 1.3f;
    [SerializeField] float minimalTimeBetweenChangeSound = 0.02f;

    #endregion

    #region Methods

    public void SetRun(CompetitiveRunData.RoundRunData run, int firesInLevel, bool isNewRound)
    {
        // A null run leaves the whole cell unchanged, including its status markers.
        if (run == null) return;

        // text color
        coloredTexts.ForEach(x => x.color = isNewRound ? presentTextColor : pastTextColor);

        // plane thumbnail
        Plane plane = Plane.Load(run.RunRecording.PlaneKey);
        PlaneSkin skin = plane.GetSkin(run.RunRecording.PlaneSkinKey);
        planeImage.SetPlane(plane, skin.Thumbnail);

        // timer
        scoreText.gameObject.SetActive(!run.RunRecording.IsCrashed);
        if (!run.RunRecording.IsCrashed)
        {
            // Only an exact full flush shows a run time; any other count, including one above
            // firesInLevel, falls to the fires text.
            if (run.RunRecording.FlushCount == firesInLevel)
            {
                if (isNewRound)
                {
                    scoreText.SetLocalizedText(StringHelper.GetTimerText(0, 3));

                    float time = 0;
                    // Tweens from 0 to RunTime over timerTweenDuration. The setter compares the
                    // old and new values, so a step that yields no change plays no tick.
                    DOTween.To(() => time, v =>
                    {
                        if (time != v) // value changed
                            PlayChangeSound();

                        time = v;
                        scoreText.SetLocalizedText(StringHelper.GetTimerText(time, 3));
                    }, run.RunRecording.RunTime, timerTweenDuration);
                }
                else
                {
                    scoreText.SetLocalizedText(StringHelper.GetTimerText(run.RunRecording.RunTime, 3));
                }
            }
            else
            {
                Action<int> SetFlushedText = (int flushCount) => scoreText.SetLocalizedText(Localization.GetTranslation("competitive-round-end-fires-score", "current", flushCount, "target", firesInLevel));

                if (isNewRound)
                {
                    SetFlushedText(0);

                    float fires = 0;
                    // The count is floored, so a tick plays only when the shown integer changes.
                    // Tweening to 3 ticks at 1, 2 and 3, and the tween starts after
                    // fireCountTweenDelay.
                    DOTween.To(() => fires, v =>
                    {
                        if (Mathf.FloorToInt(fires) != Mathf.FloorToInt(v)) // value changed
                            PlayChangeSound();

                        fires = v;
                        SetFlushedText(Mathf.FloorToInt(fires));
                    }, run.RunRecording.FlushCount, fireCountTweenDuration)
                    .SetDelay(fireCountTweenDelay);
                }
                else
                {
                    SetFlushedText(run.RunRecording.FlushCount);
                }
            }
        }

        // crashed visual
        crashedVisual.SetActive(run.RunRecording.IsCrashed);

        // score indicator
        losingBestWidget.SetActive(false);
        drawingBestWidget.SetActive(false);
        winningBestWidget.SetActive(false);

        CoroutineHelper.Delay(resultShowDelay, () =>
        {
            losingBestWidget.SetActive(run.Status == CompetitiveRunData.RunStatus.BestButLosing);
            drawingBestWidget.SetActive(run.Status == CompetitiveRunData.RunStatus.BestButDraw);
            winningBestWidget.SetActive(run.Status == CompetitiveRunData.RunStatus.BestAndWinning);
        }, true, true);
    }

    void PlayChangeSound()
    {
        // Skips a tick if one played less than minimalTimeBetweenChangeSound ago. At the default
        // 0.02, a 60 fps frame (about 0.017) after a tick is still blocked, so ticks play at most
        // every other frame.
        if (Time.time < timeLastChangeSound + minimalTimeBetweenChangeSound)
            return;

        Audio.PlaySound(changeSound);
        timeLastChangeSound = Time.time;
    }
    #endregion
}

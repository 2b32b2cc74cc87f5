/*
 * Animates an experience bar from the level and progress last seen to the values now in
 * Persistence, filling once per level gained and then up to the new progress. Each call caches the
 * new values at once, so the next call animates only later changes. A level-up keeps the widget
 * registered as animating until its final delayed callback passes true to onDone; an unchanged
 * level gives false at once.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;

public class ExperienceWidget : MonoBehaviour, IAnimatingWidget
{
    #region Fields
    [Header("Resources")]
    [SerializeField]
    private SparkEffect levelUpEffectPrefab;

    [Header("References")]
    [SerializeField]
    private TextMeshProUGUI levelText;

    [Space, SerializeField]
    private AnimatedWidget fillerContainer;
    [SerializeField]
    private Transform fillerTransform;

    [Space, SerializeField]
    private Transform sparkEffectLocator;

    [Header("Settings")]
    [SerializeField]
    private float delayBeforeShow;
    [SerializeField]
    private float delayAfterTween;

    private static float LEVEL_UP_DELAY;
    private static float START_DELAY = 0.5f;
    private static float EXPERIENCE_UP_DURATION_MAX = 2f;

    private int cachedPreviousLevel;
    private float cachedPreviousProgress;

    private Coroutine delayRoutine;
    #endregion //Fields
    #region Methods

    public void TweenExperience(Action<bool> onDone)
    {
        int previousLevel = cachedPreviousLevel;
        float previousProgress = cachedPreviousProgress;

        int newLevel = Persistence.ExperienceLevel;
        float newProgress = Persistence.ExperienceLevelProgress;

        // Cached before any animation runs, so a second call during this one compares against the
        // new values, not the displayed ones.
        cachedPreviousLevel = newLevel;
        cachedPreviousProgress = newProgress;

        // With the level unchanged, the caller gets false at once and onDone is cleared, so the
        // progress-only animation below ends without calling it. If progress is unchanged too,
        // nothing animates.
        if(previousLevel == newLevel)
        {
            onDone?.Invoke(false);
            onDone = null;

            if(previousProgress == newProgress)
            {
                return;
            }
        }

        if(newLevel > previousLevel)
        {
            AnimatedWidget.AddAnimating(this);
        }

        delayRoutine = CoroutineHelper.Delay(delayBeforeShow, () =>
        {
            //At this point any previous tweens are settled. We can now snap the scale to the starting progress.
            fillerTransform.DOKill();
            // Snapping to the previous progress makes the bar start where it was last shown, even
            // if an earlier tween was cut off.
            fillerTransform.localScale = new Vector3(previousProgress, 1f, 1f);
            fillerContainer.Show(false);

            int displayedLevel = previousLevel;
            int levelsDiff = Mathf.Max(0, Mathf.FloorToInt(newLevel) - Mathf.FloorToInt(previousLevel));
            float tweenDelay = START_DELAY;
            for(int i = 0; i < levelsDiff; i++)
            {
                float startProgress = 1f - previousProgress;
                // Only the first level fills from the previous progress; later ones fill a whole
                // bar. Take 0.25 with two levels gained and new progress 0.5: the first fill
                // starts at 0.5 s and lasts 1.5 s, and the second starts at 2 s + LEVEL_UP_DELAY
                // and lasts 2 s. The last fill then starts at 4 s + 2 × LEVEL_UP_DELAY and takes 1
                // s.
                float tweenDuration = i == 0 ? startProgress * EXPERIENCE_UP_DURATION_MAX : EXPERIENCE_UP_DURATION_MAX;
                float fullTweenDelay = tweenDelay;
                tweenDelay = tweenDelay + tweenDuration + LEVEL_UP_DELAY;
                fillerTransform.DOScaleX(1f, tweenDuration).SetDelay(fullTweenDelay).SetEase(Ease.InSine).OnComplete(() =>
                {
                    ParticleCanvas.Play(levelUpEffectPrefab, sparkEffectLocator.position);

                    // Halfway through the level-up pause, the bar empties and the shown level
                    // steps up by one.
                    delayRoutine = CoroutineHelper.Delay(LEVEL_UP_DELAY * 0.5f, () =>
                    {
                        fillerTransform.localScale = new Vector3(0f, 1f, 1f);
                        displayedLevel++;
                        UpdateLevelText(displayedLevel);
                    }, true, false);
                });
            }

            // After a level-up, the final fill runs from zero; otherwise only the gained part is
            // timed, so going from 0.3 to 0.7 on one level takes 0.8 s.
            float lastProgress = newProgress - (newLevel > previousLevel ? 0f : previousProgress);
            float lastProgressDuration = lastProgress * EXPERIENCE_UP_DURATION_MAX;
            fillerTransform.DOScaleX(newProgress, lastProgressDuration).SetDelay(tweenDelay).SetEase(Ease.InOutSine).OnComplete(() =>
            {
                previousLevel = newLevel;
                previousProgress = newProgress;
                fillerContainer.Hide(false);

                delayRoutine = CoroutineHelper.Delay(delayAfterTween, () =>
                {
                    AnimatedWidget.RemoveAnimating(this);
                    onDone?.Invoke(true);
                }, true, false);
            });
        }, true, false);
    }

    /// <summary>
    /// Only the most recently stored delay is stopped; the bar is hidden instantly and its tweens
    /// are killed.
    /// </summary>
    public void StopTween()
    {
        CoroutineHelper.Stop(delayRoutine);
        fillerContainer.Hide(true);
        fillerTransform.DOKill();
        AnimatedWidget.RemoveAnimating(this);
    }

    private void Awake()
    {
        // Seeding the cache here means the first TweenExperience animates only changes made after
        // this widget woke.
        cachedPreviousLevel = Persistence.ExperienceLevel;
        cachedPreviousProgress = Persistence.ExperienceLevelProgress;

        UpdateLevelText(cachedPreviousLevel);
    }

    private void OnEnable()
    {
        fillerContainer.Hide(true);
    }

    private void UpdateLevelText(int level)
    {
        TextMeshProHelper.SetLocalizedText(levelText, Localization.GetTranslation("experience-level", "level", level));
    }
    #endregion //Methods
}

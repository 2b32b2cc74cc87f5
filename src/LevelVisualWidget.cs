/*
 * Draws one level's thumbnail, stars and time medal, either straight from saved progress or
 * through an animated obtain sequence. Initialize stores the level and draws the saved score;
 * PlayObtainScoreSequence runs a coroutine that reveals the earned stars one by one and then the
 * medal if earned. The Animation_On*Slam methods each spawn a coloured spark at the matching star
 * or medal when it exists.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelVisualWidget : MonoBehaviour, IAnimatingWidget
{
    [Header("Resources")]
    [SerializeField]
    private SparkEffect starSparkPrefab = default;

    [SerializeField]
    private SparkEffect medalSparkPrefab = default;

    [SerializeField]
    private AudioSource medalSound = default;

    [SerializeField]
    private AudioSource[] starSound = default;

    [Header("References")]
    [SerializeField]
    private Image thumbnailImage = default;

    [SerializeField]
    private System.Collections.Generic.List<ScoreStarWidget> stars = default;

    [SerializeField]
    private System.Collections.Generic.List<GameObject> medalsLockedVisuals = default;

    [SerializeField]
    private System.Collections.Generic.List<GameObject> medalsUnlockedVisuals = default;

    [SerializeField]
    private TimeMedalWidget timeMedal = default;

    [SerializeField]
    private TimeMedalNumberWidget timeMedalNumber = default;

    [SerializeField]
    private Animation scoreObtainAnimation = default;

    [SerializeField]
    private AnimatedWidget medalWidget = default;

    [Header("Settings")]
    [SerializeField]
    private Color sparkColorStar = default;

    [SerializeField]
    private Color sparkColorMedalBronze = default;

    [SerializeField]
    private Color sparkColorMedalSilver = default;

    [SerializeField]
    private Color sparkColorMedalGold = default;

    /// <summary>
    /// Holds the running sequence so that starting a new one stops the old first.
    /// </summary>
    private Coroutine sequenceRoutine;
    public Level LevelPrefab { get; private set; }

    /// <summary>
    /// Must run before the other methods, which all read LevelPrefab.
    /// </summary>
    public void Initialize(Level levelPrefab)
    {
        LevelPrefab = levelPrefab;

        thumbnailImage.sprite = LevelPrefab.Thumbnail;

        ShowPersistenceScore();
        timeMedalNumber.Hide(true);
    }

    public void HideScore()
    {
        stars.ForEach(x => x.SetAchieved(false));

        timeMedal.SetMedal(TimeMedal.None, false);

        timeMedalNumber.Hide(true);
    }

    public void ShowLevelNumber(bool instant)
    {
        // The shown number is one-based: the first level in the pack (index 0) shows 1.
        timeMedalNumber.Show(LevelPrefab.GetIndexInPack() + 1, LevelPrefab.GetPersistenceTimeMedal(true), instant);
    }

    public void HideLevelNumber(bool instant)
    {
        timeMedalNumber.Hide(instant);
    }

    /// <summary>
    /// The delay grows with position in the pack: 0.3 + index × 0.1, so the third level (index 2)
    /// waits 0.5 s. The delay is returned so callers can time their own steps.
    /// </summary>
    public float AnimateUnlockMedal()
    {
        AnimatedWidget.AddAnimating(this);

        const float delay = 0.3f;
        const float interval = 0.1f;
        float totalDelay = delay + (LevelPrefab.GetIndexInPack()) * interval;
        CoroutineHelper.Delay(totalDelay, () =>
        {
            AnimatedWidget.RemoveAnimating(this);

            medalsUnlockedVisuals.ForEach(x => x.SetActive(false));

            medalsUnlockedVisuals.ForEach(x => x.SetActive(true));

            medalWidget.Hide(true);
            // Hidden instantly and then shown without the instant flag.
            medalWidget.Show(false);
        }, true, false);

        return totalDelay;
    }

    public void ShowPersistenceScore()
    {
        // Stars below the saved count are lit: a count of 2 with three stars lights the first two.
        int score = Persistence.GetLevelAchievedStarCount(LevelPrefab.Key);

        for (int i = 0; i < stars.Count; i++)
        {
            stars[i].SetAchieved(i < score);
        }

        // Medal visuals count as unlocked only when time trials are unlocked and also visited.
        bool medalsUnlocked = LevelPrefab.IsTimeTrialsUnlocked(true) && LevelPrefab.IsTimeTrialsVisited();

        medalsLockedVisuals.ForEach(x => x.SetActive(!medalsUnlocked));
        medalsUnlockedVisuals.ForEach(x => x.SetActive(medalsUnlocked));

        TimeMedal timeMedal = LevelPrefab.GetPersistenceTimeMedal(true);
        this.timeMedal.SetMedal(timeMedal, false);
    }

    public void PlayObtainScoreSequence(int score, TimeMedal medal, Action onDone)
    {
        if (sequenceRoutine != null)
        {
            StopCoroutine(sequenceRoutine);
        }

        sequenceRoutine = StartCoroutine(PlayObtainScoreSequenceOverTime(score, medal, onDone));
    }

    private System.Collections.IEnumerator PlayObtainScoreSequenceOverTime(int score, TimeMedal medal, Action onDone)
    {
        HideScore();

        // With score 2, stars 0 and 1 animate with 0.2 s between them, then index 2 ends the
        // sequence before any medal; score 0 calls onDone at once.
        for (int index = 0; index < stars.Count; index++)
        {
            // The last star didn't get awarded.
            if (index >= score)
            {
                // Nothing to do.
                onDone?.Invoke();
                yield break;
            }

            // Show star award animation.
            string animationName = "ObtainStar" + (index + 1);
            scoreObtainAnimation.CrossFade(animationName, 0.2f);

            // Wait for it to reach the part where the star HUD icon is obtained.
            var star = stars[index];
            CoroutineHelper.DelayFrame(() =>
            {
                // The star is marked achieved a frame after the crossfade starts, together with
                // its per-star sound, so starSound needs an entry for each star index.
                star.SetAchieved(true);
                Audio.PlaySound(starSound[index]);
            });

            yield return new WaitForSeconds(0.2f);
        }

        // Not enough stars, or no medal earned - end sequence.
        bool medalsLocked = !LevelPrefab.IsTimeTrialsUnlocked(true);
        bool noMaxScore = score < Level.STAR_COUNT_MAX;
        // A medal is shown only for a full star score, unlocked time trials and a medal other than
        // None.
        if (noMaxScore || medalsLocked || medal == TimeMedal.None)
        {
            onDone?.Invoke();
            yield break;
        }

        // Show medal award animation.
        scoreObtainAnimation.CrossFade("ObtainMedal");

        CoroutineHelper.DelayFrame(() => timeMedal.SetMedal(medal, false));

        // Wait for the medal to be presented with a bounce sound.
        float medalWaitDuration = Mathf.Max(0f, scoreObtainAnimation["ObtainMedal"].length - 1f);
        yield return new WaitForSeconds(medalWaitDuration);

        if (medalSound != null)
        {
            Audio.PlaySound(medalSound);
        }

        onDone?.Invoke();
    }

    private void Animation_OnStar1Slam()
    {
        if (stars.Count == 0)
        {
            return;
        }

        var spark = ParticleCanvas.Play(starSparkPrefab, stars[0].transform.position);
        spark.Initialize(sparkColorStar);
    }

    private void Animation_OnStar2Slam()
    {
        if (stars.Count < 2)
        {
            return;
        }

        var spark = ParticleCanvas.Play(starSparkPrefab, stars[1].transform.position);
        spark.Initialize(sparkColorStar);
    }

    private void Animation_OnStar3Slam()
    {
        if (stars.Count < 3)
        {
            return;
        }

        var spark = ParticleCanvas.Play(starSparkPrefab, stars[2].transform.position);
        spark.Initialize(sparkColorStar);
    }

    private void Animation_OnMedalSlam()
    {
        // Requires three stars like the third star slam. The colour defaults to white, but no
        // spark is spawned while the medal is None.
        if (stars.Count < 3)
        {
            return;
        }

        var color = Color.white;
        switch (timeMedal.Medal)
        {
            case TimeMedal.Gold:
                color = sparkColorMedalGold;
                break;

            case TimeMedal.Silver:
                color = sparkColorMedalSilver;
                break;

            case TimeMedal.Bronze:
                color = sparkColorMedalBronze;
                break;
        }

        if (timeMedal.Medal != TimeMedal.None)
        {
            var spark = ParticleCanvas.Play(medalSparkPrefab, timeMedal.transform.position);
            spark.Initialize(color);
        }
    }
}

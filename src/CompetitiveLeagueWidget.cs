/*
 * Shows one league's badge and plays the two halves of a promotion or demotion with DOTween. Awake
 * clones the material of every child Image so tweening "_OverlayAmount" affects only this
 * instance, and OnDestroy destroys those clones. PlayEvolveAnimationStart fades the overlay in,
 * scales the badge and, for promotions, shakes it. PlayEvolveAnimationEnd fades the overlay out
 * and scales back to 1, so callers run End after Start's callback. The world rank is hidden on
 * every enable and shown only once the rank service answers.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CompetitiveLeagueWidget : MonoBehaviour {
    /// <summary>
    /// Ranks above 9999 are not shown; a tweened rank also starts its text from this value.
    /// </summary>
    private const int MINIMUM_MMR_RANK_REQUIRED = 9999;

    [Header("References")]
    [SerializeField] private Transform starsLocator;
    [SerializeField] private Transform sparkLocation;
    [SerializeField] private Transform titleLocator;

    [Space]
    [SerializeField] private GameObject worldRankContainer;
    [SerializeField] private AnimatedIntText worldRankText;

    [Header("Settings")]
    [SerializeField] private float promoteFadeInDelay;
    [SerializeField] private float promoteFadeInDuration;
    [Space]
    [SerializeField] private float promoteFadeOutDelay;
    [SerializeField] private float promoteFadeOutDuration;
    [SerializeField] private float promoteScaleDownDuration;
    [Space]
    [SerializeField] private float promoteAmplitude;
    [SerializeField] private float promoteScale;
    [SerializeField] private float demoteScale;
    [SerializeField] private float promoteScalePunch;
    [SerializeField] private float promoteScalePunchDuration;

    private readonly List<Material> generatedMaterials = new List<Material>();

    private List<Image> additiveColoredImages;
    private ShakeEffect shakeEffect;

    public Transform SparkLocation => sparkLocation;
    public Transform StarsLocator => starsLocator;
    public Transform TitleLocator => titleLocator;

    public void LoadAndShowWorldRank(bool tweenRank) {
        // The answer comes through a callback, which returns early on missing data, a missing rank
        // container or a rank above the limit.
        Competitive.Service.GetRank(rankData => {

            if (rankData == null) {
                return;
            }
            
            if (worldRankContainer == null) {
                return;
            }
            
            if (rankData.Rank > MINIMUM_MMR_RANK_REQUIRED) {
                return;
            }
            
            ShowWorldRank(rankData.Rank, tweenRank);
        });
    }

    public void PlayEvolveAnimationStart(Action onDone, bool isPromotion) {
        foreach (var image in additiveColoredImages) {
            image.material.DOFloat(1f, "_OverlayAmount", promoteFadeInDuration).SetDelay(promoteFadeInDelay);
        }

        // Completion is timed by this delay, not by the tweens. DOKill stops the scale tween and
        // the shake tween, which is targeted at transform, before the shake is zeroed and onDone
        // runs.
        CoroutineHelper.Delay(promoteFadeInDelay + promoteFadeInDuration, () => {
            transform.DOKill();
            shakeEffect.SetConstantShake(0f);

            if (onDone != null) onDone();
        });

        transform.DOScale(isPromotion ? promoteScale : demoteScale, promoteFadeInDuration)
            .SetDelay(promoteFadeInDelay);

        if (isPromotion) {
            // This local holds the tweened amplitude, which ramps from 0 to promoteAmplitude and
            // is pushed into the shake effect on each update.
            var shake = 0f;
            DOTween.To(() => shake, value => {
                shake = value;
                shakeEffect.SetConstantShake(shake);
            }, promoteAmplitude, promoteFadeInDuration)
                .SetDelay(promoteFadeInDelay)
                .SetTarget(transform);
        }
    }

    public void PlayEvolveAnimationEnd(Action onDone, bool isPromotion) {
        foreach (var image in additiveColoredImages) {
            // The overlay is set to 1 first, so the fade out starts fully covered even if Start's
            // fade did not finish.
            image.material.SetFloat("_OverlayAmount", 1f);
            image.material.DOFloat(0f, "_OverlayAmount", promoteFadeOutDuration).SetDelay(promoteFadeOutDelay);
        }

        // After the fade out, any unfinished scale tween is killed and the scale is forced to 1.
        CoroutineHelper.Delay(promoteFadeOutDelay + promoteFadeOutDuration, () => {
            transform.DOKill();
            transform.localScale = Vector3.one;

            if (onDone != null) onDone();
        });

        var lossScale = isPromotion ? promoteScale : demoteScale;
        // Starts from the scale Start ended on. A promotion first punches by promoteScalePunch (5
        // vibrations, elasticity 1), and then both cases take promoteScaleDownDuration -
        // promoteScalePunchDuration to return to 1.
        transform.localScale = Vector3.one * lossScale;

        if (isPromotion) {
            transform.DOPunchScale(Vector3.one * promoteScalePunch, promoteScalePunchDuration, 5, 1f).OnComplete(() => {
                transform.DOScale(1f, promoteScaleDownDuration - promoteScalePunchDuration);
            });
        } else {
            transform.DOScale(1f, promoteScaleDownDuration - promoteScalePunchDuration);
        }
    }

    private void Awake() {
        shakeEffect = gameObject.AddComponent<ShakeEffect>();

        // true includes inactive children, so their materials are cloned too.
        additiveColoredImages = new List<Image>(gameObject.GetComponentsInChildren<Image>(true));
        
        foreach (var image in additiveColoredImages) {
            var generatedMaterial = new Material(image.material);
            image.material = generatedMaterial;
            generatedMaterials.Add(generatedMaterial);
        }
    }

    private void OnDestroy() {
        generatedMaterials.ForEach(x => Destroy(x));
        generatedMaterials.Clear();
    }

    private void OnEnable() {
        HideWorldRank();
    }

    private void HideWorldRank() {
        if (worldRankContainer == null) return;

        worldRankContainer.SetActive(false);
    }

    private void SetOverlayAmount(float additive) {
        additiveColoredImages.ForEach(x => x.material.SetFloat("_OverlayAmount", additive));
    }

    private void ShowWorldRank(int rank, bool tweenRank) {
        worldRankContainer.SetActive(true);

        worldRankText.Prefix = Localization.GetTranslation("league-rank-prefix");
        
        if (tweenRank) {
            // The text is placed at the 9999 limit and Value then receives the rank; without
            // tweenRank the rank is set directly.
            worldRankText.HardSetValue(MINIMUM_MMR_RANK_REQUIRED);
            worldRankText.Value = rank;
        } else {
            worldRankText.HardSetValue(rank);
        }
    }
}

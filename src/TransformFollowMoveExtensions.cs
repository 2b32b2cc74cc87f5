using System;
using DG.Tweening;
using UnityEngine;

public static class TransformFollowMoveExtensions
{
    /// <summary>
    /// Moves transform to target's position over duration with the given easing, following the
    /// target if it moves meanwhile, so it always lands on the target's current position. The
    /// tween is targeted to the transform, so transform.DOKill() stops it; onDone runs at the end.
    /// </summary>
    public static Tweener DOFollowMove(this Transform transform, Transform target, float duration, EasingType easingType, Action onDone = null)
    {
        Vector3 start = transform.position;
        float progress = 0f;

        return DOTween.To(() => progress, value =>
            {
                progress = value;
                if (transform != null && target != null)
                {
                    transform.position = start + (target.position - start) * EasingHelper.Ease(easingType, progress);
                }
            }, 1f, duration)
            .SetEase(Ease.Linear)
            .SetTarget(transform)
            .OnComplete(() =>
            {
                if (onDone != null)
                {
                    onDone();
                }
            });
    }
}

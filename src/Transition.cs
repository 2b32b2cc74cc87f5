/*
 * Runs a full-screen fade through one image: fade in over half the duration, call onHalfway while
 * covered, then fade out over the other half. From start until the fade-out ends and the image is
 * hidden, the transition counts as animating under the name "Transition".
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class Transition : SingletonMonoBehaviour<Transition>
{
    #region Fields
    [SerializeField]
    private Image image;
    [SerializeField]
    private float duration;
    #endregion //Fields
    #region Methods

    public void Play(Action onHalfway, bool startHalfway = false)
    {
        AnimatedWidget.AddAnimating("Transition");
        image.gameObject.SetActive(true);

        Action processHalfway = () =>
        {
            image.DOKill();
            UIHelper.SetAlpha(image, 1f);
            // One frame passes with the image fully opaque before onHalfway runs, and another
            // before the fade-out starts.
            CoroutineHelper.DelayFrame(() =>
            {
                onHalfway?.Invoke();

                CoroutineHelper.DelayFrame(() =>
                {
                    image.DOFade(0f, duration * 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        AnimatedWidget.RemoveAnimating("Transition");
                        image.gameObject.SetActive(false);
                    });
                });
            });
        };

        // startHalfway skips the fade-in and covers the screen at once.
        if(startHalfway)
        {
            processHalfway();
        }
        else
        {
            // Killing first stops any fade still running on the image before the fade-in starts.
            image.DOKill();
            image.DOFade(1f, duration * 0.5f).SetEase(Ease.Linear).OnComplete(() =>
            {
                processHalfway();
            });
        }
    }
    #endregion //Methods
}

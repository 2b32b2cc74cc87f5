using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A padlock over locked content. Unlock shakes it, shrinks it away and switches it off before
/// reporting back; LockInstant puts it back at once.
/// </summary>
public class LockWidget : MonoBehaviour
{
    #region Constants
    private const float SHAKE_DURATION = .4f;
    private const float SHRINK_DURATION = .2f;
    #endregion

    private Vector3 restScale;
    private bool isRestScaleStored;

    public void LockInstant()
    {
        StoreRestScale();
        DOTween.Kill(this);

        transform.localScale = restScale;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// onDone is not called when LockInstant interrupts the unlock.
    /// </summary>
    public void Unlock(Action onDone)
    {
        StoreRestScale();
        DOTween.Kill(this);

        transform.localScale = restScale;

        transform.DOPunchScale(restScale * .2f, SHAKE_DURATION, 6, .5f).SetUpdate(true).SetTarget(this).OnComplete(() =>
        {
            transform.DOScale(Vector3.zero, SHRINK_DURATION).SetEase(Ease.InSine).SetUpdate(true).SetTarget(this).OnComplete(() =>
            {
                gameObject.SetActive(false);
                transform.localScale = restScale;

                onDone?.Invoke();
            });
        });
    }

    private void OnDestroy()
    {
        DOTween.Kill(this);
    }

    private void StoreRestScale()
    {
        if (isRestScaleStored)
        {
            return;
        }

        isRestScaleStored = true;
        restScale = transform.localScale;
    }
}

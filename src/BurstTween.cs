/*
 * Plays one fly-out. The object is placed at a start position and its child widget pops out in a
 * random direction while scaling up, then drifts back and shrinks. Meanwhile the whole object
 * moves to a fixed target after a delay. When that move ends, all tweens on both transforms are
 * killed and the callback receives this instance.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class BurstTween : MonoBehaviour
{
    #region Fields
    [Header("References")]
    [SerializeField]
    private Transform target;
    [FormerlySerializedAs("coin"), SerializeField]
    private Transform widget;

    [Space, SerializeField]
    private bool randomRotation;

    [Header("Settings")]
    [SerializeField]
    private float burstOffsetMin = 20f;
    [SerializeField]
    private float burstOffsetMax = 100f;
    [SerializeField]
    private float burstDuration = 0.3f;

    [Space, SerializeField]
    private float burstScale = 1.3f;
    [SerializeField]
    private float endScale = 0.9f;

    [Space, SerializeField]
    private float tweenDelay = 0.2f;
    [SerializeField]
    private float tweenDuration = 0.5f;
    #endregion //Fields
    #region Properties

    public float TotalTweenDuration { get { return tweenDelay + tweenDuration; } }
    #endregion //Properties
    #region Methods

    public void Play(Vector3 startPosition, Action<BurstTween> onDone)
    {
        gameObject.SetActive(true);

        transform.position = startPosition;
        transform.localScale = Vector3.one;

        widget.transform.localPosition = Vector3.zero;
        widget.transform.localRotation = randomRotation ? Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f)) : Quaternion.identity;

        // Rotating the up vector about z gives a random direction in the XY plane; the offset
        // length is picked between burstOffsetMin and burstOffsetMax.
        float direction = UnityEngine.Random.value * 360f;
        Vector3 burstDirection = Quaternion.Euler(0f, 0f, direction) * Vector3.up;
        Vector3 burstTargetPosition = burstDirection * UnityEngine.Random.Range(burstOffsetMin, burstOffsetMax);
        // The widget's return phase fills the rest of the total time: with defaults 0.2 + 0.5 -
        // 0.3 = 0.4 s, so the widget reaches its centre as the object reaches the target at 0.7 s.
        float burstResetDuration = TotalTweenDuration - burstDuration;
        widget.transform.DOLocalMove(burstTargetPosition, burstDuration).SetEase(Ease.OutBack).OnComplete(() =>
        {
            widget.transform.DOLocalMove(Vector3.zero, burstResetDuration).SetEase(Ease.InSine);
        });

        widget.transform.DOScale(burstScale, burstDuration).SetEase(Ease.OutSine).OnComplete(() =>
        {
            widget.transform.DOScale(endScale, burstResetDuration);
        });

        transform.DOMove(target.position, tweenDuration).SetDelay(tweenDelay).SetEase(Ease.InSine).OnComplete(() =>
        {
            transform.DOKill();
            widget.transform.DOKill();
            if(onDone != null)
            {
                onDone(this);
            }
        });
    }
    #endregion //Methods
}

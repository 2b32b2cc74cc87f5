using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Button that presses in while held and springs back when released. A release over the button is
/// a click: OnClickDirect is raised at once, OnClick when the spring-back has played, so the press
/// is seen before the screen reacts. Dragging off the button cancels the click.
/// </summary>
public class AnimatedButton : MonoBehaviour
{
    #region Constants
    private const float PRESSED_SCALE = .9f;
    private const float PRESS_DURATION = .05f;
    private const float RELEASE_DURATION = .15f;
    #endregion

    #region Events
    public event Action OnClick;
    public event Action OnClickDirect;
    #endregion

    #region Inspector
    /// <summary>
    /// The transform that is pressed in; the button's own when not set.
    /// </summary>
    [SerializeField] private Transform target;
    #endregion

    private AnimatedButtonMediator buttonMediator;
    private Vector3 releasedScale;
    private bool isDown;

    #region Unity lifecycle
    private void Awake()
    {
        if (target == null)
        {
            target = transform;
        }

        buttonMediator = GameObjectHelper.GetOrCreateComponent<AnimatedButtonMediator>(gameObject);

        buttonMediator.OnDown += OnButtonDown;
        buttonMediator.OnExit += OnButtonExit;
        buttonMediator.OnUp += OnButtonUp;
    }

    /// <summary>
    /// A held button is let go without a click; a spring-back already under way still ends in its
    /// OnClick.
    /// </summary>
    private void OnDisable()
    {
        if (!isDown)
        {
            return;
        }

        isDown = false;
        DOTween.Kill(this);
        target.localScale = releasedScale;
    }

    private void OnDestroy()
    {
        DOTween.Kill(this);
    }
    #endregion

    #region Event handlers
    /// <summary>
    /// A new press first completes the previous spring-back, so a quick second tap never swallows
    /// the first tap's OnClick.
    /// </summary>
    private void OnButtonDown()
    {
        if (isDown)
        {
            return;
        }

        DOTween.Kill(this, true);

        isDown = true;
        releasedScale = target.localScale;

        // The tweens are keyed on this button, not the transform, so other code killing the
        // transform's tweens (HoldButton on the same object) cannot cancel a click.
        target.DOScale(releasedScale * PRESSED_SCALE, PRESS_DURATION).SetEase(Ease.OutSine).SetUpdate(true).SetTarget(this);
    }

    private void OnButtonExit()
    {
        if (!isDown)
        {
            return;
        }

        isDown = false;
        Release(null);
    }

    private void OnButtonUp()
    {
        if (!isDown)
        {
            return;
        }

        isDown = false;

        OnClickDirect?.Invoke();

        Release(() => OnClick?.Invoke());
    }
    #endregion

    #region Helper methods
    private void Release(TweenCallback onReleased)
    {
        DOTween.Kill(this);

        var tween = target.DOScale(releasedScale, RELEASE_DURATION).SetEase(Ease.OutBack).SetUpdate(true).SetTarget(this);

        if (onReleased != null)
        {
            tween.OnComplete(onReleased);
        }
    }
    #endregion
}

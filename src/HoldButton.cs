using DG.Tweening;
using System;
using UnityEngine;

// NOTE: This component processes hold-down interactions separately from the 'OnButtonDown' interaction processed by AnimatedButtonMediator, that also exists in the same GameObject (resolving the extra interaction does not seem worth it).
public class HoldButton : MonoBehaviour
{
    #region Constants
    /// <summary>
    /// A held button shrinks to 90% of its size over 0.05 s.
    /// </summary>
    private const float PRESSED_SCALE = .9f;
    private const float TWEEN_DURATION = .05f;
    #endregion

    #region Events
    public event Action OnDown;
    public event Action OnUp;
    #endregion

    #region Inspector
    [SerializeField] private Transform target;
    #endregion

    #region Unity lifecycle
    /// <summary>
    /// Takes its input events from the AnimatedButtonMediator on the same object, creating one if
    /// none exists.
    /// </summary>
    private void Awake()
    {
        // Get references
        buttonMediator = GameObjectHelper.GetOrCreateComponent<AnimatedButtonMediator>(gameObject);

        // Register callbacks
        buttonMediator.OnDown += OnButtonDown;
        buttonMediator.OnExit += OnButtonExit;
        buttonMediator.OnUp += OnButtonUp;
    }

    /// <summary>
    /// A disabled button reports up without raising OnUp, so listeners do not get a release event
    /// here.
    /// </summary>
    private void OnDisable()
    {
        // Set button to up ignoring animation
        IsDown = false;
        if (target != null)
        {
            target.DOKill();
            target.localScale = Vector3.one;
        }
    }
    #endregion

    private AnimatedButtonMediator buttonMediator;

    public bool IsDown { get; private set; }

    #region Event handlers
    private void OnButtonDown()
    {
        OnDown?.Invoke();
        SetIsDown(true);
    }

    private void OnButtonExit()
    {
        // Dragging off the button counts as a release, so a hold ends as soon as the pointer
        // leaves.
        OnUp?.Invoke();
        SetIsDown(false);
    }

    private void OnButtonUp()
    {
        OnUp?.Invoke();
        SetIsDown(false);
    }
    #endregion

    #region Helper methods
    private void SetIsDown(bool isDown)
    {
        // Repeated up or down states are ignored, so exit followed by up does not restart the
        // tween, though OnUp is raised both times.
        if (IsDown == isDown)
        {
            return;
        }

        // Set value
        IsDown = isDown;

        // Return if no target
        if (target == null)
        {
            return;
        }

        // Calculate scale
        var scale = IsDown ? PRESSED_SCALE : 1f;

        // Tween
        target.DOKill();
        target.DOScale(scale, TWEEN_DURATION).SetEase(Ease.OutSine);
    }
    #endregion
}

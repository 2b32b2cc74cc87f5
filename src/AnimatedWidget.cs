using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

/// <summary>
/// Show and hide animation of a UI element. Hidden, the element sits HideOffset away from its rest
/// position, at startScale times its rest scale and at StartOpacity; shown, it is at rest. Show and
/// Hide tween from the current state after their delay, in unscaled time so they also play while
/// the game is paused. Unless PreventAutoShow is set, the widget plays its show each time it is
/// enabled, which is how a screen's widgets appear when the screen activates.
/// </summary>
public class AnimatedWidget : MonoBehaviour
{
    #region Static

    private static readonly List<IAnimatingWidget> animatingWidgets = new List<IAnimatingWidget>();
    private static readonly List<string> animatingKeys = new List<string>();

    /// <summary>
    /// True while any widget or key is registered, e.g. during a transition; the back key waits
    /// for it.
    /// </summary>
    public static bool IsAnimating
    {
        get
        {
            // A widget destroyed before its animation ended never removes itself.
            animatingWidgets.RemoveAll(x => x is Object widgetObject && widgetObject == null);

            return animatingWidgets.Count > 0 || animatingKeys.Count > 0;
        }
    }

    /// <summary>
    /// Registering twice counts once, so a single RemoveAnimating ends it.
    /// </summary>
    public static void AddAnimating(IAnimatingWidget widget)
    {
        if (!animatingWidgets.Contains(widget))
        {
            animatingWidgets.Add(widget);
        }
    }

    public static void AddAnimating(string key)
    {
        if (!animatingKeys.Contains(key))
        {
            animatingKeys.Add(key);
        }
    }

    public static void RemoveAnimating(IAnimatingWidget widget)
    {
        animatingWidgets.Remove(widget);
    }

    public static void RemoveAnimating(string key)
    {
        animatingKeys.Remove(key);
    }

    #endregion

    #region Inspector

    [Header("Timing")]
    [SerializeField] private float showDelay;
    [SerializeField] private float showDuration = 0.3f;
    [SerializeField] private float hideDelay;
    [SerializeField] private float hideDuration = 0.2f;
    [SerializeField] private Ease showEase = Ease.OutBack;
    [SerializeField] private Ease hideEase = Ease.InSine;

    [Header("Hidden State")]
    [SerializeField] private float startOpacity;
    [SerializeField] private float startScale = 1f;
    /// <summary>
    /// A field, so callers can change one axis, e.g. to slide a panel out by its own width.
    /// </summary>
    public Vector3 HideOffset;

    [Space]
    [SerializeField] private bool preventAutoShow;

    // The rest scale and the shown amount are serialized so that a copy made while this widget is
    // mid-animation (a template switched on only while cloning) still knows its real rest state.
    [SerializeField, HideInInspector] private bool isRestScaleStored;
    [SerializeField, HideInInspector] private Vector3 restLocalScale;
    [SerializeField, HideInInspector] private float shownAmount = 1f;

    #endregion

    #region Private Fields

    private bool isInitialized;
    private Vector3 restLocalPosition;
    private CanvasGroup canvasGroup;

    #endregion

    #region Public Properties

    public bool IsShowing { get; private set; }

    /// <summary>
    /// Flagged widgets are left out of their screen's automatic show and hide.
    /// </summary>
    public bool PreventAutoShow => preventAutoShow;

    public float ShowDelay { get { return showDelay; } set { showDelay = value; } }
    public float HideDelay { get { return hideDelay; } set { hideDelay = value; } }
    public float ShowDuration { get { return showDuration; } set { showDuration = value; } }
    public float HideDuration { get { return hideDuration; } set { hideDuration = value; } }

    /// <summary>
    /// The opacity of the hidden state, which a show fades in from; 1 shows without fading.
    /// </summary>
    public float StartOpacity
    {
        get { return startOpacity; }
        set
        {
            startOpacity = value;

            if (isInitialized)
            {
                Apply();
            }
        }
    }

    #endregion

    #region Public Methods

    public void Show(bool instant = false)
    {
        Initialize();

        IsShowing = true;
        AnimateTo(1f, instant, showDelay, showDuration, showEase);
    }

    public void Hide(bool instant)
    {
        Initialize();

        IsShowing = false;
        AnimateTo(0f, instant, hideDelay, hideDuration, hideEase);
    }

    #endregion

    #region Unity Callbacks

    /// <summary>
    /// A widget starts hidden; one that is shown or hidden before it ever was active initializes
    /// itself on that call instead.
    /// </summary>
    private void Awake()
    {
        Initialize();
    }

    private void OnEnable()
    {
        if (preventAutoShow)
        {
            return;
        }

        // Replays the whole show, also when the widget was left shown when it was disabled.
        Hide(true);
        Show(false);
    }

    /// <summary>
    /// A running animation is finished at once, so the widget is never left halfway.
    /// </summary>
    private void OnDisable()
    {
        DOTween.Kill(this);
        SetShownAmount(IsShowing ? 1f : 0f);
    }

    private void OnDestroy()
    {
        DOTween.Kill(this);
    }

    #endregion

    #region Private Methods

    private void Initialize()
    {
        if (isInitialized)
        {
            return;
        }

        isInitialized = true;

        if (!isRestScaleStored)
        {
            isRestScaleStored = true;
            restLocalScale = transform.localScale;
        }

        restLocalPosition = transform.localPosition - HideOffset * (1f - shownAmount);

        canvasGroup = gameObject.AddOrGetComponent<CanvasGroup>();

        IsShowing = false;
        SetShownAmount(0f);
    }

    private void AnimateTo(float target, bool instant, float delay, float duration, Ease ease)
    {
        DOTween.Kill(this);

        if (instant || (delay <= 0f && duration <= 0f))
        {
            SetShownAmount(target);
            return;
        }

        DOTween.To(new DOGetter<float>(() => shownAmount), new DOSetter<float>(SetShownAmount), target, duration)
            .SetDelay(delay)
            .SetEase(ease)
            .SetUpdate(true)
            .SetTarget(this);
    }

    private void SetShownAmount(float amount)
    {
        shownAmount = amount;
        Apply();
    }

    /// <summary>
    /// 0 is the hidden state and 1 the rest state; an overshooting ease goes past 1 for scale and
    /// offset, while the opacity stays within its range.
    /// </summary>
    private void Apply()
    {
        transform.localScale = restLocalScale * Mathf.LerpUnclamped(startScale, 1f, shownAmount);

        // The position is left alone without an offset, so layout can place the widget.
        if (HideOffset != Vector3.zero)
        {
            transform.localPosition = restLocalPosition + HideOffset * (1f - shownAmount);
        }

        canvasGroup.alpha = Mathf.Lerp(startOpacity, 1f, shownAmount);
    }

    #endregion
}

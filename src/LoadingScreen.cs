/*
 * Runs a full-screen loading overlay while TaskManager processes its tasks. Load registers a
 * completion handler on TaskManager.OnDone and stores the screen type and callbacks on the
 * singleton instance. It then shows the screen if needed and starts processing, either instantly
 * or normally. While tasks run, Update maps task progress onto the fill bar and the percentage
 * text. On completion, most types hide the screen and invoke the done callback, while Hint and the
 * transparent types reveal a continue button and run the callback only when it is pressed.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class LoadingScreen : AbstractScreen<LoadingScreen>
{
    /// <summary>
    /// Chooses which containers OnShow enables, whether the overlay fades, which processing mode
    /// Load uses, and whether completion waits for the continue button.
    /// </summary>
    public enum ScreenType
    {
        Default,
        Splash,
        Hint,
        Black,
        Minimal,
        Transparent,
        TransparentMinimal
    }

    /// <summary>
    /// Length in seconds of the overlay fades, and of the delay between showing the screen and
    /// starting processing.
    /// </summary>
    public const float SHOW_DURATION = 0.2f;

    [Header("References")]
    [SerializeField]
    private Image overlayImage;

    [Space]
    [SerializeField]
    private GameObject hintContainer;
    [SerializeField]
    private TextMeshProUGUI hintCategoryText;
    [SerializeField]
    private TextMeshProUGUI hintText;

    [Space]
    [SerializeField]
    private GameObject bigLogoContainer;
    [SerializeField]
    private GameObject smallLogoContainer;
    [SerializeField]
    private GameObject smallLoadingTitleContainer;
    [SerializeField]
    private GameObject loadingContainer;
    [SerializeField]
    private GameObject loadingSimpleContainer;
    [SerializeField]
    private GameObject backgroundOverlay;

    [Space]
    [SerializeField]
    private Image loadOverlay;
    [SerializeField]
    private Image loadFillImage;
    [SerializeField]
    private TextMeshProUGUI loadProgressText;

    [Space]
    [SerializeField]
    private AnimatedWidget continueContainer;
    [SerializeField]
    private AnimatedButton continueButton;

    /// <summary>
    /// Kept so the continue button can run the done callback when completion was deferred.
    /// </summary>
    private Action onDoneCallback;
    private Action onHideFinishCallback;
    /// <summary>
    /// Set in OnShow and cleared in OnHide; the completion handler reads it to decide whether to
    /// hide.
    /// </summary>
    private bool isShowing;
    private ScreenType screenType;
    /// <summary>
    /// When set, Update rescales task progress so the bar starts at progressStart rather than zero.
    /// </summary>
    private bool autoUpdateProgress;
    private float progressStart;

    public static void Load(ScreenType screenType = ScreenType.Default, Action onDone = null, bool hideOnDone = true, bool autoUpdateProgress = true, float progressStart = 0.0f, Action onHideFinish = null, bool dispatchShowAnalytics = true)
    {
        // A handler is added on every call. It fills the bar, then hides the screen, shows the
        // continue button, or leaves the screen up; in the last case onDone runs at once.
        TaskManager.OnDone += delegate ()
        {
            SetProgress(1.0f);

            if (Instance.isShowing && hideOnDone)
            {
                AnimatedWidget.RemoveAnimating("Loading");
                Instance.smallLoadingTitleContainer.SetActive(false);

                // These types wait for the player. Returning here skips onDone, which
                // OnContinueButtonClicked calls later through onDoneCallback.
                if (screenType == ScreenType.Hint || screenType == ScreenType.Transparent || screenType == ScreenType.TransparentMinimal)
                {
                    Instance.continueContainer.Show(false);
                    return;
                }
                else
                {
                    Instance.Hide(false);
                }
            }

            if (onDone != null)
            {
                onDone();
            }
        };

        // Stored before Show, so OnShow lays out the containers for the new type.
        Instance.screenType = screenType;
        Instance.onDoneCallback = onDone;
        Instance.onHideFinishCallback = onHideFinish;
        Instance.autoUpdateProgress = autoUpdateProgress;
        Instance.progressStart = progressStart;

        // The screen is already visible, so there is no fade to wait for; Black and Minimal
        // process instantly.
        if (Instance.IsShowing)
        {
            if (screenType == ScreenType.Black ||
                screenType == ScreenType.Minimal)
            {
                TaskManager.ProcessInstant();
            }
            else
            {
                TaskManager.Process();
            }
        }
        else
        {
            if (dispatchShowAnalytics)
            {
                Instance.Show(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.LOADING);
            }
            else
            {
                Instance.Show();
            }

            // Only Black starts processing immediately. The other types wait SHOW_DURATION, the
            // length of the overlay fade in OnShow, and Minimal then processes instantly.
            if (screenType == ScreenType.Black)
            {
                TaskManager.ProcessInstant();
            }
            else
            {
                CoroutineHelper.Delay(SHOW_DURATION, delegate ()
                {
                    if (screenType == ScreenType.Minimal)
                    {
                        TaskManager.ProcessInstant();
                    }
                    else
                    {
                        TaskManager.Process();
                    }
                });
            }
        }
    }

    /// <summary>
    /// Scales the fill image horizontally, so progress is expected in 0 to 1, and shows the
    /// rounded-up percentage; for example, 0.423 becomes 43%.
    /// </summary>
    public static void SetProgress(float progress)
    {
        Instance.loadFillImage.transform.localScale = new Vector3(progress, 1.0f, 1.0f);
        TextMeshProHelper.SetLocalizedText(Instance.loadProgressText, Mathf.CeilToInt(progress * 100f) + "%");
    }

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        // Paired with RemoveAnimating in OnHide and in the completion handler.
        AnimatedWidget.AddAnimating("Loading");

        isShowing = true;

        gameObject.SetActive(true);

        SetProgress(0);

        loadOverlay.DOKill();
        UIHelper.SetAlpha(loadOverlay, 0.0f);

        // The continue button starts hidden; its handler is subscribed here and unsubscribed in
        // OnHide.
        continueContainer.Hide(true);
        continueButton.OnClick += OnContinueButtonClicked;

        overlayImage.DOKill();

        // Transparent types keep the overlay invisible. The others start it opaque and fade it out
        // over SHOW_DURATION, uncovering the loading layout.
        if (screenType == ScreenType.Transparent ||
            screenType == ScreenType.TransparentMinimal)
        {
            UIHelper.SetAlpha(overlayImage, 0.0f);
        }
        else
        {
            UIHelper.SetAlpha(overlayImage, 1.0f);
            overlayImage.DOFade(0.0f, SHOW_DURATION);
        }

        backgroundOverlay.SetActive(true);

        // Every optional container is switched off first, so the switch below only enables what
        // each type needs.
        hintContainer.SetActive(false);

        loadingSimpleContainer.SetActive(false);
        smallLoadingTitleContainer.SetActive(false);
        bigLogoContainer.SetActive(false);
        smallLogoContainer.SetActive(false);
        loadingContainer.SetActive(false);

        switch (screenType)
        {
            case ScreenType.Splash:
                {
                    loadingContainer.SetActive(true);
                    smallLoadingTitleContainer.SetActive(true);
                    bigLogoContainer.SetActive(true);
                    break;
                }

            case ScreenType.Hint:
                {
                    loadingContainer.SetActive(true);
                    // A hint gets the small logo; with no eligible hint, the big logo is used
                    // instead.
                    if (ShowHint())
                    {
                        smallLogoContainer.SetActive(true);
                    }
                    else
                    {
                        bigLogoContainer.SetActive(true);
                    }

                    break;
                }

            // Black shows only the background and the overlay fade.
            case ScreenType.Black:
                {
                    break;
                }

            case ScreenType.Minimal:
                {
                    loadingSimpleContainer.SetActive(true);
                    break;
                }

            case ScreenType.Transparent:
                {
                    backgroundOverlay.SetActive(false);
                    loadingContainer.SetActive(true);
                    smallLoadingTitleContainer.SetActive(true);
                    break;
                }

            case ScreenType.TransparentMinimal:
                {
                    backgroundOverlay.SetActive(false);
                    loadingContainer.SetActive(true);
                    break;
                }

            default:
                {
                    loadingContainer.SetActive(true);
                    smallLoadingTitleContainer.SetActive(true);
                    bigLogoContainer.SetActive(true);
                    break;
                }
        }
    }

    protected override void OnHide()
    {
        AnimatedWidget.RemoveAnimating("Loading");

        continueButton.OnClick -= OnContinueButtonClicked;
        isShowing = false;

        // The overlay snaps to transparent and fades to opaque. After the fade, the object is
        // deactivated and onHideFinish runs.
        UIHelper.SetAlpha(overlayImage, 0.0f);
        overlayImage.DOKill();

        overlayImage.DOFade(1.0f, SHOW_DURATION).OnComplete(delegate ()
        {
            gameObject.SetActive(false);

            if (onHideFinishCallback != null)
            {
                onHideFinishCallback();
            }
        });
    }

    protected override void Update()
    {
        base.Update();

        if (!autoUpdateProgress)
        {
            return;
        }

        if (!TaskManager.IsProcessing)
        {
            return;
        }

        // Maps task progress from 0..1 onto progressStart..1; with progressStart 0.5 and task
        // progress 0.4 this gives 0.7, shown as 70%.
        float progress = progressStart + ((1.0f - progressStart) * TaskManager.Progress);
        SetProgress(progress);
    }

    /// <summary>
    /// Ends a deferred load by hiding the screen, then running the done callback that the
    /// completion handler skipped.
    /// </summary>
    private void OnContinueButtonClicked()
    {
        Hide(false);
        if (onDoneCallback != null)
        {
            onDoneCallback();
        }
    }

    private bool ShowHint()
    {
        LoadHint hint = LoadHintLibrary.GetRandomHint();
        // With no eligible hint, the container stays hidden and false tells OnShow to use the big
        // logo.
        if (hint == null)
        {
            hintContainer.SetActive(false);
            return false;
        }

        hintContainer.SetActive(true);

        // The category label is optional in the layout, and a hint without a category gets an
        // empty title.
        if (hintCategoryText != null)
        {
            TextMeshProHelper.SetLocalizedText(hintCategoryText, hint.Category != null ? hint.Category.Title.Translation : string.Empty);
        }

        TextMeshProHelper.SetLocalizedText(hintText, hint.Content.Translation);
        return true;
    }
}

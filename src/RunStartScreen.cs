/*
 * Runs the screen shown before a run. It has an Idle view with a start button and a Select view
 * with a scrolling list of planes, where the player picks a plane and cycles its skins. The first
 * press of the start button opens Select on the saved skin. The next press checks that the plane
 * and skin are unlocked and raises OnStart, or otherwise shows a locked alert. selectedSkin is the
 * state all handlers share, and a choice is saved to Persistence only when the plane or skin in
 * question is unlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RunStartScreen : AbstractScreen<RunStartScreen> {
    [Header("Resources")]
    [SerializeField]
    private AnimationClip startIconIdleAnimation = default;
    [SerializeField]
    private AnimationClip startIconActiveAnimation = default;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Button", typeof(AudioSource), true)]
    private AudioSource selectPlaneSound = default;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Button", typeof(AudioSource), true)]
    private AudioSource switchSkinSound = default;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Button", typeof(AudioSource), true)]
    private AudioSource openSliderButtonSound = default;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Button", typeof(AudioSource), true)]
    private AudioSource startRunButtonSound = default;
    [SerializeField, AssetDropdown("Audio/SFX/UI/Button", typeof(AudioSource), true)]
    private AudioSource startRunFailedButtonSound = default;

    [Header("References")]
    [SerializeField]
    private RunStartPlane runStartPlaneTemplate = default;
    [SerializeField]
    private AnimatedButton startButton = default;
    [SerializeField]
    private AnimatedButton overlayButton = default;
    [SerializeField]
    private Animation startIconAnimation = default;
    [SerializeField]
    private ScrollRect scrollRect = default;
    [SerializeField]
    private AnimatedWidget sliderWidget = default;
    [SerializeField]
    private TextMeshProUGUI planeTitleText = default;
    [SerializeField]
    private GameObject planeTitleLock = default;
    [SerializeField]
    private FuelPriceContainer fuelPriceContainer = default;
    [SerializeField]
    private AnimatedWidget metricsContainer = default;
    [SerializeField]
    private NewRewardWidget runStartNewRewardWidget = default;
    [Space]
    [SerializeField]
    private VisualStateMachine visualStateMachine = default;

    public event Action<PlaneSkin> OnStart;

    private readonly List<RunStartPlane> planes = new List<RunStartPlane>();
    /// <summary>
    /// Ids of callers currently holding the start icon in its idle animation; SelectPlane starts
    /// the active animation only while this list is empty.
    /// </summary>
    private readonly List<string> suppressIconAnimationIds = new List<string>();

    private readonly List<PlaneMetricWidget> metricWidgets =
        new List<PlaneMetricWidget>();

    /// <summary>
    /// Set by SelectPlane and changed by plane clicks; the handlers below read it and its Plane.
    /// </summary>
    private PlaneSkin selectedSkin;

    public void Initialize(int fuelPrice, Reward runStartNewReward) {
        fuelPriceContainer.SetAmount(fuelPrice);

        // Metric widgets
        metricWidgets.AddRange(metricsContainer.GetComponentsInChildren<PlaneMetricWidget>(includeInactive: true));

        // New reward widget
        runStartNewRewardWidget.ClearRewards();

        // The widget is cleared first, so only this reward, if any, is shown.
        if (runStartNewReward != null)
        {
            runStartNewRewardWidget.AddReward(runStartNewReward);
        }

        runStartNewRewardWidget.UpdateVisibility();
    }

    public void Open(PlaneSkin planeSkin) {
        SelectPlane(planeSkin);
    }

    public void SuppressIconAnimation(string suppressId) {
        // AddDistinct makes a repeated id count once, so with ids "a" then "b", only "a" triggers
        // the crossfade to idle.
        suppressIconAnimationIds.AddDistinct(suppressId);

        if (suppressIconAnimationIds.Count == 1) {
            startIconAnimation.CrossFade(startIconIdleAnimation, 0.2f);
        }
    }

    public void UnsuppressIconAnimation(string suppressId) {
        // Unknown ids are ignored. The active animation resumes only when the last id is removed
        // and the screen is in Select.
        if (!suppressIconAnimationIds.Remove(suppressId)) {
            return;
        }

        if (suppressIconAnimationIds.Count > 0) {
            return;
        }

        if (visualStateMachine.CurrentStateId == "Select") {
            startIconAnimation.CrossFade(startIconActiveAnimation, 0.2f);
        }
    }

    protected override void OnInitialize() {
        // Creates one plane widget per loaded plane, each reporting clicks to OnPlaneClicked. The
        // template is destroyed afterwards, so this runs once.
        foreach (var creator in Plane.LoadAll()) {
            var runStartPlane = Instantiate(runStartPlaneTemplate, runStartPlaneTemplate.transform.parent);
            runStartPlane.Initialize(creator);
            runStartPlane.OnClick += OnPlaneClicked;
            planes.Add(runStartPlane);
        }

        Destroy(runStartPlaneTemplate.gameObject);
    }

    protected override void OnShow() {
        gameObject.SetActive(true);

        // Recomputed on each show from the slider's current width, so the hidden slider is offset
        // by its width plus 400 units along x.
        sliderWidget.HideOffset.x = sliderWidget.GetComponent<RectTransform>().rect.width + 400;

        // Main
        startButton.OnClick += OnStartButtonClicked;
        overlayButton.OnClick += OnOverlayButtonClicked;

        // Every show starts in Idle with no transition.
        GotoIdle(instant: true);
    }

    protected override void OnHide() {
        GotoIdle(instant: true);

        DeactivateAfterAnimatedHide();

        // Main
        startButton.OnClick -= OnStartButtonClicked;
        overlayButton.OnClick -= OnOverlayButtonClicked;

        AbstractScreen<BackScreen>.Instance.RemoveListener(OnScreenBack);
    }
    
    private void OnStartButtonClicked() {
        // From Idle, the first press only opens the selection on the saved skin. From Select, it
        // tries to start, checking the plane before the skin.
        if (visualStateMachine.CurrentStateId == "Idle") {
            SelectPlane(Persistence.SelectedPlaneSkin);

            Audio.PlaySound(openSliderButtonSound);
        } else {
            // A locked plane takes priority, so a locked plane with a locked skin shows the plane
            // alert.
            if (!RewardHelper.IsUnlocked(selectedSkin.Plane)) {
                ShowLockedPlaneAlert();

                Audio.PlaySound(startRunFailedButtonSound);
            }
            else if (!RewardHelper.IsUnlocked(selectedSkin)) {
                var iconId = "buyable-plane";
                var title = Localization.GetTranslation("popup-locked-skin-title");
                var info = Localization.GetTranslation("popup-locked-skin-info");
                var button = Localization.GetTranslation("popup-locked-skin-view");

                ShowLockedAlertScreen(selectedSkin, iconId, title, info, button);

                Audio.PlaySound(startRunFailedButtonSound);
            }
            else {
                Audio.PlaySound(startRunButtonSound);

                OnStart?.Invoke(selectedSkin);
            }
        }
    }

    private void SelectPlane(PlaneSkin skin) {
        selectedSkin = skin;

        // Passive selection highlights the plane without marking it active, so the first click on
        // it activates it rather than switching skins.
        UpdateSelectedPlane(isPassiveSelection: true, instant: true);

        planes.ForEach(x => x.UpdateLocked());

        visualStateMachine.SetState("Select", instant: false);

        // Jumps the active clip to its midpoint, so the following crossfade blends in from there.
        startIconAnimation[startIconActiveAnimation.name].normalizedTime = 0.5f;

        if (suppressIconAnimationIds.Count == 0) {
            startIconAnimation.CrossFade(startIconActiveAnimation, 0.1f);
        }

        var plane = planes.Find(x => x.Plane == selectedSkin.Plane);

        if (plane != null) {
            // Forces a layout pass, so the positions read below reflect the current layout.
            Canvas.ForceUpdateCanvases();

            // Takes the offset from the plane to the content origin in the scroll view's space;
            // adding half the viewport width centres the plane. For example, a plane 800 units
            // into the content in a 600-wide viewport gives -800 + 300 = -500, which is then
            // clamped to between minus the content width and 0.
            Vector2 pos =
            (Vector2)scrollRect.transform.InverseTransformPoint(scrollRect.content.position)
            - (Vector2)scrollRect.transform.InverseTransformPoint(plane.transform.position);

            pos.x += 0.5f * scrollRect.viewport.rect.width;
            pos.x = Mathf.Clamp(pos.x, -scrollRect.content.rect.width, 0f);
            pos.y = 0f;

            scrollRect.content.anchoredPosition = pos;
        }

        // Lets the back button return to Idle; GotoIdle removes this listener.
        AbstractScreen<BackScreen>.Instance.AddListener(OnScreenBack);
    }

    private void OnPlaneClicked(RunStartPlane runStartPlane) {
        // Clicking the current plane has three cases. A locked plane shows the alert, a passive
        // selection becomes active and shows metrics, and an already active one advances to the
        // next skin.
        if (runStartPlane.Plane == selectedSkin.Plane) {
            if (!RewardHelper.IsUnlocked(runStartPlane.Plane)) {
                ShowLockedPlaneAlert();
            }
            else if (!runStartPlane.IsActiveSelected) {
                ShowMetrics(selectedSkin);

                runStartPlane.SetSelected(isSelected: true, isPassive: false, instant: false);
            }
            else {
                selectedSkin = runStartPlane.Plane.GetNextSkin(selectedSkin);

                if (RewardHelper.IsUnlocked(selectedSkin)) {
                    // A locked skin is still shown and selected but not saved, so the saved skin
                    // is left as it was.
                    Persistence.SelectedPlaneSkin = selectedSkin;
                }

                runStartPlane.SetSelectedSkin(selectedSkin, instant: false);

                ShowMetrics(selectedSkin);

                UpdatePlaneTitle();

                Audio.PlaySound(switchSkinSound);
            }
        } else {
            var isPassiveSelection = true;

            // Switching planes resets to the plane's default skin, the one treated as the plane
            // itself.
            selectedSkin = runStartPlane.Plane.GetSkin(null);

            // Only an unlocked plane becomes the active, saved selection; a locked one is shown
            // passively.
            if (RewardHelper.IsUnlocked(runStartPlane.Plane)) {
                isPassiveSelection = false;

                Persistence.SelectedPlane = selectedSkin.Plane;
                Persistence.SelectedPlaneSkin = selectedSkin;
            }

            UpdateSelectedPlane(isPassiveSelection, instant: false);
            runStartPlane.SetSelectedSkin(selectedSkin, instant: false);

            UpdatePlaneTitle();

            ShowMetrics(selectedSkin);
            
            Audio.PlaySound(selectPlaneSound);
        }
    }

    private void OnOverlayButtonClicked() {
        GotoIdle();
    }

    private void OnScreenBack() {
        GotoIdle();
    }

    private void GotoIdle(bool instant = false) {
        visualStateMachine.SetState("Idle", instant);

        // The idle animation is cross-faded regardless of suppression.
        startIconAnimation.CrossFade(startIconIdleAnimation, 0.2f);

        AbstractScreen<BackScreen>.Instance.RemoveListener(OnScreenBack);

        metricsContainer.Hide(instant: instant);
    }

    private void UpdateSelectedPlane(bool isPassiveSelection, bool instant) {
        foreach (var planeWidget in planes) {
            var isCurrentPlane = planeWidget.Plane == selectedSkin.Plane;

            planeWidget.SetSelected(isCurrentPlane, isPassiveSelection, instant);

            if (isCurrentPlane) {
                planeWidget.SetSelectedSkin(selectedSkin, instant);
            } else {
                // Other planes get a null skin, which resets them to their own thumbnail.
                planeWidget.SetSelectedSkin(null, instant);
            }
        }

        UpdatePlaneTitle();
    }

    private void UpdatePlaneTitle() {
        TextMeshProHelper.SetLocalizedText(planeTitleText, selectedSkin.Title.Translation);
        // The lock icon shows when either the plane or the selected skin is locked.
        planeTitleLock.SetActive(!RewardHelper.IsUnlocked(selectedSkin.Plane)
            || !RewardHelper.IsUnlocked(selectedSkin)
        );
    }

    private void ShowLockedPlaneAlert() {
        // A locked plane that can be bought gets a different icon from a plainly locked one.
        var iconId = RewardHelper.IsBuyable(selectedSkin.Plane) ? "buyable-plane" : "locked-plane";
        var title = Localization.GetTranslation("popup-locked-plane-title");
        var info = Localization.GetTranslation("popup-locked-plane-info");
        var button = Localization.GetTranslation("popup-locked-plane-view");

        ShowLockedAlertScreen(selectedSkin, iconId, title, info, button);
    }

    private void ShowLockedAlertScreen(PlaneSkin targetPlaneSkin, string iconId, string title, string info, string button) {
        // The alert's button reads selectedSkin when pressed and raises OnStart with it, while the
        // open callback reports targetPlaneSkin to analytics.
        AlertScreen.Show(Analytics.ScreenCategory.RUN_START, Analytics.ScreenName.LOCKED_PLANE, title, info, iconId,
            () => Analytics.Service.DispatchUIScreenOpenedLockedPlane(targetPlaneSkin),
            selectedSkin.Thumbnail, button,
            () => OnStart?.Invoke(selectedSkin),
            null, null, null, 0, 0);
    }

    private void ShowMetrics(PlaneSkin skin) {
        metricsContainer.Show(instant: false);
        // Each metric widget is refreshed with the chosen skin every time the metrics are shown.
        metricWidgets.ForEach(x => x.SetPlaneSkin(skin));
    }
}

/*
 * Shows one plane in the run-start list with its skin markers, its selection state and a thumbnail
 * tinted by ownership. Initialize is called once per widget: it clones a marker for each skin and
 * then destroys the marker template. The owning screen drives SetSelected, SetSelectedSkin and
 * UpdateLocked, and listens to OnClick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RunStartPlane : MonoBehaviour {
    [Header("References")]
    [SerializeField]
    private PlaneThumbnailImage planeThumbImage = default;
    [SerializeField]
    private AnimatedButton planeButton = default;
    [SerializeField]
    private AnimatedWidget selectedVisual = default;
    [SerializeField]
    private RunStartPlaneSkin skinTemplate = default;
    [Space]
    [SerializeField]
    private GameObject skinsContainer = default;
    [Space]
    [SerializeField]
    private VisualStateMachine visualStateMachine = default;

    [Header("Settings")]
    [SerializeField]
    private Color planeBuyColor = default;
    [SerializeField]
    private Color planeLockedColor = default;

    public event Action<RunStartPlane> OnClick;

    private readonly List<RunStartPlaneSkin> skinVisuals = new List<RunStartPlaneSkin>();

    public Plane Plane { get; private set; }

    public bool IsActiveSelected => visualStateMachine.CurrentStateId == "ActiveSelected";

    public void Initialize(Plane plane) {
        this.Plane = plane;

        // Main visuals
        this.planeThumbImage.SetPlane(plane, plane.Thumbnail);
        planeButton.OnClick += OnButtonClicked;

        // Starts in Idle without a transition.
        SetSelected(false, false, true);

        foreach (var planeSkin in plane.Skins) {
            var skin = Instantiate(skinTemplate, skinTemplate.transform.parent);
            skin.Initialize(planeSkin);
            skinVisuals.Add(skin);
        }

        Destroy(skinTemplate.gameObject);
    }

    public void UpdateLocked() {
        var unlocked = RewardHelper.IsUnlocked(this.Plane);

        // Skin markers are shown only once the plane itself is unlocked.
        skinsContainer.SetActive(unlocked);

        skinVisuals.ForEach(x => x.UpdateLocked());
    }

    public void SetSelected(bool isSelected, bool isPassive, bool instant) {
        string stateId = "Idle";

        if (isSelected) {
            // A selected plane is either passive or active; IsActiveSelected is true only for the
            // active state.
            stateId = isPassive ? "PassiveSelected" : "ActiveSelected";
        }

        visualStateMachine.SetState(stateId, instant);
    }

    public void SetSelectedSkin(PlaneSkin skin, bool instant) {
        if (skin == null) {
            // A null skin selects the marker whose thumbnail matches the plane's own thumbnail and
            // shows the plane's base image.
            skinVisuals.ForEach(x => x.SetSelected(x.Skin.Thumbnail == this.Plane.Thumbnail, instant));
            planeThumbImage.SetPlane(this.Plane, this.Plane.Thumbnail);
        } else {
            skinVisuals.ForEach(x => x.SetSelected(x.Skin == skin, instant));
            planeThumbImage.SetPlane(this.Plane, skin.Thumbnail);
        }

        // The default skin is treated as the plane itself, so its lock state is the plane's.
        var reward = skin == null || skin == this.Plane.GetSkin(null)
            ? (IReward)this.Plane
            : skin;

        // Tint rule: an unlocked reward is white; a buyable reward, or a locked skin on an
        // unlocked plane, gets the buy color; anything else gets the locked color.
        if (RewardHelper.IsUnlocked(reward)) {
            planeThumbImage.Color = Color.white;
        }
        else if (RewardHelper.IsBuyable(reward)
                || RewardHelper.IsUnlocked(this.Plane))
        {
            planeThumbImage.Color = planeBuyColor;
        }
        else
        {
            planeThumbImage.Color = planeLockedColor;
        }
    }

    private void OnButtonClicked() {
        OnClick?.Invoke(this);
    }
}

/*
 * Marks one skin of a plane with locked or unlocked visuals and an Idle or Selected state. The
 * plane widget sets the skin once and then drives both.
 */
using UnityEngine;

public class RunStartPlaneSkin : MonoBehaviour {
    [Header("References")]
    [SerializeField]
    private GameObject lockedVisual = default;
    [SerializeField]
    private GameObject unlockedVisual = default;
    [Space]
    [SerializeField]
    private VisualStateMachine visualStateMachine = default;

    public PlaneSkin Skin { get; private set; }

    public void Initialize(PlaneSkin skin) {
        this.Skin = skin;
    }

    public void UpdateLocked() {
        var unlocked = RewardHelper.IsUnlocked(Skin);
        lockedVisual.SetActive(!unlocked);
        unlockedVisual.SetActive(unlocked);
    }

    public void SetSelected(bool isSelected, bool instant) {
        var stateId = isSelected ? "Selected" : "Idle";

        // Returns early when already in the requested state, so repeated calls with the same value
        // do nothing.
        if (visualStateMachine.CurrentStateId == stateId) {
            return;
        }

        visualStateMachine.SetState(stateId, instant);
    }
}

using UnityEngine;

/// <summary>
/// The "new" mark of a mission slot: it shows while the slot holds a mission the player has not
/// seen yet. It is checked on enable and whenever the slot's mission changes, so the mark stays
/// for the visit in which the mission is first seen.
/// </summary>
public class NewMissionWidget : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject newVisual;

    private MissionSlot slot;

    public void SetSlot(MissionSlot slot)
    {
        if (this.slot != null)
        {
            this.slot.OnMissionChanged -= UpdateVisibility;
        }

        this.slot = slot;

        if (slot != null)
        {
            slot.OnMissionChanged += UpdateVisibility;
        }

        UpdateVisibility();
    }

    private void OnEnable()
    {
        UpdateVisibility();
    }

    private void OnDestroy()
    {
        if (slot != null)
        {
            slot.OnMissionChanged -= UpdateVisibility;
        }
    }

    private void UpdateVisibility()
    {
        newVisual.SetActive(slot != null && slot.IsActive && !slot.IsVisited);
    }
}

/*
 * Shows each mission slot's progress for a short time, then hides itself. It builds one progress
 * widget per slot, once, and reuses them. Each show refreshes every widget and restarts the timer
 * that hides the screen.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionsProgressScreen : AbstractScreen<MissionsProgressScreen>
{
    [Header("References")]
    [SerializeField] private MissionProgressWidget missionWidgetTemplate;

    [Header("Settings")]
    [SerializeField] private float showDuration;

    private readonly List<MissionProgressWidget> missionWidgets = new List<MissionProgressWidget>();

    private UnityEngine.Coroutine showRoutine;

    #region AbstractScreen

    /// <summary>
    /// The template is cloned under its own parent, once per slot. After cloning, the template is
    /// destroyed, so only the per-slot widgets stay in the layout.
    /// </summary>
    protected override void OnInitialize()
    {
        foreach (MissionSlot slot in MissionSlot.Slots)
        {
            MissionProgressWidget missionWidget = Instantiate(missionWidgetTemplate, missionWidgetTemplate.transform.parent);
            missionWidget.Initialize(slot);
            missionWidgets.Add(missionWidget);
        }

        Destroy(missionWidgetTemplate.gameObject);
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);

        missionWidgets.ForEach(x => x.UpdateState());

        // Any earlier timer is stopped before a new one starts, so showing the screen again gives
        // it the full showDuration.
        StopShowRoutine();
        showRoutine = CoroutineHelper.Delay(showDuration, () => Hide(false));
    }

    protected override void OnHide()
    {
        // Stopping the timer here keeps a timer that is still pending from calling Hide again on a
        // screen that is already hiding.
        DeactivateAfterAnimatedHide();
        StopShowRoutine();
    }

    protected override void OnHideInstant()
    {
        StopShowRoutine();
        gameObject.SetActive(false);
    }

    #endregion

    private void StopShowRoutine()
    {
        if (showRoutine != null)
        {
            CoroutineHelper.Stop(showRoutine);
        }
    }
}

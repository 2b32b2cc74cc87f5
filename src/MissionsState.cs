/// <summary>
/// Shows the missions overview, completes the OpenMissions quest and marks every mission slot
/// visited on activation. Back calls ContinueQueue instead of naming a state, so it returns to
/// whatever the caller queued next, such as MenuState.
/// </summary>
public class MissionsState : AbstractState
{
    protected override void OnActivate()
    {
        AbstractScreen<MissionsScreen>.Instance.Show(Analytics.ScreenCategory.MISSIONS, Analytics.ScreenName.OVERVIEW);
        AbstractScreen<BackScreen>.Instance.AddListener(OnScreenBack);

        Persistence.CompleteQuest(Quest.OpenMissions);

        foreach (MissionSlot slot in MissionSlot.Slots)
            slot.MarkVisited();
    }

    protected override void OnDeactivate()
    {
        AbstractScreen<MissionsScreen>.Instance.Hide(false);
        AbstractScreen<BackScreen>.Instance.RemoveListener(OnScreenBack);
    }

    protected override void OnActiveUpdate()
    {
    }

    private void OnScreenBack()
    {
        fsm.ContinueQueue();
    }
}

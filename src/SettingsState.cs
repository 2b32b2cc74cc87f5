/// <summary>
/// Holds two settings states. ControlsSettingsState previews the plane input buttons under the
/// controls settings screen and returns to SettingsState when done. SettingsState shows the general
/// settings, hands the fsm to its screen, and advances the queue on back. Opening SettingsState
/// completes the open-settings quest once the introduction is done.
/// </summary>
public class ControlsSettingsState : AbstractState
{
    protected override void OnActivate()
    {
        AbstractScreen<TopBarScreen>.Instance.Hide(false);

        AbstractScreen<PlaneInputScreen>.Instance.Show();
        
        // The input screen is initialized only while time runs, so with a time scale of 0, as
        // PauseState sets it, Initialize is skipped here and in the delayed step.
        if(UnityEngine.Time.timeScale > 0.0f)
        {
            AbstractScreen<PlaneInputScreen>.Instance.Initialize();
        }
        
        AbstractScreen<PlaneInputScreen>.Instance.SetDropBombButtonVisible(false, true);
        AbstractScreen<PlaneInputScreen>.Instance.SetSteeringButtonsVisible(false, true);
        AbstractScreen<PlaneInputScreen>.Instance.SetThrottleButtonVisible(false, true);

        AbstractScreen<PlaneInputScreen>.Instance.HideHighlights();

        // One frame later the buttons are hidden again with a second argument of true and then
        // shown with false, repeating the hide calls made before the delay.
        CoroutineHelper.DelayFrame(() => 
        {
            if (UnityEngine.Time.timeScale > 0.0f)
            {
                AbstractScreen<PlaneInputScreen>.Instance.Initialize();
            }

            AbstractScreen<PlaneInputScreen>.Instance.SetOverlayVisible(false, true);
            AbstractScreen<PlaneInputScreen>.Instance.SetDropBombButtonVisible(false, true);
            AbstractScreen<PlaneInputScreen>.Instance.SetSteeringButtonsVisible(false, true);
            AbstractScreen<PlaneInputScreen>.Instance.SetThrottleButtonVisible(false, true);

            AbstractScreen<PlaneInputScreen>.Instance.SetDropBombButtonVisible(true, false);
            AbstractScreen<PlaneInputScreen>.Instance.SetSteeringButtonsVisible(true, false);
            AbstractScreen<PlaneInputScreen>.Instance.SetThrottleButtonVisible(true, false);
        });

        AbstractScreen<ControlsSettingsScreen>.Instance.Show(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.CONTROLS_SETTINGS);
        AbstractScreen<ControlsSettingsScreen>.Instance.OnDone += OnScreenDone;
    }

    protected override void OnDeactivate()
    {
        AbstractScreen<PlaneInputScreen>.Instance.Hide(false);
        AbstractScreen<ControlsSettingsScreen>.Instance.Hide(false);
        AbstractScreen<ControlsSettingsScreen>.Instance.OnDone -= OnScreenDone;
    }
    
    protected override void OnActiveUpdate()
    {
    }

    private void OnScreenDone()
    {
        // Uses QueueMode.None, so the move to SettingsState is not placed relative to the existing
        // queue the way QueueMode.Before entries are.
        fsm.GotoState<SettingsState>(false, QueueMode.None);
    }
}

public class SettingsState : AbstractState
{
    protected override void OnActivate()
    {
        AbstractScreen<SettingsScreen>.Instance.Initialize(fsm);
        AbstractScreen<SettingsScreen>.Instance.Show();

        AbstractScreen<BackScreen>.Instance.AddListener(OnScreenBack);

        AbstractScreen<TopBarScreen>.Instance.Show();

        // Opening settings before the introduction is completed does not count toward this quest.
        if (Persistence.IsQuestCompleted(Quest.CompleteIntroduction))
        {
            Persistence.CompleteQuest(Quest.OpenSettings);
        }
    }

    protected override void OnDeactivate()
    {
        AbstractScreen<SettingsScreen>.Instance.Hide(false);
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

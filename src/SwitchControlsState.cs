/// <summary>
/// Shows the invert-controls screen and, when the player continues, resumes the state machine's
/// queue instead of choosing a next state itself; the continue handler is added on activation and
/// removed on deactivation.
/// </summary>
public class SwitchControlsState : AbstractState
{
    protected override void OnActivate()
    {
        AbstractScreen<SwitchControlsScreen>.Instance.Show(Analytics.ScreenCategory.TUTORIAL, Analytics.ScreenName.INVERT_CONTROLS);
        AbstractScreen<SwitchControlsScreen>.Instance.OnContinue += OnScreenContinue;
    }
    protected override void OnDeactivate()
    {
        AbstractScreen<SwitchControlsScreen>.Instance.Hide(false);
        AbstractScreen<SwitchControlsScreen>.Instance.OnContinue -= OnScreenContinue;
    }
    protected override void OnActiveUpdate()
    {

    }
    private void OnScreenContinue()
    {
        fsm.ContinueQueue();
    }
}

/// <summary>
/// Shows the checkpoint screen for the landing strip passed in its data, set up with that strip's
/// stage. When the player continues, the strip is activated and the state machine moves to the next
/// queued state. The continue handler is added on activation and removed on deactivation, when the
/// screen is also hidden.
/// </summary>
public class SurvivalCheckpointState : AbstractStateWithData<SurvivalCheckpointState.StateData>
{
	public class StateData : AbstractStateData
	{
		public LandingStrip LandingStrip;

		public StateData(LandingStrip landingStrip)
		{
			LandingStrip = landingStrip;
		}
	}

	public SurvivalCheckpointState()
	{

	}

	protected override void OnActivate()
	{
		AbstractScreen<CheckpointActivatedScreen>.Instance.Initialize(stateData.LandingStrip.Stage);
		AbstractScreen<CheckpointActivatedScreen>.Instance.Show();
		AbstractScreen<CheckpointActivatedScreen>.Instance.OnContinue += OnScreenContinue;
	}

	protected override void OnDeactivate()
	{
		AbstractScreen<CheckpointActivatedScreen>.Instance.Hide();
		AbstractScreen<CheckpointActivatedScreen>.Instance.OnContinue -= OnScreenContinue;
	}

	protected override void OnActiveUpdate()
	{

	}

	private void OnScreenContinue()
	{
		stateData.LandingStrip.Activate();
		fsm.ContinueQueue();
	}
}

/*
 * Shows the competitive leagues screen and returns to the competitive start state, without mission
 * progress, on back. The back listener lives only between activation and deactivation.
 */
#pragma warning disable 649

public class CompetitiveLeaguesState : AbstractState
{
	public CompetitiveLeaguesState()
	{
	}


	protected override void OnActivate()
	{
		BackScreen.Instance.AddListener(OnScreenBack);
		CompetitiveLeaguesScreen.Instance.Show();
	}


	protected override void OnDeactivate()
	{
		BackScreen.Instance.RemoveListener(OnScreenBack);
		CompetitiveLeaguesScreen.Instance.Hide();
	}


	protected override void OnActiveUpdate()
	{
	}


	private void OnScreenBack()
	{
		fsm.GotoState<CompetitiveStartState, CompetitiveStartState.StateData>(new CompetitiveStartState.StateData(false));
	}
}

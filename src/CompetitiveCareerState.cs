/*
 * Shows the competitive career screen while active and sends the back action to the competitive
 * start state, passing false so that state shows no mission progress.
 */
#pragma warning disable 649

public class CompetitiveCareerState : AbstractState
{
	public CompetitiveCareerState()
	{
	}


	protected override void OnActivate()
	{
		CompetitiveCareerScreen.Instance.Show(Analytics.ScreenCategory.COMPETITIVE, Analytics.ScreenName.CAREER);
		BackScreen.Instance.AddListener(OnScreenBack);
	}


	protected override void OnActiveUpdate()
	{
	}


	protected override void OnDeactivate()
	{
		CompetitiveCareerScreen.Instance.Hide();
		BackScreen.Instance.RemoveListener(OnScreenBack);
	}


	private void OnScreenBack()
	{
		fsm.GotoState<CompetitiveStartState, CompetitiveStartState.StateData>(new CompetitiveStartState.StateData(false));
	}
}

/*
 * Shows the league result after a competitive match from the star total before the match, and
 * grants a reward when the total rose. Continue returns to the competitive start state with
 * mission progress shown.
 */
#pragma warning disable 649

public class CompetitivePromotionState : AbstractStateWithData<CompetitivePromotionState.StateData>
{
	public CompetitivePromotionState()
	{
	}


	protected override void OnActivate()
	{
		CompetitivePromotionScreen.Instance.Show(Analytics.ScreenCategory.COMPETITIVE, Analytics.ScreenName.PROMOTION);
		CompetitivePromotionScreen.Instance.OnContinue += OnScreenContinue;

		// Compares the given total with the current persisted stars, so a rise from 3 to 4
		// processes a reward transaction; an equal or lower total grants nothing.
		if (Persistence.CompetitiveLeagueStars > stateData.PreviousTotalStars)
		{
			Transaction transaction = new Transaction(TransactionName.WIN_COMPETITIVE_MATCH, 0, 10);
			transaction.Process(TransactionType.REWARD);
		}

		CompetitivePromotionScreen.Instance.Initialize(stateData.PreviousTotalStars, Persistence.CompetitiveLeagueStars);
	}


	protected override void OnDeactivate()
	{
		CompetitivePromotionScreen.Instance.Hide();
		CompetitivePromotionScreen.Instance.OnContinue -= OnScreenContinue;
	}


	protected override void OnActiveUpdate()
	{
	}


	private void OnScreenContinue()
	{
		fsm.GotoState<CompetitiveStartState, CompetitiveStartState.StateData>(new CompetitiveStartState.StateData(true), true);
	}


	public class StateData : AbstractStateData
	{
		public readonly int PreviousTotalStars;

		public StateData(int previousTotalStars)
		{
			PreviousTotalStars = previousTotalStars;
		}
	}
}

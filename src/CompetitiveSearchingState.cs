/*
 * Shows matchmaking while asking Competitive.Service for an opponent, and keeps the screen up for
 * at least minSearchingDuration seconds. On failure an alert leads back to the menu and gives back
 * the competitive fuel cost. On success it starts the match, announces the opponent and enters
 * gameplay one second later with the returned run data.
 */
using UnityEngine;

#pragma warning disable 649

public class CompetitiveSearchingState : AbstractState
{
	private float startSearchingDuration;
	[SerializeField]
	private float minSearchingDuration = 1f;


	protected override void OnActivate()
	{
		TopBarScreen.Instance.Hide();
		Audio.StopMusic(false);

		CompetitiveSearchingScreen.Instance.Show(Analytics.ScreenCategory.COMPETITIVE, Analytics.ScreenName.MATCHMAKING);
		startSearchingDuration = Time.realtimeSinceStartup;
		Competitive.Service.FindOpponent(OnOpponentFound);
	}


	protected override void OnDeactivate()
	{
	}


	protected override void OnActiveUpdate()
	{
	}


	private void OnOpponentFound(bool isSuccess, CompetitiveRunData competitiveRunData)
	{
		float searchingDuration = Time.realtimeSinceStartup - startSearchingDuration;
		// With the default 1 s minimum, a 0.3 s search waits 0.7 s more; a search longer than 1 s
		// gives a negative delay.
		CoroutineHelper.Delay(minSearchingDuration - searchingDuration, () =>
		{
			if (!isSuccess)
			{
				AlertScreen.Show(Analytics.ScreenCategory.COMPETITIVE, Analytics.ScreenName.NO_INTERNET,
					Localization.GetTranslation("competitive-searching-opponent-failed-title", new object[0]),
					Localization.GetTranslation("competitive-searching-opponent-failed-content", new object[0]),
					"alert", null, null, null, null,
					() => fsm.GotoState<MenuState>(true, QueueMode.None, false, () =>
					{
						// Taking minus the competitive fuel cost gives that amount of fuel back,
						// and the searching screen is hidden along with the menu transition.
						Persistence.TakeFuel(-Monetization.Instance.CompetitiveFuelCost);
						CompetitiveSearchingScreen.Instance.Hide();
					}));
				return;
			}

			Competitive.ProcessMatchStart();
			CompetitiveSearchingScreen.Instance.NotifyPlayerFound(competitiveRunData);
			Analytics.Service.DispatchMatchStarted(competitiveRunData);

			CoroutineHelper.Delay(1f, () => fsm.GotoState<CompetitiveGameplayState, CompetitiveGameplayState.StateData>(new CompetitiveGameplayState.StateData(competitiveRunData, false)), true);
		}, true);
	}
}

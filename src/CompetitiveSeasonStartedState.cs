/*
 * When a new season is pending, processes its start right away and reuses the season-ended screen
 * with season-started texts, the current league stars and the server date. Otherwise the queue
 * continues at once.
 */
using System;
using UnityEngine;

#pragma warning disable 649

public class CompetitiveSeasonStartedState : AbstractState
{
	[SerializeField, AssetDropdown("Audio/SFX/UI/Animation/Competitive", typeof(AudioSource))]
	private AudioSource showSound;


	protected override void OnActivate()
	{
		if (Competitive.IsNewSeasonPending)
		{
			// This runs before the screen is filled, so the stars shown are the values after the
			// season start.
			Competitive.ProcessSeasonStart();

			DateTime seasonDate = Competitive.ServerDate;
			CompetitiveSeasonEndedScreen.Instance.Initialize(Persistence.CompetitiveLeagueStars, "competitive-season-started-title", "competitive-season-started-best-rank", seasonDate);
			CompetitiveSeasonEndedScreen.Instance.Show();
			CompetitiveSeasonEndedScreen.Instance.OnContinue += OnContinue;

			Audio.PlaySound(showSound);
		}
		else
		{
			fsm.ContinueQueue();
		}
	}


	protected override void OnActiveUpdate()
	{
	}


	protected override void OnDeactivate()
	{
		CompetitiveSeasonEndedScreen.Instance.Hide();
		CompetitiveSeasonEndedScreen.Instance.OnContinue -= OnContinue;
	}


	private void OnContinue()
	{
		fsm.ContinueQueue();
	}
}

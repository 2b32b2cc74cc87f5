/*
 * When the competitive season has ended, shows the best star count stored for the last played
 * season and plays a sound. The season end is processed only when the player continues. Otherwise
 * the queue moves on at once.
 */
using System;
using UnityEngine;

#pragma warning disable 649

public class CompetitiveSeasonEndedState : AbstractState
{
	[SerializeField, AssetDropdown("Audio/SFX/UI/Animation/Competitive", typeof(AudioSource))]
	private AudioSource showSound;


	protected override void OnActivate()
	{
		if (Competitive.IsSeasonEnded)
		{
			DateTime seasonDate = Persistence.CompetitiveLastPlayedSeasonDate;
			// Stars are looked up by the date of the last played season, so the screen reports
			// that season's best.
			int highestStars = Persistence.GetCompetitiveSeasonHighestStars(seasonDate);

			CompetitiveSeasonEndedScreen.Instance.Show();
			CompetitiveSeasonEndedScreen.Instance.Initialize(highestStars, "competitive-season-ended-title", "competitive-season-ended-best-rank", seasonDate);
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
		Competitive.ProcessSeasonEnd();
		fsm.ContinueQueue();
	}


	private DateTime GetPreviousMonth(DateTime date)
	{
		return new DateTime(date.Year, date.Month, 1).AddMonths(-1);
	}
}

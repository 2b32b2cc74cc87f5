/*
 * A gameplay overlay exposing its stage title; hiding the screen hides the title first.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class SurvivalGameplayScreen : AbstractScreen<SurvivalGameplayScreen>
{
	[SerializeField]
	private SurvivalStageTitle stageTitle;

	public SurvivalStageTitle StageTitle { get { return stageTitle; } }

	protected override void OnInitialize()
	{
		// Nothing here yet
	}

	protected override void OnShow()
	{
		gameObject.SetActive(true);
	}

	protected override void OnHide()
	{
		stageTitle.Hide();
		
		gameObject.SetActive(false);
	}
}

/*
 * Shows a stage title with a score-bonus caption, using DOTween fades. The title fades in over 1
 * s, holds for 2 s, and fades out over 1 s. The bonus text fades in over 0.3 s after a 1 s delay,
 * then its counter is set, and it holds for 1.7 s before fading out over 1 s.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class SurvivalStageTitle : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI titleText;
	[SerializeField]
	private TextMeshProUGUI bonusText;
	[SerializeField]
	private AnimatedIntText animatedBonusText;

	void Awake()
	{
		titleText.alpha = 0f;
		bonusText.alpha = 0f;

		animatedBonusText.Prefix = Localization.GetTranslation("survival-stage-bonus-prefix");
		animatedBonusText.Postfix = Localization.GetTranslation("survival-stage-bonus-postfix");
	}

	void OnEnable()
	{
		Hide(instant: true);
	}

	public void Hide(bool instant = false)
	{
		titleText.DOKill();
		bonusText.DOKill();

		if(instant)
		{
			titleText.alpha = 0f;
			bonusText.alpha = 0f;
		}
		else
		{
			titleText.DOFade(0f, 0.5f);
			bonusText.DOFade(0f, 0.5f);
		}
	}
	
	public void ShowTitle(LocalizedText localizedText)
	{
		Hide(instant: true);

		titleText.SetLocalizedText(localizedText.Translation);

		// Bonus caption
		int scoreBonusPercentage = 0;
		SurvivalStage stage = LevelRunData.Instance.CurrentStage;
		if(stage != null)
		{
			// A multiplier of 1.25 gives 25; a missing stage leaves 0.
			scoreBonusPercentage = Mathf.RoundToInt((stage.ScoreMultiplier-1f) * 100);
		}

		// Reset to 0 so the counter starts from zero before the value is set once the caption is
		// visible.
		animatedBonusText.HardSetValue(0);

		titleText.DOKill();

		titleText.DOFade(1f, 1f).OnComplete(delegate() {
			
			titleText.DOFade(0f, 1f).SetDelay(2f);

		});

		bonusText.DOKill();

		bonusText.DOFade(1f, 0.3f).SetDelay(1f).OnComplete(delegate() {
			
			animatedBonusText.Value = scoreBonusPercentage;
			
			bonusText.DOFade(0f, 1f).SetDelay(1.7f);
		});
	}
}

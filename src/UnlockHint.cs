/*
 * Shows a localized hint for a reward's requirement, or hides itself when there is no reward or no
 * hint.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Text displaying a hint about unlocking
/// </summary>
[RequireComponent(typeof(LocalizedTextProUI))]
public class UnlockHint : MonoBehaviour 
{
	private LocalizedTextProUI text;
	
	public void Show(IReward reward)
	{
		if (reward == null || !reward.RewardRequirement.HasHint())
		{
			Hide();
			return;
		}

		// Awake has not run while the object is inactive, so Show fetches the component itself.
		if (text == null)
		{
			text = GetComponent<LocalizedTextProUI>();
			if (text == null)
			{
				return;
			}
		}

		// A callback rather than fixed text, so the hint is rebuilt on retranslation.
		text.LocalizedText.SetDynamicTranslation(() => RewardHelper.GetHint(reward));
		
		gameObject.SetActive(true);
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
	}

	void Awake()
	{
		text = GetComponent<LocalizedTextProUI>();
	}
}

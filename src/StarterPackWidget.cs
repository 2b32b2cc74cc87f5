/*
 * Fills the coin and fuel labels with the starter pack rewards from Monetization, rereading the
 * values every time the widget is enabled.
 */
using static Monetization;
using TMPro;
using UnityEngine;

public class StarterPackWidget : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI coinsText;
	[SerializeField]
	private TextMeshProUGUI fuelText;

	void OnEnable()
	{
		string coinsString = StringHelper.AbbreviateInt(Monetization.Instance.ShopStarterPackCoinReward, 4);
		string fuelString = Monetization.Instance.ShopStarterPackFuelMaxReward.ToString();

		TextMeshProHelper.SetLocalizedText(coinsText, Localization.GetTranslation("starter-pack-screen-coins", "amount", coinsString));
		TextMeshProHelper.SetLocalizedText(fuelText, Localization.GetTranslation("starter-pack-screen-fuel", "amount", fuelString));
	}
}

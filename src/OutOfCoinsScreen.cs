/*
 * Popup shown when the player lacks coins. It shows the size and localized price of the smallest
 * coin pack and offers three choices: buy coins, open the shop or view missions. Button handlers
 * are attached in OnShow and removed in OnHide. Each handler raises its event if a listener is set
 * and then hides the popup.
 */
using UnityEngine;
using TMPro;

public class OutOfCoinsScreen : AbstractPopup<OutOfCoinsScreen>
{
	//-----
	// Events
	//-----
	public event System.Action OnBuyCoins;
	public event System.Action OnOpenShop;
	public event System.Action OnViewMissions;

	//-----
	// Fields

	// References
	[Header("References")]
	[SerializeField] private TextMeshProUGUI buyCoinsInfoText = null;
	[Space]
	[SerializeField] private AnimatedButton buyCoinsButton = null;
	[SerializeField] private AnimatedButton shopButton = null;
	[SerializeField] private AnimatedButton missionsButton = null;


	//-----
	// Other
	protected override void OnInitialize()
	{
		// Intentionally left empty.
	}

	protected override void OnShow()
	{
		base.OnShow();

		Monetization.ShopCoinAmount shopCoinAmount = Monetization.Instance.SmallestShopCoinAmount;
		// The pack's coin count is shortened with the abbreviation helper and shown together with
		// the store's localized price for that same product.
		string amount = StringHelper.AbbreviateInt(shopCoinAmount.Coins, 4);
		string localizedPrice = InAppPurchases.GetLocalizedPrice(shopCoinAmount.ProductID);
		TextMeshProHelper.SetLocalizedText(buyCoinsInfoText, Localization.GetTranslation("out-of-coins-buy-coins-info", "coins", amount, "price", localizedPrice));

		gameObject.SetActive(true);

		buyCoinsButton.OnClick += OnBuyCoinsButtonClicked;
		shopButton.OnClick += OnShopButtonClicked;
		missionsButton.OnClick += OnMissionsButtonClicked;
	}

	protected override void OnHide()
	{
		base.OnHide();

		DeactivateAfterAnimatedHide();

		buyCoinsButton.OnClick -= OnBuyCoinsButtonClicked;
		shopButton.OnClick -= OnShopButtonClicked;
		missionsButton.OnClick -= OnMissionsButtonClicked;

		// Clearing all three events drops listeners from earlier showings, so callers must
		// subscribe again each time the popup is shown.
		this.OnBuyCoins = null;
		this.OnOpenShop = null;
		this.OnViewMissions = null;
	}

	private void OnBuyCoinsButtonClicked()
	{
		if (OnBuyCoins != null)
		{
			OnBuyCoins();
		}

		// Hiding comes after the callback, so the listener runs while the popup is still open;
		// OnHide then clears the events.
		Hide();
	}

	private void OnShopButtonClicked()
	{
		if (OnOpenShop != null)
		{
			OnOpenShop();
		}

		Hide();
	}

	private void OnMissionsButtonClicked()
	{
		if (OnViewMissions != null)
		{
			OnViewMissions();
		}

		Hide();
	}
}

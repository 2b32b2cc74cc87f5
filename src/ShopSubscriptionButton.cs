/*
 * A shop button for a subscription product that shows either a subscribe label with the localized
 * price, a subscribed label with a renewal or expiry date, or an unavailable label. UpdateStatus
 * refreshes that text and rewires the click handler. Removing OnButtonClicked and then adding it
 * back conditionally keeps at most one registration, and clicks are wired only while the product
 * is available and not yet subscribed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;

public class ShopSubscriptionButton : ShopButton
{
	[Header("Subscription")]
	[SerializeField]
	private TextMeshProUGUI subscriptionPriceText;

	public override void UpdateStatus()
	{
		UpdateSubscriptionPriceText();

		button.OnClick -= OnButtonClicked;

		if(!InAppPurchases.IsSubscribed(productId) && InAppPurchases.IsProductAvailable(productId))
		{
			button.OnClick += OnButtonClicked;
		}
	}

	private void UpdateSubscriptionPriceText()
	{
		if(InAppPurchases.IsProductAvailable(productId))
		{
			labelText.LocalizedText.Keyword = InAppPurchases.IsSubscribed(productId) ? "iap-subscribed" : "iap-subscribe";

			if(InAppPurchases.IsSubscribed(productId))
			{
				SubscriptionInfo subscriptionInfo = InAppPurchases.GetSubscriptionInfo(productId);
				// Null in Editor
				string date = (subscriptionInfo == null) ? "[test in Unity Editor]" : subscriptionInfo.getExpireDate().ToString(" MMM d, yyyy");

				// Both branches insert the same date; only the wording differs between ending and
				// renewing subscriptions.
				if(InAppPurchases.IsSubscriptionEnding(productId))
				{
					TextMeshProHelper.SetLocalizedText(subscriptionPriceText, Localization.GetTranslation("subscription-info-expires-in", "date", date));
				}
				else
				{
					TextMeshProHelper.SetLocalizedText(subscriptionPriceText, Localization.GetTranslation("subscription-info-renews-in", "date", date));
				}
				
				subscriptionPriceText.gameObject.SetActive(true);
			}
			else
			{
				string price = InAppPurchases.GetLocalizedPrice(productId);
				TextMeshProHelper.SetLocalizedText(subscriptionPriceText, Localization.GetTranslation("subscription-screen-price", "price", price));
				subscriptionPriceText.gameObject.SetActive(true);
			}
		}
		else
		{
			labelText.LocalizedText.Keyword = "iap-unavailable";

			subscriptionPriceText.gameObject.SetActive(false);
		}
	}
}

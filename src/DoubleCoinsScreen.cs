/*
 * Popup that offers double coins through a purchase or a rewarded ad, showing the product's
 * localized price. Each button raises its event and then hides the popup. OnHide clears both
 * events, so listeners subscribe again for each showing.
 */
using System;
using UnityEngine;

public class DoubleCoinsScreen : AbstractPopup<DoubleCoinsScreen>
{
   public event Action OnBuy;
   public event Action OnAd;

   [Header("References")]
   [SerializeField]
   private AnimatedButton buyButton;
   [SerializeField]
   private TMPro.TextMeshProUGUI priceText;
   [SerializeField]
   private AnimatedButton adButton;

   protected override void OnInitialize()
   {
      // Empty
   }

   protected override void OnShow()
   {
      base.OnShow();

      gameObject.SetActive(true);

      buyButton.OnClick += OnBuyButtonClicked;
      adButton.OnClick += OnAdButtonClicked;

      TextMeshProHelper.SetLocalizedText(priceText,
         InAppPurchases.GetLocalizedPrice(InAppPurchases.ProductID.double_coins, false));
   }

   protected override void OnHide()
   {
      base.OnHide();
      DeactivateAfterAnimatedHide();

      buyButton.OnClick -= OnBuyButtonClicked;
      adButton.OnClick -= OnAdButtonClicked;

      OnBuy = null;
      OnAd = null;
   }

   private void OnBuyButtonClicked()
   {
      if (OnBuy != null)
         OnBuy();

      // The event is raised before Hide, so handlers run while subscribers are still attached.
      // Hide then clears them.
      Hide();
   }

   private void OnAdButtonClicked()
   {
      if (OnAd != null)
         OnAd();

      Hide();
   }
}

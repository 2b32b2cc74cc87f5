using System;
using TMPro;
using UnityEngine;

public class SubscriptionInfoScreen : AbstractPopup<SubscriptionInfoScreen>
{
#region Inspector

    [Header("References")]
    [SerializeField]
    private TextMeshProUGUI infoText = null;

    [Space]
    [SerializeField]
    private AnimatedButton buyButton = null;

    [SerializeField]
    private AnimatedButton privacyButton = null;

    [SerializeField]
    private AnimatedButton termsButton = null;

#endregion

#region Public Events

    public event Action OnBuy;

#endregion

#region Unity Callbacks

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        base.OnShow();
        ScreenShowRecorder.DispatchScreenShow(this, Analytics.ScreenCategory.SHOP, Analytics.ScreenName.SHOP_SUBSCRIPTION_INFO);
        gameObject.SetActive(true);

        var price = InAppPurchases.GetLocalizedPrice(InAppPurchases.ProductID.subscription_2, false);
        string translation = "subscription-info-screen-agreement";
#if UNITY_ANDROID
        translation += "-android";
#endif
        TextMeshProHelper.SetLocalizedText(infoText, Localization.GetTranslation(translation, "price", price));

        privacyButton.OnClick += OnPrivacyButtonClicked;
        termsButton.OnClick += OnTermsButtonClicked;
        buyButton.OnClick += OnBuyButtonClicked;
    }

    protected override void OnHide()
    {
        base.OnHide();
        gameObject.SetActive(false);

        buyButton.OnClick -= OnBuyButtonClicked;
        privacyButton.OnClick -= OnPrivacyButtonClicked;
        termsButton.OnClick -= OnTermsButtonClicked;

        OnBuy = null;
    }

#endregion

#region Private Methods

    private void OnBuyButtonClicked()
    {
        OnBuy?.Invoke();
    }

    private void OnPrivacyButtonClicked()
    {
        OpenUrl("https://www.publisher.example/legal/privacy/");
    }

    private void OnTermsButtonClicked()
    {
        OpenUrl("https://www.publisher.example/legal/tos/");
    }

    private void OpenUrl(string url)
    {
        Analytics.Service.DispatchUIClickedOutOfGame(Analytics.ScreenName.SHOP_SUBSCRIPTION_INFO, url);
        Application.OpenURL(url);
    }

#endregion
}

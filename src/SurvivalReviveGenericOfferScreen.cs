/*
 * Popup offering a revive either for a shown price or free through a subscription or a free-revive
 * purchase. Clicks on its two buttons are forwarded to OnRevive and OnContinue. Initialize sets
 * the labels separately from showing.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;

public class SurvivalReviveGenericOfferScreen : AbstractPopup<SurvivalReviveGenericOfferScreen>
{
  #region Exposed Fields

  [Header("References")]
  [SerializeField]
  private AnimatedButton continueButton;

  [SerializeField]
  private AnimatedButton reviveButton;

  [Space]
  [SerializeField]
  private GameObject payTextContainer;

  [SerializeField]
  private GameObject freeBySubscriptionTextContainer;

  [SerializeField]
  private GameObject freeByIAPTextContainer;

  [Space]
  [SerializeField]
  private GameObject priceContainer;

  [SerializeField]
  private TextMeshProUGUI priceText;

  #endregion

  #region Public Events

  public Action OnContinue;
  public Action OnRevive;

  #endregion

  #region High Level Interface

  /// <summary>
  /// The subscription label wins when both flags are true, and either flag hides the pay text and
  /// price. Example: subscription false, free-revive purchase true shows only the purchase label.
  /// </summary>
  public void Initialize(int price, bool hasSubscription, bool hasFreeReviveIAP)
  {
    priceText.SetLocalizedText(StringHelper.AbbreviateInt(price, 4));

    freeByIAPTextContainer.SetActive(hasFreeReviveIAP && !hasSubscription);
    freeBySubscriptionTextContainer.SetActive(hasSubscription);

    bool isFree = hasSubscription || hasFreeReviveIAP;
    payTextContainer.SetActive(!isFree);
    priceContainer.SetActive(!isFree);
  }

  protected override void OnInitialize()
  {
  }

  protected override void OnShow()
  {
    gameObject.SetActive(true);

    // Subscribed here and removed in OnHide, so each show must be paired with a hide or clicks
    // fire twice.
    reviveButton.OnClick += OnReviveButtonClicked;
    continueButton.OnClick += OnContinueButtonClicked;
  }

  protected override void OnHide()
  {
    reviveButton.OnClick -= OnReviveButtonClicked;
    continueButton.OnClick -= OnContinueButtonClicked;

    gameObject.SetActive(false);
  }

  #endregion

  #region Utilities

  private void OnReviveButtonClicked()
  {
    OnRevive?.Invoke();
  }

  private void OnContinueButtonClicked()
  {
    OnContinue?.Invoke();
  }

  #endregion
}

/*
 * Presents one in-app purchase offer in a popup. ShowIfNeeded gathers the offers the player does
 * not yet own and picks one by a persistent rotating index; ShowOffer builds the button for a
 * product, and pressing it hides the popup and starts a purchase or the subscription info. onDone
 * is the continuation of every path, including those where no popup is shown. One static button
 * reference ensures each new offer replaces the previous button.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

public class ShopOfferScreen : AbstractPopup<ShopOfferScreen>
{
#region Inspector

    [Header("Resources")]
    [SerializeField]
    private ShopButton buttonPrefabSmall = null;

    [SerializeField]
    private ShopButton buttonPrefabStarterPack = null;

    [SerializeField]
    private ShopButton buttonPrefabSubscribe = null;

    [Space]
    [SerializeField]
    private GameObject doubleCoinsIcon = null;

    [Header("References")]
    [SerializeField]
    private Transform buttonContainer = null;

#endregion

#region Private Fields

    /// <summary>
    /// Static so the static entry points can destroy the previous button before making the next
    /// one.
    /// </summary>
    private static ShopButton instantiatedButton;

#endregion

#region Public Methods

    public static void ShowIfNeeded(Action onDone)
    {
        // Until the PlaySurvival quest is completed no offer is shown and onDone runs at once.
        if (!Persistence.IsQuestCompleted(Quest.PlaySurvival))
        {
            onDone();
            return;
        }

        DestroyButton();

        // Candidates are added in a fixed order: starter pack, subscription, double coins; each is
        // left out once owned.
        List<InAppPurchases.ProductID> offers = new List<InAppPurchases.ProductID>();
        if (!Persistence.IsQuestCompleted(Quest.BuyStarterPack))
        {
            offers.Add(InAppPurchases.ProductID.starter_pack);
        }

        if (!InAppPurchases.IsSubscribed(InAppPurchases.ProductID.subscription_2))
        {
            offers.Add(InAppPurchases.ProductID.subscription_2);
        }

        if (!Persistence.IsQuestCompleted(Quest.BuyDoubleCoins))
        {
            offers.Add(InAppPurchases.ProductID.double_coins);
        }

        // Nothing left to offer, so the flow continues immediately.
        if (offers.Count == 0)
        {
            onDone();
            return;
        }

        InAppPurchases.ProductID offerToPresent =
            offers.GetAtIndex(Persistence.ShopOfferIndex, true);
        ShowOffer(offerToPresent, onDone);
        // The index advances after each presented offer, so the next call picks a different
        // position in the candidate list.
        Persistence.ShopOfferIndex++;
    }

    public static void ShowOffer(InAppPurchases.ProductID productId, Action onDone)
    {
        // Removes any earlier button so the container never holds two offers.
        DestroyButton();

        ShopOfferScreen instance = Instance;
        switch (productId)
        {
            // Pressing the button hides the popup and buys the starter pack; on success the shop
            // screen refreshes its buttons before onDone runs. onDone is also passed as
            // BuyProduct's last callback, so the flow continues on that path too.
            case InAppPurchases.ProductID.starter_pack:
                InstantiateButton(instance.buttonPrefabStarterPack)
                    .Initialize(
                        InAppPurchases.ProductID.starter_pack,
                        Quest.BuyStarterPack,
                        ShopButton.ButtonType.Pay,
                        () =>
                    {
                        Instance.Hide(false);
                        StateHelper.BuyProduct(null, InAppPurchases.ProductID.starter_pack, true, () =>
                        {
                            ShopScreen.Instance.UpdateButtonsStatus();
                            onDone();
                        }, onDone);
                    });
                break;

            case InAppPurchases.ProductID.subscription_2:
                // Subscription uses Quest.None and, when pressed, opens the subscription info
                // screen with onDone as its continuation instead of buying directly.
                InstantiateButton(instance.buttonPrefabSubscribe)
                    .Initialize(
                        InAppPurchases.ProductID.subscription_2,
                        Quest.None,
                        ShopButton.ButtonType.Pay,
                        () =>
                        {
                            Instance.Hide(false);
                            StateHelper.ShowSubscriptionInfo(null, onDone);
                        });
                break;

            case InAppPurchases.ProductID.double_coins:
                // Double coins uses the small prefab, which takes its icon and its localization
                // keys here.
                InstantiateButton(instance.buttonPrefabSmall)
                    .Initialize(instance.doubleCoinsIcon, "product-double-coins-title",
                        "product-double-coins-info", InAppPurchases.ProductID.double_coins,
                        Quest.BuyDoubleCoins, ShopButton.ButtonType.Pay, () =>
                        {
                            Instance.Hide(false);
                            StateHelper.BuyProduct(null, InAppPurchases.ProductID.double_coins, false, () =>
                            {
                                ShopScreen.Instance.UpdateButtonsStatus();
                                onDone();
                            }, onDone);
                        });
                break;

            // An unknown product shows nothing and continues at once.
            default:
                onDone();
                return;
        }

        Instance.Show(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.SHOP_OFFER);
        // Leaving the popup with back also ends the flow through onDone.
        Instance.OnBack += () => onDone();
    }

#endregion

#region Unity Callbacks

    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        base.OnShow();
        gameObject.SetActive(true);
    }

    protected override void OnHide()
    {
        base.OnHide();
        // Deactivation waits for the hide animation to finish.
        DeactivateAfterAnimatedHide();
    }

#endregion

#region Private Methods

    private static ShopButton InstantiateButton(ShopButton prefab)
    {
        // The button is placed under the singleton's container and remembered so DestroyButton can
        // remove it.
        instantiatedButton = Object.Instantiate(prefab, Instance.buttonContainer);
        return instantiatedButton;
    }

    private static void DestroyButton()
    {
        if (instantiatedButton != null)
        {
            // Unity destroys the object at the end of the frame, but the reference is cleared now
            // so a second call does nothing.
            Destroy(instantiatedButton.gameObject);
            instantiatedButton = null;
        }
    }

#endregion
}

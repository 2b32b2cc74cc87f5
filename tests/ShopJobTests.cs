/*
 * Tests the shop end to end through the PlayerRun helpers: each test starts a fresh game, reaches
 * ShopState from the menu, the top bar or the start-of-session queue, and presses buttons that it
 * reads from screen fields by name. The page shown is checked through the ShopScreen's scroll
 * snap, and grants are checked through Persistence quests, coins and the purchase count. Buy needs
 * its page's tab pressed first, then the product button, then ContinuePending to close the pending
 * popup. Purchases are expected to be granted only after useFakeStoreAlways is set, and Snap is
 * also used by SurvivalJobTests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using UnityEngine.UI.Extensions;
using Xunit;
using static PlayerRun;

/// <summary>The shop from the menu, the start-of-session offer, purchases and ads.</summary>
public class ShopJobTests
{
    [Fact]
    public void TheShopShowsItsPagesInOrder() => InFreshGame(() =>
    {
        OpenShop();
        // The pagination list runs in page order, so a tab's index is also its page index for
        // Snap().CurrentPage and Tab.
        var tabs = (List<ShopPageButton>)Screen<ShopScreen>().Get("pagination");
        Assert.Equal(new[] { "shop-page-starter", "shop-page-perks", "shop-page-subscription", "shop-page-coins", "shop-page-free-stuff" },
            tabs.Select(t => t.Page.PageKey));
        // Opening the shop from the menu lands on page 1 (perks), not on the starter page at index
        // 0.
        Assert.Equal(1, Snap().CurrentPage);

        // Tab 3 is the coins page, so the snap moves to page 3.
        tabs[3].Button("button").Press();
        Assert.Equal(3, Snap().CurrentPage);
        AssertClean();
    });

    [Fact]
    public void TheTopBarsCoinAndFuelButtonsOpenTheirShopPages() => InFreshGame(() =>
    {
        ToMenu("Returning");
        Screen<TopBarScreen>().Button("coinShopButton").Press();
        Until("ShopState");
        // The coin button opens page 3 (coins), and the fuel button below opens page 1 (perks).
        Assert.Equal(3, Snap().CurrentPage);
        Back();
        Until("MenuState");
        Screen<TopBarScreen>().Button("fuelShopButton").Press();
        Until("ShopState");
        Assert.Equal(1, Snap().CurrentPage);
        AssertClean();
    });

    [Fact]
    public void TheOfferQueuedAfterSurvivalIsRefusedByTheStoreAndGrantsNothing() => InFreshGame(() =>
    {
        // The "SurvivalPlayed" save queues the shop offer once the title is touched.
        Start("SurvivalPlayed", "EnterState");
        Touch();
        Until("ShopOfferState");
        Assert.True(Screen<ShopOfferScreen>().IsShowing);

        Offered().Button("button").Press();
        // The store switch is left off here, so the purchase is refused: no quest is completed and
        // coins stay at 0.
        ContinuePending();
        Until("MenuState");
        Assert.False(Screen<PendingScreen>().IsShowing);
        Assert.False(Persistence.IsQuestCompleted(Quest.BuyStarterPack));
        Assert.Equal(0, Persistence.Coins);
        AssertClean();
    });

    [Fact]
    public void WithTheStoreSwitchEachProductIsGranted() => InFreshGame(() =>
    {
        OpenShop();
        // Set before any Buy, so that each purchase below completes and is granted.
        StandardPurchasingModule.Instance().useFakeStoreAlways = true;
        var buttons = (List<ShopButton>)Screen<ShopScreen>().Get("buttons");
        var starterPack = buttons[0].GetComponentInChildren<StarterPackWidget>();
        Assert.Equal(new[] { "1000 coins", "+5 fuel tank size" }, new[] { Text(starterPack, "coinsText"), Text(starterPack, "fuelText") });
        // The store stand-in answers no price.
        Assert.Equal(" per month", Text(buttons[4], "subscriptionPriceText"));
        // Buttons 1 to 3 sit on page 1 and buttons 5 to 7 on page 3, so each Buy presses the
        // matching tab first.
        Buy(1, buttons[1]);
        Buy(1, buttons[2]);
        Buy(1, buttons[3]);
        Buy(3, buttons[5]);
        Buy(3, buttons[6]);
        Buy(3, buttons[7]);
        Tab(2);
        // The subscription goes through SubscriptionInfoScreen's buy button instead of going
        // straight to ContinuePending.
        buttons[4].Button("button").Press();
        Screen<SubscriptionInfoScreen>().Button("buyButton").Press();
        ContinuePending();
        // Once subscribed, the price text shows the renewal date one month after today in UTC.
        Assert.Equal("Renews on" + System.DateTime.UtcNow.AddMonths(1).ToString(" MMM d, yyyy"), Text(buttons[4], "subscriptionPriceText"));
        buttons[4].Button("button").Press();
        // After subscribing, a further press on the subscription button no longer opens the info
        // screen.
        Assert.False(Screen<SubscriptionInfoScreen>().IsShowing);
        Buy(0, buttons[0]);
        Until("RewardState");
        // The rewards: the starter pack's plane, then the subscriber's title.
        Screen<RewardScreen>().Button("continueButton").Press();
        Screen<RewardScreen>().Button("continueButton").Press();
        Until("MenuState");

        // A product is granted only once its receipt is validated (InAppPurchases.ProcessPurchase).
        Assert.All(new[] { Quest.BuyUnlimitedFuel, Quest.BuyDoubleCoins, Quest.BuyFirstReviveFree, Quest.Subscribe, Quest.BuyStarterPack },
            q => Assert.True(Persistence.IsQuestCompleted(q), q.ToString()));
        // The three coin packs (10000, 50000 and 500000) plus the starter pack's 1000 coins.
        Assert.Equal(10000 + 50000 + 500000 + 1000, Persistence.Coins);
        // Seven Buy calls plus the subscription make 8 purchases.
        Assert.Equal(8, Persistence.InAppPurchasesCount);
        AssertClean();
    });

    [Fact]
    public void AnAdWithNoFillFailsAndWithTheAdSwitchPays() => InFreshGame(() =>
    {
        OpenShop();
        var freeCoins = ((List<ShopButton>)Screen<ShopScreen>().Get("buttons"))[8];
        Buy(4, freeCoins);
        // No ad can fill yet, so watching fails and no coins are paid.
        Assert.Equal(0, Persistence.Coins);

        IronSource.Agent.StandInAdAvailable = true;
        // Two frames let the ad availability take effect before the next try.
        Frames(2);
        Buy(4, freeCoins);
        Assert.Equal(Monetization.Instance.ShopAdwatchCoinReward, Persistence.Coins);
        AssertClean();
    });

    static void OpenShop()
    {
        ToMenu("Returning");
        Screen<MenuScreen>().Button("shopButton").Press();
        Until("ShopState");
    }

    // The offer's button, in the popup's button container.
    internal static ShopButton Offered() => ((UnityEngine.Transform)Screen<ShopOfferScreen>().Get("buttonContainer")).GetComponentInChildren<ShopButton>();

    /// <summary>
    /// Internal so that SurvivalJobTests can check which shop page the subscribe button opened.
    /// </summary>
    internal static HorizontalScrollSnap Snap() => (HorizontalScrollSnap)Screen<ShopScreen>().Get("scrollSnap");

    static void Tab(int page) => ((List<ShopPageButton>)Screen<ShopScreen>().Get("pagination"))[page].Button("button").Press();

    // A tap on the page's tab, on the button, and on the pending popup's continue once it finished.
    static void Buy(int page, ShopButton button)
    {
        Tab(page);
        button.Button("button").Press();
        ContinuePending();
    }
}

/*
 * Drives the profile edit screen from the player's start: each fact reaches the menu on a save,
 * opens the titles or the avatars tab and presses buttons as a finger would, then checks the local
 * profile, the coins in Persistence and the logged errors. OpenTitles, OpenAvatars and Deals read
 * the edit screen's fields by name through Get, so they run only once the edit state has been
 * entered and given time to settle. The subscriber fact borrows the shop tests' offered widget and
 * PlayerRun's pending-popup helper.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using Xunit;
using static PlayerRun;

/// <summary>Profile edit, from the player's start. The save Savings is a returning player with 1500
/// coins.</summary>
public class ProfileJobTests
{
    [Fact]
    public void ChooseAndBuyATitleThenLeave() => InFreshGame(() =>
    {
        ToMenu("Savings");
        var cards = OpenTitles();
        // Selecting an owned title sets the profile's title key at once, with no reward screen in
        // between.
        cards.First(card => card.Title.Key == "title-firefighter").Button("selectButton").Press();
        Assert.Equal("title-firefighter", LocalProfileData.Instance.TitleKey);

        var veteran = cards.First(card => card.Title.Key == "title-veteran");
        // The purchase opens the reward screen, which is continued before the coins are read: the
        // save's 1500 less the title's 150 leaves 1350.
        veteran.Button("buyButton").Press();
        Screen<RewardScreen>().Button("continueButton").Press();
        Assert.Equal(1500 - 150, Persistence.Coins);
        Assert.True(ProfileTitle.Load("title-veteran").IsUnlocked());
        // Once the title is owned, its card hides the buy button.
        Assert.False(Shows(veteran.Button("buyButton")));

        // The overlay button closes the edit screen and takes the FSM back to the menu.
        Screen<ProfileEditScreen>().Button("overlayButton").Press();
        Until("MenuState");
        AssertClean();
    });

    [Fact]
    public void ChooseAndBuyAnAvatar() => InFreshGame(() =>
    {
        ToMenu("Savings");
        OpenAvatars();
        var inventory = (ProfileEditAvatarInventoryWidget)Screen<ProfileEditScreen>().Get("avatarInventoryWidget");
        ((AnimatedButton)inventory.Items[1].Get("button")).Press();
        Assert.Equal("avatar-smokejumper", LocalProfileData.Instance.AvatarKey);

        Deals()[0].Button("buyButton").Press();
        Screen<RewardScreen>().Button("continueButton").Press();
        Assert.Equal(1500 - 100, Persistence.Coins);
        // Deals is read anew here rather than kept from before, so the check sees the widget list
        // as it stands after the buy.
        Assert.False(Shows(Deals()[0].Button("buyButton")));
        // Inactive items are left out, so the sequence holds just the avatars the inventory shows
        // after the purchase, in item order.
        Assert.Equal(new[] { "avatar-pilot", "avatar-smokejumper", "avatar-captain" },
            inventory.Items.Where(item => item.gameObject.activeSelf).Select(item => ((ProfileAvatar)item.Get("avatar")).Key));
        AssertClean();
    });

    [Fact]
    public void TooFewCoinsOpensOutOfCoins() => InFreshGame(() =>
    {
        ToMenu("Savings");
        OpenAvatars();
        // This deal costs more than the 1500 coins, so the buy opens the out-of-coins popup and
        // leaves both the coins and the avatar's lock as they were.
        Deals()[1].Button("buyButton").Press();

        Assert.True(Screen<OutOfCoinsScreen>().IsShowing);
        Assert.Equal(1500, Persistence.Coins);
        Assert.False(ProfileAvatar.Load("avatar-ace").IsUnlocked());
        AssertClean();
    });

    [Fact]
    public void TheSubscribersTitleUnlocksOnlyOnceTheSubscriptionIsPaid() => InFreshGame(() =>
    {
        ToMenu("Returning");
        var subscriber = OpenTitles().First(card => card.Title.Key == "title-subscriber");
        // The store is not set to pay yet, so this first subscription ends in the pending popup's
        // failure and the title stays locked.
        Subscribe(subscriber);
        Assert.False(ProfileTitle.Load("title-subscriber").IsUnlocked());

        // With the fake store always used, the second subscription is paid, so a reward screen
        // follows and the title becomes selectable.
        StandardPurchasingModule.Instance().useFakeStoreAlways = true;
        Subscribe(subscriber);
        Screen<RewardScreen>().Button("continueButton").Press();
        subscriber.Button("selectButton").Press();
        Assert.Equal("title-subscriber", LocalProfileData.Instance.TitleKey);
        AssertClean();
    });

    // The card's subscribe, the offer's button, the subscription's buy and the pending popup's continue.
    static void Subscribe(ProfileCustomizationWidget card)
    {
        card.Button("subscribeButton").Press();
        ShopJobTests.Offered().Button("button").Press();
        Screen<SubscriptionInfoScreen>().Button("buyButton").Press();
        ContinuePending();
    }

    static List<ProfileCustomizationWidget> OpenTitles()
    {
        Screen<ProfileScreen>().Button("titleButton").Press();
        Until("ProfileEditState");
        // The 30 frames after entering the state let the edit screen settle before its widgets are
        // read or pressed.
        Frames(30);
        return (List<ProfileCustomizationWidget>)Screen<ProfileEditScreen>().Get("customizationWidgets");
    }

    static void OpenAvatars()
    {
        Screen<ProfileScreen>().Button("avatarButton").Press();
        Until("ProfileEditState");
        Frames(30);
    }

    /// <summary>
    /// The deal widgets sit one level down, inside the edit screen's avatar deals widget; the cast
    /// gives the list its element type.
    /// </summary>
    static List<ProfileEditAvatarDealWidget> Deals() =>
        (List<ProfileEditAvatarDealWidget>)Screen<ProfileEditScreen>().Get("avatarDealsWidget").Get("activeDealWidgets");
}

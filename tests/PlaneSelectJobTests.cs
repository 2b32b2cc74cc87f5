/*
 * Drives plane select from the menu through the PlayerRun helpers. The tests cover selecting the
 * owned plane, buying a plane and then its skin with a save's coins and flying it, refusals for
 * too few coins and for a locked plane, and the starter pack offered from a plane's info. TapPlane
 * and TapSkin find the screen's icons and skin buttons through Get and press their animated
 * buttons. TapPlane also waits until the scroll has centered on the plane it pressed.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static PlayerRun;

/// <summary>Plane select from the menu: selecting an owned plane, buying planes and skins with
/// coins, and what a locked plane offers.</summary>
public class PlaneSelectJobTests
{
    [Fact]
    public void AnOwnedPlaneIsSelected() => InFreshGame(() =>
    {
        OpenPlaneSelect("Returning");
        Screen<PlaneSelectScreen>().Button("selectButton").Press();
        Until("MenuState");
        Assert.Equal("plane-firefly", Persistence.SelectedPlane.Title.Keyword);
        AssertClean();
    });

    [Fact]
    public void APlaneAndThenItsSkinAreBoughtWithEnoughCoins() => InFreshGame(() =>
    {
        OpenPlaneSelect("Savings");
        Plane scooper = TapPlane("plane-scooper");
        Screen<PlaneSelectScreen>().Button("buyButton").Press();
        Assert.True(scooper.IsUnlocked());
        // The Savings save holds enough for both buys: 500 coins remain after the plane and none
        // after the skin.
        Assert.Equal(500, Persistence.Coins);

        // The plane's last skin is the one bought.
        PlaneSkin sunset = scooper.Skins.Last();
        TapSkin(sunset);
        Screen<PlaneSelectScreen>().Button("buyButton").Press();
        Assert.True(sunset.IsUnlocked());
        Assert.Equal(0, Persistence.Coins);
        // Buying the skin also selects it.
        Assert.Same(sunset, Persistence.SelectedPlaneSkin);

        // The bought plane flies a level with its own stats.
        Back();
        Until("MenuState");
        LevelJobTests.OpenPack(0);
        LevelJobTests.OpenFirstLevel();
        LevelJobTests.Play();
        var controller = Object.FindObjectOfType<PlaneController>();
        Assert.Equal("plane-scooper", controller.Plane.Title.Keyword);
        // The settings from Get(null) are the base; the scooper's stats raise its max engine speed
        // by 1 above it.
        Assert.Equal(PlaneControllerSettings.Get(null).MaxEngineSpeed + 1, controller.Settings.MaxEngineSpeed);
        AssertClean();
    });

    [Fact]
    public void TooFewCoinsShowOutOfCoinsAndALockedBundleOffersNeitherBuyNorSelect() => InFreshGame(() =>
    {
        OpenPlaneSelect("Returning");
        var screen = Screen<PlaneSelectScreen>();
        Plane hornet = TapPlane("plane-hornet");
        Assert.False(Shows(screen.Button("buyButton")));
        // The hornet shows neither a buy button nor a select button.
        Assert.False(Shows(screen.Button("selectButton")));

        Plane scooper = TapPlane("plane-scooper");
        screen.Button("buyButton").Press();
        // Pressing buy without enough coins opens the out-of-coins screen and unlocks neither
        // plane.
        Assert.True(Screen<OutOfCoinsScreen>().IsShowing);
        Assert.False(scooper.IsUnlocked());
        Assert.False(hornet.IsUnlocked());
        AssertClean();
    });

    [Fact]
    public void TheStarterPackPlanesInfoOffersTheStarterPackWhichGrantsItOnlyOncePaid() => InFreshGame(() =>
    {
        OpenPlaneSelect("Returning");
        Plane pelican = TapPlane("plane-pelican");
        Screen<PlaneSelectScreen>().Button("infoButton").Press();
        ShopJobTests.Offered().Button("button").Press();
        ContinuePending();
        // Without the fake store the first purchase doesn't go through: the plane stays locked and
        // the coins stay at 0.
        Assert.False(pelican.IsUnlocked());
        Assert.Equal(0, Persistence.Coins);

        // Unity IAP's fake store completes purchases, so the second attempt reaches the reward
        // screen.
        StandardPurchasingModule.Instance().useFakeStoreAlways = true;
        Screen<PlaneSelectScreen>().Button("infoButton").Press();
        ShopJobTests.Offered().Button("button").Press();
        ContinuePending();
        Screen<RewardScreen>().Button("continueButton").Press();
        Assert.True(pelican.IsUnlocked());
        Assert.Same(pelican, Persistence.SelectedPlane);
        // The coins, starting from 0, equal the pack's coin reward, and the fuel maximum is the
        // initial maximum plus the pack's fuel reward, checked to one decimal place.
        Assert.Equal(Monetization.Instance.ShopStarterPackCoinReward, Persistence.Coins);
        Assert.Equal(Monetization.Instance.InitialFuelMax + Monetization.Instance.ShopStarterPackFuelMaxReward, Persistence.GetFuel(true), 1);
        AssertClean();
    });

    static void OpenPlaneSelect(string save)
    {
        ToMenu(save);
        Screen<MenuScreen>().Button("planeSelectButton").Press();
        Until("PlaneSelectState");
    }

    // A tap on the plane's icon in the scroll, then the time the scroll takes to settle on it.
    static Plane TapPlane(string title)
    {
        var scroll = (PlaneIconScroll)Screen<PlaneSelectScreen>().Get("planeIconScroll");
        // Each icon holds its Plane and the VisualIcon whose animated button is pressed.
        foreach (var icon in (IList)scroll.Get("planeIcons"))
        {
            var plane = (Plane)icon.Get("Plane");
            if (plane.Title.Keyword == title)
            {
                ((Component)icon.Get("VisualIcon")).Button("animatedButton").Press();
                Frames(30);
                Assert.Same(plane, scroll.CenteredPlane);
                return plane;
            }
        }
        // A title with no icon in the scroll throws, naming that title.
        throw new System.ArgumentException(title);
    }

    static void TapSkin(PlaneSkin skin)
    {
        // Every button showing the given skin is pressed; if none matches, nothing happens, and no
        // frames are waited.
        foreach (var button in (IList)Screen<PlaneSelectScreen>().Get("skinButtons"))
            if (((PlaneSkinButton)button).Skin == skin)
                ((PlaneSkinButton)button).Button("animatedButton").Press();
    }
}

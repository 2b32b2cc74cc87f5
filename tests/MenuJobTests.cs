/*
 * Drives the game from a player's save to the main menu and presses its buttons as a finger would.
 * It checks the state each button reaches, the alerts for locked modes, a coin reward that is paid
 * only once, and the out-of-fuel screen's ad flow. Each test runs inside InFreshGame and ends with
 * AssertClean, using the PlayerRun helpers brought in by the static using. The out-of-fuel test
 * first builds a save folder with SaveWithNoFuel and passes that folder's path to ToMenu in place
 * of a save name.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static PlayerRun;

/// <summary>The main menu's buttons, and the out-of-fuel popup, from the player's start.</summary>
public class MenuJobTests
{
    [Fact]
    public void EachMenuButtonGoesToItsStateAndBack() => InFreshGame(() =>
    {
        ToMenu("Returning");
        MenuButton("settingsButton").Press();
        Until("SettingsState");
        Back();
        Until("MenuState");
        MenuButton("missionsButton").Press();
        Until("MissionsState");
        Back();
        Until("MenuState");
        // The profile edit state opens from the profile screen's title button, not from a button
        // on the menu screen.
        Screen<ProfileScreen>().Button("titleButton").Press();
        Until("ProfileEditState");
        Frames(30);
        Back();
        Until("MenuState");
        AssertClean();
    });

    [Fact]
    public void FollowUsPaysItsCoinsOnce() => InFreshGame(() =>
    {
        ToMenu("Returning");
        int coins = Persistence.Coins;
        MenuButton("followUsButton").Press();
        Frames(200);
        // The coins are compared only after ContinuePending, so the reward is expected once the
        // pending screen has been passed.
        ContinuePending();
        Assert.Equal(coins + Monetization.Instance.ShopVisitFacebookCoinReward, Persistence.Coins);
        // A second press must bring up no pending screen and leave the coins at the single reward
        // counted above.
        MenuButton("followUsButton").Press();
        Frames(200);
        Assert.False(Screen<PendingScreen>().IsShowing);
        Assert.Equal(coins + Monetization.Instance.ShopVisitFacebookCoinReward, Persistence.Coins);
        AssertClean();
    });

    [Fact]
    public void LockedModesShowTheirAlerts() => InFreshGame(() =>
    {
        ToMenu("Returning");
        var alert = Screen<AlertScreen>();
        // The modes' own buttons hide with their unlocked visuals: a finger finds only the locked ones.
        Assert.ThrowsAny<Xunit.Sdk.XunitException>(() => MenuButton("survivalButton").Press());
        Assert.False(Shows(MenuButton("competitiveButton")));
        MenuButton("lockedSurvivalButton").Press();
        Assert.Equal("Survival is locked", Text(alert, "titleText"));
        Assert.Equal("Collect 3 stars in the levels to unlock survival.", Text(alert, "infoText"));
        // The survival alert shows none of its main buttons, so Back is the only way to close it.
        Assert.DoesNotContain((List<AnimatedButton>)alert.Get("mainButtons"), Shows);
        Back();
        Frames(60);
        Assert.False(alert.IsShowing);
        MenuButton("lockedCompetitiveButton").Press();
        Assert.True(alert.IsShowing);
        Assert.Equal("Competitive is locked", Text(alert, "titleText"));
        Assert.Equal("Reach level 5.", Text(alert, "infoText"));
        // Besides the requirement text, the competitive alert shows the player's progress toward
        // it.
        Assert.Equal("1/5", Text(alert, "progressText"));
        // Neither alert moves the game out of the menu state.
        Assert.Equal("MenuState", State);
        AssertClean();
    });

    [Fact]
    public void OutOfFuelRefuelsWithAnAd() => InFreshGame(() =>
    {
        ToMenu(SaveWithNoFuel());
        MenuButton("survivalButton").Press();
        Until("SurvivalStartState");
        PressStart();
        var screen = Screen<OutOfFuelScreen>();
        var states = (VisualStateMachine)screen.Get("visualStateMachine");
        Assert.Equal("out-of-fuel", states.CurrentStateId);
        screen.Button("adButton").Press();
        // On the press, the visual state machine goes from out-of-fuel to loading and hides the ad
        // button, so it can't be pressed twice.
        Assert.Equal("loading", states.CurrentStateId);
        Assert.False(Shows(screen.Button("adButton")));
        Frames(60);
        // With no ad available, the wait ends in the failed state rather than a refuel.
        Assert.Equal("failed", states.CurrentStateId);
        // Once the agent reports an ad, the two frames give the screen time to pick that up before
        // the ad button is pressed again.
        IronSource.Agent.StandInAdAvailable = true;
        Frames(2);
        screen.Button("adButton").Press();
        Frames(90);
        Assert.Equal("refueled", states.CurrentStateId);
        // After the refuel, the fuel reads back at the maximum that Monetization allows.
        Assert.Equal(Monetization.Instance.GetMaxFuel(), Persistence.GetFuel(true));
        screen.Button("continueButton").Press();
        Assert.False(screen.IsShowing);
        AssertClean();
    });

    static AnimatedButton MenuButton(string field) => Screen<MenuScreen>().Button(field);

    // The Survivor save (survival unlocked) of a player who has just spent all the fuel (full
    // again in 2.5 hours: the fuel is kept as a time), in a folder of its own (Start takes a
    // folder's path as well as a name).
    static string SaveWithNoFuel()
    {
        // The player's Saves folder sits beside the Resources root, so the Survivor save's
        // PlayerPrefs.json is read from there and parsed as JSON.
        string root = Path.GetDirectoryName(Resources.rootPath);
        var save = JObject.Parse(File.ReadAllText(Path.Combine(root, "player", "Saves", "Survivor", "PlayerPrefs.json")));
        // The refill time is written in the round-trip "o" format, 2.5 hours after the current
        // local time.
        save["strings"]["TimeTillFullFuel"] = System.DateTime.Now.AddHours(2.5).ToString("o");
        // A new GUID for each call gives every run its own folder, so no two runs write the same
        // save file.
        string folder = Path.Combine(Path.GetTempPath(), "no-fuel-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "PlayerPrefs.json"), save.ToString());
        return folder;
    }
}

using System.Collections.Generic;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using Xunit;
using static PlayerRun;

/// <summary>The settings pages, support and notifications, from the player's start: menu →
/// settings, a tab, then its widgets, as a finger would.</summary>
public class SettingsJobTests
{
    [Fact]
    public void TheGeneralPageOpensTheAboutLinkAndReplaysTheIntroduction() => InFreshGame(() =>
    {
        var page = OpenSettings("Returning", "GENERAL");
        // The ghost toggle starts on (its pref defaults to 1), and one tap stores 0.
        Tap(Widget<SettingsToggle>(page, "settings-ghost-toggle"));
        Tap(Widget<SettingsButton>(page, "settings-about-button"));
        Assert.Equal(0, PlayerPrefs.GetInt("GhostsEnabled", 1));
        Assert.Equal("http://studio.example/", Application.lastOpenedURL);
        Tap(Widget<SettingsButton>(page, "settings-tutorial-button"));
        // The tutorial button leaves settings for the introduction's gameplay state.
        Until("IntroductionGameplayState");
        AssertClean();
    });

    [Fact]
    public void TheAudioTogglesAreStoredAndReadOnTheNextStart()
    {
        InFreshGame(() =>
        {
            var page = OpenSettings("Returning", "AUDIO");
            var music = Widget<SettingsToggle>(page, "settings-music-toggle");
            // On the Returning save music starts on, so one tap turns it off.
            Assert.True(music.IsOn);
            Tap(music);
            Tap(Widget<SettingsToggle>(page, "settings-sfx-toggle"));
            Assert.False(music.IsOn);
            Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled", 1));
            Assert.Equal(0, PlayerPrefs.GetInt("SFXEnabled", 1));
            AssertClean();
        });
        InFreshGame(() =>
        {
            // Again starts on the folder the first run left, holding the prefs written when that
            // run quit.
            var page = OpenSettings(Again, "AUDIO");
            Assert.False(Widget<SettingsToggle>(page, "settings-music-toggle").IsOn);
            Assert.False(Widget<SettingsToggle>(page, "settings-sfx-toggle").IsOn);
            AssertClean();
        });
    }

    [Fact]
    public void TheControlsPageInvertsSteeringAndItsSlidersResizeTheButtons() => InFreshGame(() =>
    {
        var page = OpenSettings("Returning", "CONTROLS");
        Tap(Widget<SettingsToggle>(page, "settings-steering-toggle"));
        // One tap on the steering toggle stores 1 for inverse steering.
        Assert.Equal(1, PlayerPrefs.GetInt("InverseSteeringEnabled"));
        Tap(Widget<SettingsButton>(page, "settings-controls-settings-button"));
        Until("ControlsSettingsState");
        var controls = Screen<ControlsSettingsScreen>();
        // Setting a slider's value fires its change handler, which writes the pref during the
        // assignment: the prefs are checked with no frame run in between.
        Shown((UnityEngine.UI.Slider)controls.Get("sizeSlider")).value = 1f;
        Shown((UnityEngine.UI.Slider)controls.Get("spacingSlider")).value = 0.5f;
        Assert.Equal(350, PlayerPrefs.GetInt("GameButtonSize"));
        Assert.Equal(95, PlayerPrefs.GetInt("GameButtonSpacing"));
        // The reset button brings the size back to 225 while the spacing is not asserted here.
        controls.Button("sizeResetButton").Press();
        Assert.Equal(225, PlayerPrefs.GetInt("GameButtonSize"));
        controls.Button("doneButton").Press();
        Until("SettingsState");
        AssertClean();
    });

    [Fact]
    public void ACancelledFacebookLoginLeavesTheSocialToggleOff() => InFreshGame(() =>
    {
        var page = OpenSettings("Returning", "SOCIAL");
        var facebook = Widget<SettingsToggle>(page, "settings-login-facebook-button");
        Tap(facebook);
        Frames(120);
        Assert.Equal("Not connected", ((TMPro.TextMeshProUGUI)Screen<PendingScreen>().Get("titleText")).text);
        ContinuePending();
        Assert.False(Screen<PendingScreen>().IsShowing);
        // With the login cancelled, the toggle stays off.
        Assert.False(facebook.IsOn);
        AssertClean();
    });

    [Fact]
    public void TheSupportPageOpensZendeskAndCopiesTheUserId() => InFreshGame(() =>
    {
        var page = OpenSettings("Returning", "SUPPORT");
        var log = new List<string>();
        Application.logMessageReceived += (condition, stackTrace, type) => log.Add(condition);
        Tap(Widget<SettingsButton>(page, "support-new-message-button"));
        Tap(Widget<SettingsButton>(page, "support-show-faq-button"));
        Tap(Widget<SettingsButton>(page, "support-inbox-button"));
        ((AnimatedButton)page.GetComponentInChildren<SettingsCopyLabel>().Get("button")).Press();
        // The new-request line notes that cloud save is not enabled for this save.
        Assert.Equal(new[] { "Zendesk: new request (Cloud save is not enabled.)", "Zendesk: help center", "Zendesk: request list" }, log.Where(l => l.StartsWith("Zendesk")));
        // The copy button puts the signed-in user's id on the clipboard; the next check rules out
        // both being empty.
        Assert.Equal(Authentication.Service.LocalUserId, UniClipboard.GetText());
        Assert.NotEmpty(UniClipboard.GetText());
        AssertClean();
    });

    [Fact]
    public void NotificationsAreScheduledWithTheirTextsAndCancelledPerToggle() => InFreshGame(() =>
    {
        // The FiresFlushed save leaves a report reward, a refuel and a mission respawn, each
        // scheduling notifications.
        var page = OpenSettings("FiresFlushed", "NOTIFICATIONS");
        string report = Localization.GetTranslation("local-notification-report-reward-fires-flushed-title");
        string refueled = Localization.GetTranslation("local-notification-refueled-title");
        string mission = Localization.GetTranslation("local-notification-mission-respawn-title");
        // Distinct folds repeated notifications of one kind into one title, in order of first
        // appearance.
        Assert.Equal(new[] { report, refueled, mission }, NotificationManager.Pending.Select(n => n.Title).Distinct());
        Assert.All(NotificationManager.Pending, n => Assert.NotEmpty(n.Message));
        Tap(Widget<SettingsToggle>(page, "settings-notifications-refueled"));
        // Turning one kind off cancels only that kind's notifications.
        Assert.DoesNotContain(refueled, NotificationManager.Pending.Select(n => n.Title));
        Tap(Widget<SettingsToggle>(page, "settings-notifications-report"));
        Tap(Widget<SettingsToggle>(page, "settings-notifications-mission-spawn"));
        Assert.Empty(NotificationManager.Pending);
        // Turning the refuel toggle back on schedules its notifications again, and only those.
        Tap(Widget<SettingsToggle>(page, "settings-notifications-refueled"));
        Assert.Equal(new[] { refueled }, NotificationManager.Pending.Select(n => n.Title));
        AssertClean();
    });

    // The menu's settings button, then the tab with the id: its page.
    internal static SettingsPage OpenSettings(string save, string tabId)
    {
        ToMenu(save);
        Screen<MenuScreen>().Button("settingsButton").Press();
        Until("SettingsState");
        // Passing true includes inactive children, so a tab is found even when its object is not
        // active.
        var tab = Screen<SettingsScreen>().GetComponentsInChildren<AnimatedTab>(true).First(t => t.Id == tabId);
        tab.Button("button").Press();
        // The page is the SettingsPage component on the content object that the tab holds.
        return ((GameObject)tab.Get("content")).GetComponent<SettingsPage>();
    }

    // The page's toggle or button with that title key.
    internal static T Widget<T>(SettingsPage page, string titleKey) where T : Component =>
        page.GetComponentsInChildren<T>().Single(w => ((LocalizedTextProUI)w.Get("titleText")).LocalizedText.Keyword == titleKey);

    /// <summary>
    /// Every settings toggle and button is pressed through its child animated button, which also
    /// waits out the press animation.
    /// </summary>
    internal static void Tap(Component widget) => widget.Button("animatedButton").Press();
}

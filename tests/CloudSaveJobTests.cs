using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static PlayerRun;
using static SettingsJobTests;

/// <summary>Cloud save from the player's start, through the social page's Facebook toggle with the
/// sign-in stand-in letting the login through.</summary>
public class CloudSaveJobTests
{
    const string CloudFile = "GameSparksCloud.json";

    /// <summary>A player with no cloud save connects: the local save goes up, and so does a finished
    /// level's progress. A new device on the same account connects into the conflict screen: the cloud
    /// save restores that progress, the local one stays and goes up.</summary>
    [Fact]
    public void ConnectingUploadsTheProgressAndANewDeviceChoosesTheCloudOrTheLocalSave()
    {
        InFreshGame(() =>
        {
            var facebook = ConnectFacebook(null);
            ContinuePending();
            Assert.True(facebook.IsOn);
            Assert.Contains("forcing a save to the cloud", Assert.Single(Logged));
            Assert.Equal(0, (int)Cloud()["Metadata"]["Coins"]);
            Logged.Clear();
            Back();
            Until("MenuState");
            LevelJobTests.OpenPack(0);
            LevelJobTests.OpenFirstLevel();
            LevelJobTests.Play();
            LevelJobTests.FlushAndFinish();
            Assert.True(Persistence.Coins > 0);
            Assert.Equal(Persistence.Coins, (int)Cloud()["Metadata"]["Coins"]);
            Assert.Contains(Cloud()["Ints"], i => (string)i["keyName"] == "Level Forest-1 Score" && (int)i["value"] == 3);
            AppContext.SetData(CloudFile, File.ReadAllText(Path.Combine(Application.persistentDataPath, CloudFile)));
            AssertClean();
        });
        InFreshGame(() =>
        {
            var facebook = ConnectFacebook((string)AppContext.GetData(CloudFile));
            var conflict = Screen<CloudSaveConflictScreen>();
            int coins = (int)Cloud()["Metadata"]["Coins"];
            Assert.Equal(coins.ToString(), Text((Component)conflict.Get("cloudSaveWidget"), "coinsText"));
            Assert.Equal("0", Text((Component)conflict.Get("localSaveWidget"), "coinsText"));
            Choose("cloudSaveWidget");
            Assert.True(facebook.IsOn);
            Assert.Equal(coins, Persistence.Coins);
            Assert.Equal(3, PlayerPrefs.GetInt("Level Forest-1 Score"));
            Assert.True(Persistence.IsQuestCompleted(Quest.CompleteIntroduction));
            AssertClean();
        });
        InFreshGame(() =>
        {
            var facebook = ConnectFacebook((string)AppContext.GetData(CloudFile));
            Choose("localSaveWidget");
            Assert.True(facebook.IsOn);
            Assert.Equal(0, Persistence.Coins);
            Assert.Equal(0, (int)Cloud()["Metadata"]["Coins"]);
            Assert.DoesNotContain(Cloud()["Ints"], i => (string)i["keyName"] == "Level Forest-1 Score");
            AssertClean();
        });
    }

    // On the Returning save (a new device holding the account's cloud save, if given), a tap on the
    // social page's Facebook toggle with the login let through.
    static SettingsToggle ConnectFacebook(string cloud)
    {
        Facebook.Unity.FB.StandInLoginAccepted = true;
        var page = OpenSettings("Returning", "SOCIAL");
        if (cloud != null)
            File.WriteAllText(Path.Combine(Application.persistentDataPath, CloudFile), cloud);
        var facebook = Widget<SettingsToggle>(page, "settings-login-facebook-button");
        Tap(facebook);
        Frames(60);
        return facebook;
    }

    // A tap on one side of the conflict screen, then the pending popup's continue.
    static void Choose(string side)
    {
        var conflict = Screen<CloudSaveConflictScreen>();
        Assert.True(conflict.IsShowing);
        Shown((UnityEngine.UI.Button)((Component)conflict.Get(side)).Get("button")).onClick.Invoke();
        ContinuePending();
        Assert.False(conflict.IsShowing);
    }

    // The save the GameSparks stand-in keeps as the cloud save.
    static JToken Cloud() => JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, CloudFile)))["save"];
}

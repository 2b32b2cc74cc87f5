/*
 * Drives the title screen from the saved game named in Start: the SessionQueue save runs each due
 * popup in turn, and a valid-build list that leaves out the running build brings up the forced
 * update.
 */
using UnityEngine;
using Xunit;
using static PlayerRun;

/// <summary>The title screen and the start-of-session queue, from the player's start.</summary>
public class TitleJobTests
{
    [Fact]
    public void TheQueueShowsEachPopupThatIsDueThenTheMenu() => InFreshGame(() =>
    {
        Start("SessionQueue", "EnterState");
        Touch();
        // Touching the title starts the queue, and the first popup due is the report reward.
        Until("ReportRewardState");
        Screen<ReportRewardScreen>().Button("continueButton").Press();
        Until("CloudSaveReminderState");
        Screen<CloudSaveReminderScreen>().Button("connectButton").Press();
        // Connecting takes time before its pending popup can be continued.
        Frames(90);
        ContinuePending();
        Until("ShopOfferState");
        // Back turns down the shop offer and moves on to the season screens.
        Back();
        Until("CompetitiveSeasonEndedState");
        // The tap-to-continue button stays hidden until the season screen has played for a while,
        // hence the wait of 45 frames.
        Assert.False(Shows(Screen<CompetitiveSeasonEndedScreen>().Button("tapToContinueButton")));
        Frames(45);
        Screen<CompetitiveSeasonEndedScreen>().Button("tapToContinueButton").Press();
        Until("RewardState");
        Screen<RewardScreen>().Button("continueButton").Press();
        Until("CompetitiveSeasonStartedState");
        Frames(45);
        Screen<CompetitiveSeasonEndedScreen>().Button("tapToContinueButton").Press();
        Until("MenuState");
        // Coins from the queue's rewards add up to 48 starting from this save.
        Assert.Equal(48, Persistence.Coins);
        Assert.True(Persistence.IsQuestCompleted(Quest.SeenCloudSaveReminder));
        Assert.False(Competitive.IsSeasonEnded || Competitive.IsNewSeasonPending);
        AssertClean();
    });

    [Fact]
    public void AnOutdatedBuildShowsTheForcedUpdate() => InFreshGame(() =>
    {
        // The valid builds as the remote settings would send them once a newer build is out.
        Resources.Load<Game>("Other/Game").Set("validBuildVersions", "2.0.0");
        Start("Returning", "EnterState");
        Touch();
        // The forced update screen replaces the title's continue prompt.
        Assert.True(Screen<ForceUpdateScreen>().gameObject.activeSelf);
        Assert.False(((GameObject)Screen<EnterScreen>().Get("continueVisual")).activeSelf);
        Screen<ForceUpdateScreen>().Button("updateButton").Press();
        // Going back from the store returns to the title, with the continue prompt shown again and
        // the state still EnterState.
        Back();
        Assert.True(((GameObject)Screen<EnterScreen>().Get("continueVisual")).activeSelf);
        Assert.Equal("EnterState", State);
        AssertClean();
    });
}

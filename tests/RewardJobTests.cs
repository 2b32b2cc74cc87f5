using UnityEngine;
using Xunit;
using static PlayerRun;

/// <summary>Rewards from the title's queue: the report reward and the level-up rewards.</summary>
public class RewardJobTests
{
    [Fact]
    public void AReportRewardDoubledByAnAdPaysTwice() => InFreshGame(() =>
    {
        Start("ReportDue", "EnterState");
        Touch();
        Until("ReportRewardState");
        var report = Screen<ReportRewardScreen>();
        Assert.Equal(40, report.CoinReward);
        IronSource.Agent.StandInAdAvailable = true;
        report.Button("adButton").Press();
        Screen<DoubleCoinsScreen>().Button("adButton").Press();
        // 90 frames, 1.5 s of game time, let the ad end and the pending popup show its result.
        Frames(90);
        ContinuePending();
        // The doubled reward is 40 × 2 = 80, and the ad button is hidden afterwards.
        Assert.Equal(80, report.CoinReward);
        Assert.False(Shows(report.Button("adButton")));
        report.Button("continueButton").Press();
        Until("MenuState");
        Assert.Equal(80, Persistence.Coins);
        // Once paid, the report reward cannot be collected again.
        Assert.False(Persistence.CanCollectReportReward());
        AssertClean();
    });

    [Fact]
    public void WithNoAdTheDoubleFailsAndTheReportPaysOnce() => InFreshGame(() =>
    {
        Start("ReportDue", "EnterState");
        Touch();
        Until("ReportRewardState");
        var report = Screen<ReportRewardScreen>();
        report.Button("adButton").Press();
        Screen<DoubleCoinsScreen>().Button("adButton").Press();
        var pending = Screen<PendingScreen>();
        // Right after the press, while the ad is pending, the popup shows no continue button.
        Assert.DoesNotContain((System.Collections.Generic.List<AnimatedButton>)pending.Get("continueButtons"), Shows);
        Frames(90);
        // With no ad, after the 90 frames the popup's failed state has its visuals active.
        Assert.True(((GameObject)pending.Get("failedState").Get("VisualsContainer")).activeSelf);
        ContinuePending();
        Assert.False(pending.gameObject.activeSelf);
        report.Button("continueButton").Press();
        Until("MenuState");
        // Only the undoubled 40 coins are paid.
        Assert.Equal(40, Persistence.Coins);
        AssertClean();
    });

    [Fact]
    public void ALevelUpShowsItsRewardsAndRefuels() => InFreshGame(() =>
    {
        Start("LevelUp", "EnterState");
        Touch();
        Until("RewardState");
        var screen = Screen<RewardScreen>();
        // Reads the widget through screen.Get at each call, so it follows whichever reward widget
        // the screen holds at that moment.
        string Shown() => ((TMPro.TMP_Text)screen.Get("rewardWidget").Get("titleText")).text;
        Assert.IsType<LevelUpRewardWidget>(screen.Get("rewardWidget"));
        Assert.Equal("Level 5!", Shown());
        // The tank is empty before the refuel page; continuing to it adds 5.
        Assert.Equal(0f, Persistence.GetFuel(true));
        screen.Button("continueButton").Press();
        Assert.Equal("Tank refuelled", Shown());
        // The info text is read a frame after the page turns.
        Frames(1);
        Assert.Equal("+5 fuel", Text((Component)screen.Get("rewardWidget"), "infoText"));
        Assert.Equal(5f, Persistence.GetFuel(true));
        screen.Button("continueButton").Press();
        Assert.Equal("Competitive mode", Shown());
        screen.Button("continueButton").Press();
        Until("MenuState");
        AssertClean();
    });
}

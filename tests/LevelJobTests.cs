using System.Linq;
using UnityEngine;
using Xunit;
using static PlayerRun;

/// <summary>The levels, from pack select to the score screen, from the player's start.</summary>
public class LevelJobTests
{
    /// <summary>With time trials open: a finish shows stars, time, medal, coins and experience, and
    /// the next run plays the best run as a ghost.</summary>
    [Fact]
    public void AFinishedLevelScoresAndItsNextRunPlaysTheGhost() => InFreshGame(() =>
    {
        ToLevelInfo("TimeTrials", 0);
        Assert.Equal("500 m", Text(Screen<LevelInfoScreen>().Get("levelInfoMetadata") as Component, "distanceText"));
        float fuel = Persistence.GetFuel();
        int coins = Persistence.Coins;
        Play();
        Assert.Equal(fuel - 1, Persistence.GetFuel(), 2);
        var timerTexts = (TMPro.TextMeshProUGUI[])Screen<TimerScreen>().Get("timerWidget").Get("timerTexts");
        Assert.Equal(StringHelper.GetTimerText(LevelRunData.Instance.RunDuration), timerTexts[0].text);
        // The chunks' ground runs end to end from the spawn to the finish chunk, 500 m on.
        var level = ActiveLevel();
        var chunks = level.MainSection.ChunkSpawners.Select(s => s.GetSpawnedLevelChunk()).ToList();
        Assert.Equal(level.GetSpawnPosition().x, chunks[0].AnchorLeft.x);
        Assert.All(chunks.Zip(chunks.Skip(1)), pair => Assert.Equal(pair.First.AnchorRight, pair.Second.AnchorLeft));
        Assert.Equal(level.StartFinishDistance, level.GetFinishPositionX());
        FlushAndFinish();

        var screen = Screen<LevelScoreScreen>();
        var score = (LevelScoreInfo)screen.Get("scoreInfo");
        Assert.True(screen.IsShowing);
        Assert.Equal(3, score.StarCount);
        Assert.Equal(TimeMedal.Gold, ((TimeMedalWidget)screen.LevelVisualWidget.Get("timeMedal")).Medal);
        Assert.Equal(StringHelper.GetTimerText(score.Duration, 3), ((TMPro.TextMeshProUGUI)((System.Collections.Generic.List<LevelScoreStatisticWidget>)screen.Get("statisticWidgets")).Last().Get("valueText")).text);
        Assert.Equal(coins + score.CoinReward, Persistence.Coins);
        Assert.True(score.CoinReward > 0 && Persistence.ExperienceInLevel > 0);
        Assert.Equal(3, PlayerPrefs.GetInt("Level Forest-1 Score"));
        Assert.Equal(score.Duration, PlayerPrefs.GetFloat("Level Forest-1 Time"));

        screen.Button("tapToContinueButton").Press();
        screen.Button("continueButton").Press();
        Until("LevelSelectState");
        Frames(60);
        OpenFirstLevel();
        Play();
        Assert.NotNull(Object.FindObjectOfType<PlaneRunGhost>());
        AssertClean();
    });

    /// <summary>The score screen's retry takes fuel again; with ghosts off in the settings it plays no
    /// ghost of the best run.</summary>
    [Fact]
    public void ARetryPlaysNoGhostWhenGhostsAreOff() => InFreshGame(() =>
    {
        ToLevelInfo("TimeTrialsNoGhosts", 0);
        Play();
        FlushAndFinish();
        Assert.NotNull(Persistence.GetLevelRunRecording("Forest-1_1"));
        Screen<LevelScoreScreen>().Button("tapToContinueButton").Press();
        float fuel = Persistence.GetFuel();
        Screen<LevelScoreScreen>().Button("retryButton").Press();
        Until("LevelGameplayState");
        Frames(60);
        Assert.Equal(fuel - 1, Persistence.GetFuel(), 2);
        Assert.Null(Object.FindObjectOfType<PlaneRunGhost>());
        AssertClean();
    });

    /// <summary>A finger on the throttle starts the waiting run; a later press while it runs raises
    /// the throttle event once.</summary>
    [Fact]
    public void AFingerOnTheThrottleStartsTheRunAndEachPressCountsOnce() => InFreshGame(() =>
    {
        ToLevelInfo("Returning", 0);
        PressStart();
        Until("LevelGameplayState");
        Frames(60);
        Assert.Equal(0f, Time.timeScale);
        var throttle = ((Component)Screen<PlaneInputScreen>().Get("throttleButton")).GetComponent<AnimatedButtonMediator>();
        throttle.OnPointerDown(null);
        Frames(30);
        Assert.Equal(1f, Time.timeScale);
        throttle.OnPointerUp(null);
        Frames(2);
        int presses = 0;
        PlaneInputScreen.Instance.OnThrottleDown += () => presses++;
        throttle.OnPointerDown(null);
        Frames(2);
        Assert.Equal(1, presses);
        AssertClean();
    });

    /// <summary>A crash goes to CrashedState: retry takes fuel again, quit goes back to level select.</summary>
    [Fact]
    public void ACrashRetriesForFuelOrQuitsToLevelSelect() => InFreshGame(() =>
    {
        ToLevelInfo("Returning", 0);
        Play();
        Crash();
        float fuel = Persistence.GetFuel();
        Screen<CrashedScreen>().Button("retryButton").Press();
        Until("LevelGameplayState");
        Assert.Equal(fuel - 1, Persistence.GetFuel(), 2);
        Frames(60);
        Input.SetButton("Accelerate", true);
        Frames(30);
        Crash();
        Screen<CrashedScreen>().Button("quitButton").Press();
        Until("LevelSelectState");
        AssertClean();
    });

    /// <summary>Past survival, a third crash in a row offers a plane not owned; its view opens plane
    /// select on it (its type and metrics), and back goes on to the level's info.</summary>
    [Fact]
    public void ThreeCrashesOfferAPlaneWhoseViewGoesOnToTheLevel() => InFreshGame(() =>
    {
        ToLevelInfo("SurvivalPlayed", 0);
        Play();
        Crash();
        for (int i = 0; i < 2; i++)
        {
            Screen<CrashedScreen>().Button("retryButton").Press();
            Until("LevelGameplayState");
            Frames(60);
            Crash();
        }
        Frames(60);
        var alert = Screen<AlertScreen>();
        Assert.True(alert.IsShowing);
        Assert.Equal("Try another plane", Text(alert, "titleText"));
        Assert.Equal("The Scooper is fast and fills well. Fly it to get through.", Text(alert, "infoText"));
        ((System.Collections.Generic.List<AnimatedButton>)alert.Get("mainButtons"))[0].Press();

        Until("PlaneSelectState");
        var screen = Screen<PlaneSelectScreen>();
        Plane scooper = ((PlaneIconScroll)screen.Get("planeIconScroll")).CenteredPlane;
        Assert.Equal("plane-scooper", scooper.Title.Keyword);
        Assert.False(scooper.IsUnlocked());
        Assert.Equal("All-round", Text(screen, "planeTypeText"));
        var metrics = ((System.Collections.Generic.List<PlaneMetricWidget>)screen.Get("metricWidgets")).Select(m => Text(m, "valueText"));
        Assert.Equal(new[] { "20", "25", "50" }, metrics);
        Back();
        Until("LevelInfoState");
        Assert.Equal("Forest 1", Text(Screen<LevelInfoScreen>(), "levelTitleText"));
        AssertClean();
    });

    /// <summary>Pause continues the run, or goes back to level select; back from there goes to pack
    /// select and the menu.</summary>
    [Fact]
    public void PauseContinuesOrGoesBack() => InFreshGame(() =>
    {
        ToLevelInfo("Returning", 0);
        Play();
        Screen<PauseButtonScreen>().Button("pauseButton").Press();
        Until("PauseState");
        Shown(Screen<PauseScreen>().Button("retryButton"));
        Screen<PauseScreen>().Button("continueButton").Press();
        Until("LevelGameplayState");
        Frames(30);
        Screen<PauseButtonScreen>().Button("pauseButton").Press();
        Until("PauseState");
        Screen<PauseScreen>().Button("backButton").Press();
        Until("LevelSelectState");
        Frames(60);
        Back();
        Until("LevelPackSelectState");
        Frames(60);
        Back();
        Until("MenuState");
        AssertClean();
    });

    /// <summary>A locked pack's buyout with too few coins opens the out-of-coins screen and
    /// leaves the pack locked and the coins as they were.</summary>
    [Fact]
    public void ALockedPackRefusesABuyoutWithTooFewCoins() => InFreshGame(() =>
    {
        ToLevelSelect("TimeTrials", 1);
        var pack = (LevelPack)Screen<LevelSelectScreen>().Get("levelPack");
        int coins = Persistence.Coins;
        Assert.True(coins < Monetization.Instance.GetLevelPackBuyoutPrice(pack));
        Assert.False(Shows(Screen<LevelSelectScreen>().Button("constructPackButton")));
        Screen<LevelSelectScreen>().Button("buyoutPackButton").Press();
        Assert.True(Screen<OutOfCoinsScreen>().IsShowing);
        Assert.Equal(coins, Persistence.Coins);
        Assert.False(RewardHelper.IsUnlocked(pack));
        Assert.False(pack.IsAirstripConstructed());
        AssertClean();
    });

    /// <summary>While time trials are locked the leaderboard is refused with an alert; a plane not
    /// owned, chosen in the run-start slider, is refused with an alert whose View opens plane select
    /// on it.</summary>
    [Fact]
    public void TheLeaderboardAndAPlaneNotOwnedAreRefusedWithAlerts() => InFreshGame(() =>
    {
        ToLevelInfo("Returning", 0);
        Screen<LevelInfoScreen>().Button("leaderboardLockedButton").Press();
        var alert = Screen<AlertScreen>();
        Assert.True(alert.IsShowing);
        Frames(30);
        Assert.Equal("LevelInfoState", State);
        Back();
        Frames(60);

        var scooper = StartWithAPlaneNotOwned();
        Assert.Equal("Plane locked", Text(alert, "titleText"));
        Assert.Equal("You don't have this plane yet. View it to see how to get it.", Text(alert, "infoText"));
        Assert.Equal("View", ((System.Collections.Generic.List<TMPro.TextMeshProUGUI>)alert.Get("mainButtonTexts"))[0].text);
        ((System.Collections.Generic.List<AnimatedButton>)alert.Get("mainButtons")).First(Shows).Press();
        Until("PlaneSelectState");
        Frames(60);
        Assert.Same(scooper.Plane, ((PlaneIconScroll)Screen<PlaneSelectScreen>().Get("planeIconScroll")).CenteredPlane);
        AssertClean();
    });

    /// <summary>With time trials open, the leaderboard asks a player with no name to register, then
    /// shows the board, empty on a server with no other players; a finished run then sends its time.</summary>
    [Fact]
    public void TheLeaderboardOpensThroughTheRegisterScreenAndAFinishSendsTheTime() => InFreshGame(() =>
    {
        ToLevelInfo("TimeTrials", 0);
        Screen<LevelInfoScreen>().Button("leaderboardUnlockedButton").Press();
        Until("LevelLeaderboardState");
        Assert.True(Screen<RegisterScreen>().IsShowing);
        Register("Ace");
        Frames(10);
        var board = (LeaderboardWidget)Screen<LevelLeaderboardScreen>().Get("leaderboardWidget");
        Assert.True(Screen<LevelLeaderboardScreen>().IsShowing);
        Assert.False(((GameObject)board.Get("loadingVisuals")).activeSelf);
        Assert.False(((GameObject)board.Get("failedVisuals")).activeSelf);
        Assert.Empty((System.Collections.IList)board.Get("entryWidgets"));

        Back();
        Until("LevelInfoState");
        var sent = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (condition, stackTrace, type) => sent.Add(condition);
        Play();
        FlushAndFinish();
        Assert.Contains(sent, line => line.StartsWith("GameSparks:") && line.Contains("\"SUBMIT_SCORE\""));
        AssertClean();
    });

    // Menu → levels → a pack → its first level → level info.
    static void ToLevelInfo(string save, int pack)
    {
        ToLevelSelect(save, pack);
        OpenFirstLevel();
    }

    // Level select → its first level's info.
    internal static void OpenFirstLevel()
    {
        Screen<LevelSelectScreen>().GetLevelWidget(0).Button("button").Press();
        Until("LevelInfoState");
    }

    // Menu → levels → a pack.
    static void ToLevelSelect(string save, int pack)
    {
        Start(save, "EnterState");
        Touch();
        // A player past survival is offered the shop's offer first.
        if (Persistence.IsQuestCompleted(Quest.PlaySurvival))
        {
            Until("ShopOfferState");
            Back();
        }
        Until("MenuState");
        OpenPack(pack);
    }

    // Menu → levels → a pack.
    internal static void OpenPack(int pack)
    {
        Screen<MenuScreen>().Button("levelsButton").Press();
        Until("LevelPackSelectState");
        Screen<LevelPackSelectScreen>().ActivePageWidget.PackWidgets[pack].Button("button").Press();
        Until("LevelSelectState");
        Frames(60);
    }

    // The run-start slider opened, the Scooper (not owned) tapped in it, then start, which the
    // locked-plane alert refuses.
    internal static RunStartPlane StartWithAPlaneNotOwned()
    {
        var runStart = Screen<RunStartScreen>();
        runStart.Button("startButton").Press();
        var scooper = ((System.Collections.Generic.List<RunStartPlane>)runStart.Get("planes")).Single(p => p.Plane.Title.Keyword == "plane-scooper");
        scooper.Button("planeButton").Press();
        runStart.Button("startButton").Press();
        return scooper;
    }

    // The run-start screen's start, then the throttle.
    internal static void Play()
    {
        PressStart();
        Until("LevelGameplayState");
        Frames(60);
        Input.SetButton("Accelerate", true);
        Frames(30);
    }

    // The empty tank filled at the level's lake, a bomb dropped over each fire, then the plane
    // through the finish.
    internal static void FlushAndFinish()
    {
        var level = ActiveLevel();
        Assert.Equal(0, PlaneController.Instance.WaterTank.AmmoCount);
        SurvivalJobTests.Scoop();
        foreach (var fire in level.FiresInInstance.OrderBy(f => f.transform.position.x))
            SurvivalJobTests.Flush(fire);
        Finish(level);
    }

    internal static Level ActiveLevel() => Object.FindObjectsOfType<Level>().Single(l => l.gameObject.activeInHierarchy);

    internal static void Finish(Level level)
    {
        Frames(30);
        var finish = level.GetComponentsInChildren<Collider2D>().First(c => c.gameObject.layer == LayerMask.NameToLayer("Finish"));
        Physics2D.FireTriggerEnter(finish, SurvivalJobTests.PlaneCollider());
        Frames(300);
    }

    // The plane against the ground under it, then the crash's wait.
    static void Crash()
    {
        Physics2D.FireTriggerEnter(SurvivalJobTests.GroundUnderPlane(), SurvivalJobTests.PlaneCollider());
        Until("CrashedState");
        Frames(60);
    }
}

/*
 * Tests popup screens and buttons built by UiSupport.MakeScreen, stepping the engine in 0.02 s
 * frames so that animations and tap handlers can finish before each assertion. Each test wires a
 * counter or listener, taps or presses, runs frames, then checks counts, active flags or text.
 * xUnit builds a new instance per test, so the constructor clears UiSupport's animating record
 * before every test.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PopupAndButtonTests : GameDataTest
{
    public PopupAndButtonTests()
    {
        UiSupport.ClearAnimating();
    }

    /// <summary>
    /// Holds Escape for one frame and then releases it for one, so a fresh key-down is seen and the
    /// key is up again before any later press.
    /// </summary>
    static void PressEscape()
    {
        Input.SetKey(KeyCode.Escape, true);
        Engine.RunFrames(1, 0.02f);
        Input.SetKey(KeyCode.Escape, false);
        Engine.RunFrames(1, 0.02f);
    }

    [Fact]
    public void PauseContinueTapReachesTheHandlerOncePerShowWhileTimeIsFrozen()
    {
        var pause = UiSupport.MakeScreen<PauseScreen>("retryButton", "settingsButton", "backButton", "continueButton");
        int continued = 0;
        pause.OnContinue += () => continued++;
        Time.timeScale = 0f; // as PauseState leaves it
        pause.Show();
        pause.Button("continueButton").Tap();
        // Fifteen frames give 0.3 s of frame time with timeScale at 0, so a count of 1 shows the
        // tap is handled without scaled time advancing.
        Engine.RunFrames(15, 0.02f);
        Assert.Equal(1, continued);

        // A hide and a second show must leave the continue button wired, raising the count to 2.
        pause.Hide();
        pause.Show();
        pause.Button("continueButton").Tap();
        Engine.RunFrames(15, 0.02f);
        Assert.Equal(2, continued);
    }

    [Fact]
    public void BackTapReachesTheMissionsStateWhichContinuesTheQueue()
    {
        var back = UiSupport.MakeScreen<BackScreen>("backButton");
        UiSupport.MakeScreen<MissionsScreen>(s => s.Set("slotTemplate", s.Child<MissionSlotWidget>("slot")));
        var fsm = Make<GameFSM>("fsm");
        int continued = 0;
        fsm.GotoState<MissionsState>();
        fsm.AddQueue(new Action[] { () => continued++ });
        // Two frames let MissionsState enter before the tap, so the back button already has a
        // listener.
        Engine.RunFrames(2, 0.02f);

        back.Button("backButton").Tap();
        Engine.RunFrames(15, 0.02f);
        Assert.Equal(1, continued);
    }

    [Fact]
    public void SubscriptionInfoBackAnswersTheCurrentCallerAndAReopenKeepsTheBackButton()
    {
        // The animated panel gives the back button a hide that takes several frames, which the
        // reopen below interrupts.
        var back = UiSupport.MakeScreen<BackScreen>(s => s.Child<AnimatedWidget>("panel"), "backButton");
        var info = UiSupport.MakeScreen<SubscriptionInfoScreen>("buyButton", "privacyButton", "termsButton");
        int first = 0, second = 0;
        StateHelper.ShowSubscriptionInfo(null, () => first++);
        Engine.RunFrames(20, 0.02f);
        back.Button("backButton").Tap();
        Engine.RunFrames(10, 0.02f);
        Assert.Equal(1, first);
        Assert.False(info.IsShowing || info.gameObject.activeSelf);

        // Reopened while the back button is still playing its hide.
        StateHelper.ShowSubscriptionInfo(null, () => second++);
        Engine.RunFrames(30, 0.02f);
        Assert.True(back.gameObject.activeSelf);
        // Alpha 1 shows the interrupted hide left no faded panel behind.
        Assert.Equal(1f, back.GetComponentInChildren<CanvasGroup>(true).alpha);
        back.Button("backButton").Tap();
        Engine.RunFrames(40, 0.02f);
        // The second tap reaches only the current caller; the first stays at 1.
        Assert.Equal((1, 1), (first, second));
        Assert.False(back.gameObject.activeSelf);
    }

    [Fact]
    public void AFirstListenerAddedWhileSuppressedShowsTheBackButtonOnlyWhenReleased()
    {
        var back = UiSupport.MakeScreen<BackScreen>("backButton");
        back.Suppress("pending");
        Engine.RunFrames(20, 0.02f);
        // While "pending" suppresses the button, this first listener must not show it.
        back.AddListener(() => { });
        Engine.RunFrames(20, 0.02f);
        Assert.False(back.gameObject.activeSelf);

        back.Unsuppress("pending");
        Engine.RunFrames(20, 0.02f);
        Assert.True(back.gameObject.activeSelf);
    }

    [Fact]
    public void EscapeIsIgnoredWhileATransitionPlays()
    {
        var back = UiSupport.MakeScreen<BackScreen>("backButton");
        var transition = Make<Transition>("transition");
        transition.Set("image", transition.Child<Image>("image")).Set("duration", 0.4f);
        int backs = 0;
        back.AddListener(() => backs++);
        // The transition lasts 0.4 s, so an Escape during it must produce no back.
        transition.Play(null);
        PressEscape();
        Assert.Equal(0, backs);

        // 30 frames are 0.6 s, longer than the transition, so Escape is handled again.
        Engine.RunFrames(30, 0.02f);
        PressEscape();
        Assert.Equal(1, backs);
    }

    [Fact]
    public void PointsScreenScoreCountsUpToTheNewPoints()
    {
        var manager = Make<SurvivalPointsManager>("points");
        var screen = UiSupport.MakeScreen<PointsScreen>(s =>
        {
            var score = s.Child<TextMeshProUGUI>("score");
            s.Set("scoreText", score.gameObject.AddComponent<AnimatedIntText>());
            s.Set("pointsEntryTemplate", s.Child<PointsEntryWidget>("entry"));
        });
        var text = screen.GetComponentInChildren<TextMeshProUGUI>(true);
        screen.ResetPoints();
        screen.Show();
        manager.Points = 120;
        // After 10 frames (0.2 s) the text is partway through counting, strictly between 0 and
        // 120.
        Engine.RunFrames(10, 0.02f);
        int shown = int.Parse(text.text);
        Assert.InRange(shown, 1, 119);

        // 60 more frames (1.4 s in all) let the count reach exactly 120.
        Engine.RunFrames(60, 0.02f);
        Assert.Equal(120, int.Parse(text.text));
    }

    [Fact]
    public void NewMarkShowsWhileARewardIsAchievedAndNotVisited()
    {
        GameObject mark = null;
        var widget = UiSupport.MakeScreen<NewRewardWidget>(w => w.Set("newVisual", mark = w.Child<Transform>("mark").gameObject));
        var reward = ScriptableObject.CreateInstance<Reward>();
        reward.RewardStatus = new RewardStatus("test-reward");
        // The reward is not achieved yet, so the mark stays hidden.
        widget.AddReward(reward, true);
        Assert.False(mark.activeSelf);

        reward.RewardStatus.IsAchieved = true;
        widget.UpdateVisibility();
        Assert.True(mark.activeSelf);

        // Visit hides the mark without a further UpdateVisibility call.
        reward.RewardStatus.Visit();
        Assert.False(mark.activeSelf);
    }
}

/*
 * Plays the introduction from a fresh save through PlayerRun's helpers. One run goes from the
 * cinematic through scooping water and flushing the fire ahead to the finish, marking both
 * introduction quests complete. The other crashes into the ground, offers retry but no quit,
 * passes through the control switch screen, and flies on.
 */
using UnityEngine;
using Xunit;
using static PlayerRun;
using static SurvivalJobTests;

/// <summary>The introduction from a fresh save, with the contacts that the physics stand-in leaves
/// to the run: the water fillers in the lake, the bomb's splash on the fire, the ground.</summary>
public class IntroductionJobTests
{
    [Fact]
    public void TheIntroductionScoopsFlushesAndFinishesOnTheTitle() => InFreshGame(() =>
    {
        Start(null, "IntroductionCinematicState");
        Until("IntroductionGameplayState");
        Frames(150);
        Input.SetButton("Accelerate", true);
        Scoop();
        Flush(FireAhead());
        Until("IntroductionFinishState");
        Until("EnterState");
        Assert.True(Persistence.IsQuestCompleted(Quest.CompleteIntroduction));
        Assert.True(Persistence.IsQuestCompleted(Quest.CompleteIntroductionCinematic));
        AssertClean();
    });

    [Fact]
    public void ACrashInTheIntroductionSwitchesControlsThenRetries() => InFreshGame(() =>
    {
        Start(null, "IntroductionCinematicState");
        Until("IntroductionGameplayState");
        Frames(150);
        Input.SetButton("Accelerate", true);
        // The ground contact is made only once the plane is in its Flying state.
        FlyUntil(() => PlaneController.Instance.CurrentFlyState == PlaneController.FlyState.Flying ? PlaneController.Instance : null);
        Contact(PlaneCollider(), GroundUnderPlane());
        Until("IntroductionCrashedState");
        // The crashed screen in the introduction hides its quit button, leaving retry as the only
        // way on.
        Assert.False(Shows(Screen<IntroductionCrashedScreen>().Button("quitButton")));
        Screen<IntroductionCrashedScreen>().Button("retryButton").Press();
        Until("SwitchControlsState");
        var controls = Screen<SwitchControlsScreen>();
        controls.Button("switchButton").Press();
        // The switch button flips inverse steering in the save before continue returns to
        // gameplay.
        Assert.True(Persistence.InverseSteeringEnabled);
        controls.Button("continueButton").Press();
        Until("IntroductionGameplayState");
        // After 120 frames of the retried run the plane has not crashed again.
        Frames(120);
        Assert.False(PlaneController.IsCrashed);
        AssertClean();
    });
}

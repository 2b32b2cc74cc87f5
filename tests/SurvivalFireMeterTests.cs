/*
 * Runs a survival run under PlaneController settings whose fire meter rises on its own, and checks
 * that the fire bar alerts first and the plane crashes afterwards. The screens and managers that
 * the gameplay state expects are built before it is entered.
 */
using UnityEngine;
using Xunit;
using static GameplaySupport;

public class SurvivalFireMeterTests : GameplayTest
{
    [Fact]
    public void FireMeterFillsThenCrashesThePlane()
    {
        // The meter fills at 0.5 by itself, and it may stay full for at most 1.
        var fsm = StartGame(("Other/PlaneControllerSettings", "{\"waterDragCurve\":{},\"fireMeterAutoIncrease\":0.5,\"fireMeterFullDurationMax\":1}"));
        Persistence.CompleteQuest(Quest.SwitchPlane);
        LevelRunData.Instance.ResetRun();
        Build<Logo>(); Build<TopBarScreen>(); Build<MissionsProgressScreen>(); Build<PlaneInputScreen>();
        Build<SurvivalGameplayScreen>(); Build<UpgradeStatusScreen>(); Build<PointsScreen>(); Build<PauseButtonScreen>();
        Build<HintScreen>(); Build<LoadingScreen>(); Build<SurvivalPointsManager>();
        var fireBar = Build<FireBarScreen>();
        // The plane as the run's start spawned it (as GameplayState does).
        var plane = Object.Instantiate(PlanePrefabs());
        plane.Initialize(Persistence.SelectedPlane, Persistence.SelectedPlaneSkinKey, true, Vector2.zero, 0);
        var level = Build<SurvivalLevel>();
        // An empty stage is enough, so the level has a current stage to run on.
        level.Set("CurrentStage", ScriptableObject.CreateInstance<SurvivalStage>());

        var reward = ScriptableObject.CreateInstance<Reward>();
        reward.RewardStatus = new RewardStatus("Survival");
        fsm.gameObject.AddComponent<SurvivalGameplayState>().Set("survivalReward", reward);
        fsm.GotoState<SurvivalGameplayState, SurvivalGameplayState.StateData>(new SurvivalGameplayState.StateData(level, false));
        // After 2.5 s the alert shows while the plane is still flying.
        Engine.RunFrames(25, 0.1f);
        Assert.True(fireBar.transform.Find("alert").gameObject.activeSelf);
        Assert.Equal(PlaneController.FlyState.Flying, plane.CurrentFlyState);
        // After one more second (3.5 s in total) the plane is crashing.
        Engine.RunFrames(10, 0.1f);
        Assert.Equal(PlaneController.FlyState.Crashing, plane.CurrentFlyState);
    }
}

using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GameplaySupport;

public class LevelGameplayTests : EngineTest
{
    GameFSM fsm;
    Level level;

    void StartLevel()
    {
        fsm = StartGame(("Other/PlaneControllerSettings", "{}"));
        Persistence.CompleteQuest(Quest.SwitchPlane);
        Build<Logo>(); Build<TopBarScreen>(); Build<MissionsProgressScreen>(); Build<PlaneInputScreen>();
        Build<FireMapScreen>(); Build<TimerScreen>(); Build<LevelScoreScreen>(); Build<PauseButtonScreen>();
        Build<HintScreen>(); Build<LoadingScreen>(); Build<CrashedScreen>();
        Resources.prefabs["Other/Components/WaterTank"] = Prefab<WaterTank>().Set("waterBombAmmoVisualPrefab", Prefab<WaterBombAmmoVisual>());
        var plane = Prefab<Plane>("Plane");
        plane.WaterBombVisualPrefab = Prefab<WaterBombVisual>();
        new GameObject("body collider").AddComponent<PolygonCollider2D>().transform.SetParent(plane.transform, false);
        Persistence.SelectedPlane = plane;
        fsm.gameObject.AddComponent<LevelGameplayState>().Set("planeControllerPrefab", Prefab<PlaneController>());
        level = Prefab<Level>("Level 1");
        level.Spawnpoint = ScriptableObject.CreateInstance<LevelSpawnpoint>();
        level.Spawnpoint.SpawnPosition = new Vector2(0f, 10f);
        level.Spawnpoint.StartsFlying = true;
        level.Spawnpoint.LevelChunks = new List<LevelChunk>();
        level.Finish = ScriptableObject.CreateInstance<LevelFinish>();
        level.Finish.LevelChunks = new List<LevelChunk> { Prefab<LevelChunk>("finish chunk") };

        fsm.GotoState<LevelGameplayState, LevelGameplayState.StateData>(new LevelGameplayState.StateData(level, false));
        Engine.RunFrames(5, 0.1f);
        Input.SetButton("Accelerate", true);
        Engine.RunFrames(5, 0.1f);
    }

    [Fact]
    public void GroundHitGoesThroughCrashingToCrashed()
    {
        StartLevel();
        var ground = Make<BoxCollider2D>("ground");
        ground.gameObject.layer = LayerMask.NameToLayer("Ground");
        Physics2D.FireTriggerEnter(ground, PlaneController.Instance.PlanePhysics.GetComponentInChildren<PolygonCollider2D>());
        Engine.RunFrames(2, 0.1f);
        Assert.IsType<CrashingState>(fsm.CurrentState);
        Engine.RunFrames(30, 0.1f);
        Assert.IsType<CrashedState>(fsm.CurrentState);
        Assert.True(CrashedScreen.Instance.IsShowing);
    }
}

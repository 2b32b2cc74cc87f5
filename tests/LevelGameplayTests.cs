/*
 * Drives a one-level game through LevelGameplayState. StartLevel builds a level prefab with a
 * flying spawnpoint, a finish chunk and one fire, starts the game with that prefab in Resources,
 * builds the screens the state uses, and enters gameplay with throttle held. FlushAndFinish puts
 * the fire out with a water bomb, sends the plane body into the finish trigger, and returns what
 * the score screen shows. The tests check the stored stars, time and coin reward, and the ground
 * crash path.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GameplaySupport;

public class LevelGameplayTests : GameplayTest
{
    /// <summary>
    /// Both fields are filled during StartLevel (level by BuildLevel, through the prefabs callback)
    /// and read by the tests afterwards.
    /// </summary>
    GameFSM fsm;
    Level level;

    Level BuildLevel()
    {
        level = Prefab<Level>("Level 1");
        level.Spawnpoint = ScriptableObject.CreateInstance<LevelSpawnpoint>();
        level.Spawnpoint.SpawnPosition = new Vector2(0f, 10f);
        // The plane starts in flight at (0, 10), and the spawnpoint has no chunks of its own.
        level.Spawnpoint.StartsFlying = true;
        level.Spawnpoint.LevelChunks = new List<LevelChunk>();
        level.Finish = ScriptableObject.CreateInstance<LevelFinish>();
        var finishChunk = Prefab<LevelChunk>("finish chunk");
        var finish = new GameObject("finish").AddComponent<BoxCollider2D>();
        // The Finish layer marks this collider as the trigger that FlushAndFinish sends the plane
        // body into.
        finish.gameObject.layer = LayerMask.NameToLayer("Finish");
        finish.transform.SetParent(finishChunk.transform, false);
        level.Finish.LevelChunks = new List<LevelChunk> { finishChunk };
        Build<Fire>("fire", level.transform).gameObject.AddComponent<BoxCollider2D>();
        // What the level editor saves in the prefab: the spawnpoint and finish chunks, spawned.
        level.MainSection.UpdateChunks(level);
        foreach (var spawner in level.GetComponentsInChildren<LevelChunkSpawner>(true)) spawner.Show();

        return level;
    }

    void StartLevel(bool inPack = false)
    {
        // A pack of this one level; its time trials stay locked (survival never played).
        fsm = StartGame(() => Resources.prefabs["Levels/Level 1"] = BuildLevel(), ("Other/PlaneControllerSettings", "{\"waterDragCurve\":{}}"),
            ("Content/Levels/Production/LevelPackLibrary", inPack ? "{\"packs\":[\"Content/Levels/Production/Pack\"]}" : "{\"packs\":[]}"),
            ("Content/Levels/Production/Pack", "{\"m_Script\":\"LevelPack\",\"title\":{\"Keyword\":\"pack\"},\"levels\":[\"Levels/Level 1\"]}"),
            ("Other/Monetization", "{\"LevelStarCoinRewards\":[5,10,20],\"LevelFirstTimeFullScoreCoinReward\":50}"));
        // Runs after StartGame has written the pack library and pack assets that the levels are
        // read from.
        Level.InitializeLevels();
        Persistence.CompleteQuest(Quest.SwitchPlane);
        Build<Logo>(); Build<TopBarScreen>(); Build<MissionsProgressScreen>(); Build<PlaneInputScreen>();
        Build<FireMapScreen>(); Build<TimerScreen>(); Build<LevelScoreScreen>().Set("levelVisualWidgetPrefab", Prefab<LevelVisualWidget>()); Build<DetachCanvas>(); Build<PauseButtonScreen>();
        Build<HintScreen>(); Build<LoadingScreen>(); Build<CrashedScreen>(); Build<RewardScreen>();
        // The state gets its controller prefab from PlanePrefabs, which also sets the selected
        // plane and puts the WaterTank prefab in Resources.
        fsm.gameObject.AddComponent<LevelGameplayState>().Set("planeControllerPrefab", PlanePrefabs());
        fsm.GotoState<LevelGameplayState, LevelGameplayState.StateData>(new LevelGameplayState.StateData(level, false));
        // Five frames of 0.1 s let the state start; five more follow with throttle held.
        Engine.RunFrames(5, 0.1f);
        Input.SetButton("Accelerate", true);
        Engine.RunFrames(5, 0.1f);
    }

    /// <summary>
    /// The body collider is the PolygonCollider2D that PlanePrefabs places under the plane.
    /// </summary>
    Collider2D PlaneBody => PlaneController.Instance.PlanePhysics.GetComponentInChildren<PolygonCollider2D>();

    /// <summary>Flushes the level's one fire with a water bomb, flies on, and hits the finish.</summary>
    LevelScoreInfo FlushAndFinish()
    {
        // FindObjectsOfType skips inactive objects, so this finds the level copy in play and not
        // the prefab under the inactive holder.
        var instance = Object.FindObjectsOfType<Level>()[0];
        var bomb = new GameObject("bomb explosion").AddComponent<WaterBombExplosion>().gameObject.AddComponent<CircleCollider2D>();
        // A WaterBombExplosion collider entering the fire's trigger is what flushes it.
        Physics2D.FireTriggerEnter(instance.GetComponentInChildren<Fire>().GetComponent<Collider2D>(), bomb);
        Engine.RunFrames(10, 0.1f);
        Physics2D.FireTriggerEnter(instance.GetComponentInChildren<LevelChunk>().transform.Find("finish").GetComponent<Collider2D>(), PlaneBody);
        Engine.RunFrames(2, 0.1f);
        Assert.True(LevelScoreScreen.Instance.IsShowing);
        // The score screen holds the prefab itself, not the copy that was played.
        Assert.Same(level, LevelScoreScreen.Instance.Get("levelPrefab"));
        return (LevelScoreInfo)LevelScoreScreen.Instance.Get("scoreInfo");
    }

    [Fact]
    public void FinishSubmitsStarsAndTimeAndShowsThemOnTheScoreScreen()
    {
        StartLevel();
        var shown = FlushAndFinish();

        Assert.Equal(3, Persistence.GetLevelAchievedStarCount(level.Key));
        Assert.InRange(level.GetPersistenceTime(), 1.4f, 1.7f);
        Assert.Equal(3, shown.StarCount);
        Assert.Equal(level.GetPersistenceTime(), shown.Duration);
    }

    [Fact]
    public void FinishInAPackPaysTheFirstAllStarsCoinsWithoutTime()
    {
        StartLevel(inPack: true);
        var shown = FlushAndFinish();

        Assert.Equal(3, Persistence.GetLevelAchievedStarCount(level.Key));
        Assert.False(shown.IsTimed);
        // In a pack the run is untimed, so the level keeps its unset time of float.MaxValue.
        Assert.Equal(float.MaxValue, level.GetPersistenceTime()); // no time stored
        // A first three-star finish pays LevelFirstTimeFullScoreCoinReward, 50, and the total is
        // also 50, so the star rewards of 5, 10 or 20 add nothing on top.
        Assert.Equal(50, shown.CoinReward);
        Assert.Equal(50, Persistence.Coins);
    }

    [Fact]
    public void GroundHitGoesThroughCrashingToCrashed()
    {
        StartLevel();
        var ground = Make<BoxCollider2D>("ground");
        ground.gameObject.layer = LayerMask.NameToLayer("Ground");
        // A Ground-layer trigger touching the plane body starts the crash.
        Physics2D.FireTriggerEnter(ground, PlaneBody);
        Engine.RunFrames(2, 0.1f);
        Assert.IsType<CrashingState>(fsm.CurrentState);
        // Thirty more frames (3 s) carry the state from crashing to crashed, with the crashed
        // screen shown.
        Engine.RunFrames(30, 0.1f);
        Assert.IsType<CrashedState>(fsm.CurrentState);
        Assert.True(CrashedScreen.Instance.IsShowing);
    }
}

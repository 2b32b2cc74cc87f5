/*
 * Job tests of the missions screen, each run in a fresh load of the game through InFreshGame,
 * starting from a named save with ToMenu and driving the screens with Press, Back and Until. The
 * checks read MissionSlot.Slots, Persistence and the analytics events DDNA recorded. The boost and
 * loop tests take two runs: the first writes a mission type into the Survivor save's first slot,
 * and the second starts again on that same save (Again) and plays. OpenMissions and Widgets are
 * shared by every test that opens the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeltaDNA;
using UnityEngine;
using Xunit;
using static PlayerRun;

/// <summary>The missions screen, from the player's start. The save MissionsDue stands for a player
/// whose first start was days ago: the slots' respawn times have passed.</summary>
public class MissionsJobTests
{
    [Fact]
    public void SlotsStartTheDayAfterTheFirstStart() => InFreshGame(() =>
    {
        ToMenu("Returning");
        Assert.All(MissionSlot.Slots, slot => Assert.False(slot.IsActive));
        // Whole days from today's midnight to each slot's respawn time: the three slots come due
        // one, two and three days on.
        Assert.Equal(new[] { 1, 2, 3 }, MissionSlot.Slots.Select(slot => (slot.GetRespawnTime() - DateTime.Today).Days));
        AssertClean();
    });

    [Fact]
    public void ARunCompletesMissionsAndTheirClaimPays() => InFreshGame(() =>
    {
        // MissionsDue's slots already hold these three missions, in slot order.
        ToMenu("MissionsDue");
        Assert.Equal(new[] { "FlushFires", "GatherBombs", "FlyDistance" }, MissionSlot.Slots.Select(slot => slot.MissionType.Key));
        OpenMissions();
        Back();
        Until("MenuState");

        // A run's data, processed as the score screens do after a run (no run is played here).
        var run = LevelRunData.Instance;
        // The run's counters are cleared first, so only the gains below reach ProcessAll.
        run.ResetRun();
        for (int i = 0; i < 20; i++)
            run.NotifyWaterGain();
        run.NotifyFlyDistance(1000);
        MissionSlot.ProcessAll(run);

        OpenMissions();
        Assert.Equal("Flush fires", Text(Widgets()[0], "titleText"));
        // No fire was flushed, so the FlushFires slot is not complete and shows no collect button.
        Assert.False(Shows(((List<AnimatedButton>)Widgets()[0].Get("collectButtons"))[0]));
        // The complete widgets are gathered into a list first, then their collect buttons are
        // pressed one by one.
        foreach (var widget in Widgets().Where(widget => widget.Slot.IsComplete).ToList())
            ((List<AnimatedButton>)widget.Get("collectButtons"))[0].Press();

        // The coins end at the two claims' 15 + 20.
        Assert.Equal(15 + 20, Persistence.Coins);
        Assert.Equal(new[] { "GatherBombs", "FlyDistance" }, DDNA.Instance.RecordedEvents.Where(e => e.Key == "missionCollect").Select(e => e.Value["missionName"]));
        // Only the slot that was not claimed stays active.
        Assert.Equal(new[] { true, false, false }, MissionSlot.Slots.Select(slot => slot.IsActive));
        AssertClean();
    });

    /// <summary>Each skip gives the slot the queue's next mission; the queue's refill draws no class
    /// that a slot or the queue holds.</summary>
    [Fact]
    public void SkipByAdGivesTheSlotTheNextMission() => InFreshGame(() =>
    {
        ToMenu("MissionsDue");
        OpenMissions();
        IronSource.Agent.StandInAdAvailable = true;
        for (int skip = 0; skip < 20; skip++)
        {
            // The queue's head before the skip, which the slot must hold after it.
            var next = MissionsLibrary.GetQueuedMission(0);
            Widgets()[0].Button("skipButton").Press();
            Frames(120);
            ContinuePending();

            Assert.Same(next, MissionSlot.Slots.First().MissionType);
            // Each slot's and each queued mission's class; a count equal to the distinct count
            // means no class appears twice.
            var classes = MissionSlot.Slots.Select(slot => slot.MissionType).Concat(Persistence.MissionQueue).Select(type => type.GetType()).ToList();
            Assert.Equal(classes.Count, classes.Distinct().Count());
        }
        AssertClean();
    });

    [Fact]
    public void SkipWithNoAdFillKeepsTheMission() => InFreshGame(() =>
    {
        ToMenu("MissionsDue");
        OpenMissions();
        // With no ad available, the skip ends in a pending popup titled "Can't skip".
        Widgets()[0].Button("skipButton").Press();
        Frames(120);
        Assert.Equal("Can't skip", ((TMPro.TextMeshProUGUI)Screen<PendingScreen>().Get("titleText")).text);
        ContinuePending();

        Assert.Equal("FlushFires", MissionSlot.Slots.First().MissionType.Key);
        AssertClean();
    });

    [Fact]
    public void BoostsUsedInSurvivalRunsCountOnceEach()
    {
        // The boosts mission drawn into the first slot, as a survival player's next start finds it.
        InFreshGame(() =>
        {
            ToMenu("Survivor");
            // This run only writes the slot's mission into the save that the next run starts on.
            Persistence.SetMissionType(0, MissionType.Find("ActivateUpgrades"));
        });
        InFreshGame(() =>
        {
            ToMenu(Again);
            OpenMissions();
            Back();
            Until("MenuState");
            Screen<MenuScreen>().Button("survivalButton").Press();
            Until("SurvivalStartState");

            // A run with extra bombs, then one with extra bombs (still active) and cool down.
            foreach (var upgrade in new[] { "ExtraBombs", "CoolDown" })
            {
                SurvivalJobTests.ActivateForAd(upgrade);
                // The plane is put against the ground under it, which ends the survival run and
                // leads to its score screen.
                SurvivalJobTests.StartRun(false);
                SurvivalJobTests.Contact(SurvivalJobTests.PlaneCollider(), SurvivalJobTests.GroundUnderPlane());
                Until("SurvivalScoreState");
                Screen<SurvivalScoreScreen>().Button("continueButton").Press();
                Until("SurvivalStartState");
            }

            // Two boosts used across two runs give a progress of 2, so the extra bombs still
            // active in the second run are not counted a second time.
            Assert.Equal(2, MissionSlot.Slots.First().Progress);
            AssertClean();
        });
    }

    [Fact]
    public void ALoopWithABombOverALevelsFireMovesTheAcrobaticFlushMission()
    {
        InFreshGame(() =>
        {
            ToMenu("Survivor");
            Persistence.SetMissionType(0, MissionType.Find("AcrobaticFlush"));
        });
        InFreshGame(() =>
        {
            ToMenu(Again);
            OpenMissions();
            Back();
            Until("MenuState");
            LevelJobTests.OpenPack(0);
            LevelJobTests.OpenFirstLevel();
            LevelJobTests.Play();
            var level = LevelJobTests.ActiveLevel();
            var fire = level.FiresInInstance.Single();
            SurvivalJobTests.Scoop();

            // Nose up short of the fire: the plane loops, and drops its bomb in the loop.
            while (PlaneController.Instance.transform.position.x < fire.transform.position.x - 15)
                SurvivalJobTests.Fly(10);
            Input.SetAxis("Steer", -1);
            // At most 300 frames, 5 s of game time, waiting for the loop to begin before the bomb
            // drops.
            for (int i = 0; i < 300 && !PlaneController.Instance.IsInLooping; i++)
                Frames(1);
            SurvivalJobTests.Bomb(fire);
            Input.SetAxis("Steer", 0);
            LevelJobTests.Finish(level);

            // One bomb dropped during the loop moves the mission on by 1.
            Assert.Equal(1, MissionSlot.Slots.First().Progress);
            AssertClean();
        });
    }

    static void OpenMissions()
    {
        Screen<MenuScreen>().Button("missionsButton").Press();
        Until("MissionsState");
    }

    /// <summary>
    /// The slot widgets in slot order, so index 0 is the first slot's.
    /// </summary>
    static List<MissionSlotWidget> Widgets() => (List<MissionSlotWidget>)Screen<MissionsScreen>().Get("slotWidgets");
}

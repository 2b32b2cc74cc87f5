using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static PlayerRun;

/// <summary>Survival runs from the player's start, with the contacts that the physics stand-in
/// leaves to the run: the water fillers in a lake, a bomb on the ground and its splash on a fire,
/// the plane on a landing strip or the ground.</summary>
public class SurvivalJobTests
{
    [Fact]
    public void ARunFliesScoopsFlushesLandsCrashesAndScores() => InFreshGame(() =>
    {
        StartRun();
        Assert.Equal(Monetization.Instance.InitialFuelMax - 1, Persistence.GetFuel(true), 1);

        // Scoop, bomb and flush five fires (the ad revive's minimum).
        for (int flushed = 0; flushed < 5; flushed++)
        {
            if (PlaneController.Instance.WaterTank.AmmoCount == 0)
                Scoop();
            Flush(FireAhead());
        }
        Assert.Equal(5, LevelRunData.Instance.TotalPriteTixCount);
        Assert.True(SurvivalPointsManager.Instance.Points > 0);

        // Land on the strip: the checkpoint is saved.
        var strip = FlyUntil(() => Object.FindObjectsOfType<LandingStrip>().FirstOrDefault(s => s.transform.position.x > PlaneController.Instance.transform.position.x));
        DescendTo(strip.transform.position);
        var area = strip.GetComponentsInChildren<Collider2D>().First(c => c.gameObject.layer == LayerMask.NameToLayer("LandingArea"));
        Physics2D.FireTriggerEnter(PlaneCollider(), area);
        Until("SurvivalCheckpointState");
        Physics2D.FireTriggerExit(PlaneCollider(), area);
        Assert.Equal("DeepForest", Persistence.GetSurvivalCheckpoint().Key);
        Screen<CheckpointActivatedScreen>().Button("continueButton").Press();
        Until("SurvivalGameplayState");

        // A crash offers a revive for an ad: with none to play it fails; with one it revives.
        Crash();
        var adOffer = Screen<SurvivalReviveAdOfferScreen>();
        adOffer.Button("adReviveButton").Press();
        Frames(60);
        Assert.Equal("failed", ((VisualStateMachine)adOffer.Get("visualStateMachine")).CurrentStateId);
        IronSource.Agent.StandInAdAvailable = true;
        Frames(2);
        adOffer.Button("adReviveButton").Press();
        Frames(60);
        Screen<SurvivalRevivedScreen>().Button("continueButton").Press();
        Resume();

        // The next revive costs coins: 100 of the 250 revive, then 200 of the 150 left are refused.
        Crash();
        Screen<SurvivalReviveGenericOfferScreen>().Button("reviveButton").Press();
        Resume();
        Assert.Equal(150, Persistence.Coins);
        Crash();
        Screen<SurvivalReviveGenericOfferScreen>().Button("reviveButton").Press();
        Assert.True(Screen<OutOfCoinsScreen>().IsShowing);
        Assert.Equal(150, Persistence.Coins);
        Back();
        Screen<SurvivalReviveGenericOfferScreen>().Button("continueButton").Press();
        Until("SurvivalScoreState");
        Frames(300);
        int points = LevelRunData.Instance.SurvivalPoints;
        Assert.True(points >= 500);
        Assert.Equal(points, Persistence.GetSurvivalHighscore());
        Assert.Equal(150 + Mathf.FloorToInt(points * SurvivalPointsManager.Instance.PointsToCoinsFactor), Persistence.Coins);
        Assert.Equal(5, Persistence.GetFlushCount());
        Assert.True(Persistence.ExperienceInLevel > 0 || Persistence.ExperienceLevel > 1);
        Assert.Contains(MissionSlot.Slots, m => m.Progress > 0);

        // The next run offers the checkpoint: for an ad it starts at its stage, on a take-off strip.
        Screen<SurvivalScoreScreen>().Button("continueButton").Press();
        Until("SurvivalStartState");
        PressStart();
        Screen<CheckpointStartScreen>().Button("acceptButton").Press();
        Until("SurvivalGameplayState");
        Frames(60);
        Assert.Equal("DeepForest", Object.FindObjectOfType<SurvivalLevel>().CurrentStage.Key);
        Assert.Equal("Runway(Clone)", GroundUnderPlane().GetComponentInParent<LevelChunk>().name);

        // A crash on the take-off strip ends the run at its stage.
        Physics2D.FireTriggerEnter(PlaneCollider(), GroundUnderPlane());
        Until("SurvivalScoreState");
        Frames(300);
        Assert.True(Screen<SurvivalScoreScreen>().IsShowing);
        Assert.Equal("DeepForest", DeltaDNA.DDNA.Instance.RecordedEvents.Last(e => e.Key == "runEnd").Value["resultStage"]);
        Screen<SurvivalScoreScreen>().Button("continueButton").Press();
        Until("SurvivalStartState");
        AssertClean();
    });

    [Fact]
    public void AnUpgradeActivatedForAnAdAppliesInTheRun() => InFreshGame(() =>
    {
        ToSurvivalStart();
        var widget = ActivateForAd("ExtraBombs");
        Assert.True(widget.Upgrade.IsActive());
        Assert.False(Shows(widget.Button("getButton")));
        StartRun(false);
        Assert.Equal(2, PlaneController.Instance.WaterTank.AmmoCount);
        AssertClean();
    });

    [Fact]
    public void AtTheUpgradeLimitTheSubscriptionIsOfferedAndMakesUpgradesFree() => InFreshGame(() =>
    {
        ToSurvivalStart();
        ActivateForAd("ExtraBombs");
        ActivateForAd("SecondChance");
        var coolDown = Upgrade("CoolDown");
        coolDown.Button("getButton").Press();
        Assert.True(Screen<UpgradesFullScreen>().IsShowing);
        Assert.False(Screen<UpgradeInfoScreen>().IsShowing);

        StandardPurchasingModule.Instance().useFakeStoreAlways = true;
        Screen<UpgradesFullScreen>().Button("subscribeButton").Press();
        Until("ShopState");
        Assert.Equal(2, ShopJobTests.Snap().CurrentPage);
        ((List<ShopButton>)Screen<ShopScreen>().Get("buttons"))[4].Button("button").Press();
        Screen<SubscriptionInfoScreen>().Button("buyButton").Press();
        ContinuePending();
        Back();
        Until("SurvivalStartState");
        coolDown.Button("getButton").Press();
        Screen<UpgradeInfoScreen>().Button("activateButton").Press();
        Assert.False(Screen<PendingScreen>().IsShowing);
        Assert.True(coolDown.Upgrade.IsActive());
        AssertClean();
    });

    [Fact]
    public void PauseContinuesTheRunAndGoesBack() => InFreshGame(() =>
    {
        StartRun();
        Screen<PauseButtonScreen>().Button("pauseButton").Press();
        Until("PauseState");
        Assert.Equal(0, Time.timeScale);
        Assert.False(Shows(Screen<PauseScreen>().Button("retryButton")));
        Screen<PauseScreen>().Button("continueButton").Press();
        Until("SurvivalGameplayState");
        float x = PlaneController.Instance.transform.position.x;
        Frames(30);
        Assert.True(PlaneController.Instance.transform.position.x > x);
        Screen<PauseButtonScreen>().Button("pauseButton").Press();
        Until("PauseState");
        Screen<PauseScreen>().Button("backButton").Press();
        Until("SurvivalStartState");
        Assert.Equal(1, Time.timeScale);
        AssertClean();
    });

    static UpgradeWidget Upgrade(string name) => Object.FindObjectsOfType<UpgradeWidget>().First(w => w.Upgrade.name == name);

    // A tap on the upgrade, on its activate, and the ad's pending popup's continue once it played.
    internal static UpgradeWidget ActivateForAd(string name)
    {
        var widget = Upgrade(name);
        widget.Button("getButton").Press();
        IronSource.Agent.StandInAdAvailable = true;
        Frames(2);
        Assert.False(Shows(Screen<UpgradeInfoScreen>().Button("deactivateButton")));
        Screen<UpgradeInfoScreen>().Button("activateButton").Press();
        Frames(60);
        ContinuePending();
        return widget;
    }

    // From the title to the survival start screen.
    static void ToSurvivalStart()
    {
        ToMenu("Survivor");
        Screen<MenuScreen>().Button("survivalButton").Press();
        Until("SurvivalStartState");
    }

    // From the title (or the survival start screen) to a survival run with the throttle held.
    internal static void StartRun(bool fromTitle = true)
    {
        if (fromTitle)
            ToSurvivalStart();
        PressStart();
        Until("SurvivalGameplayState");
        Input.SetButton("Accelerate", true);
        Frames(60);
        LoadingScreen.Instance.Button("continueButton").Press();
        Assert.True(Screen<PauseButtonScreen>().IsShowing);
    }

    internal static T FlyUntil<T>(System.Func<T> found) where T : class
    {
        for (int i = 0; i < 3600 && found() == null; i++)
            Fly(0);
        Assert.NotNull(found());
        return found();
    }

    // Flies on towards a point ahead, descending to just above it.
    internal static void DescendTo(Vector3 target)
    {
        var plane = PlaneController.Instance;
        for (int i = 0; i < 1200 && (plane.transform.position.x < target.x - 5 || plane.Speed.y > 0 || plane.transform.position.y < target.y + 1); i++)
            Fly(target.y + 4);
        Input.SetAxis("Steer", 0);
    }

    // A frame of flight, the finger steering towards the altitude.
    internal static void Fly(float altitude)
    {
        var plane = PlaneController.Instance;
        float wanted = Mathf.Clamp((altitude - plane.transform.position.y) * 2, -20, 20);
        Input.SetAxis("Steer", -Mathf.Clamp((Mathf.Repeat(wanted - plane.Angle * Mathf.Rad2Deg + 180, 360) - 180) / 20, -1, 1));
        Frames(1);
    }

    // The plane hits the ground under it, and the revive offer shows.
    static void Crash()
    {
        Contact(PlaneCollider(), GroundUnderPlane());
        Until("SurvivalReviveOfferState");
        Frames(30);
    }

    // A revived run waits for a fresh press of the throttle.
    static void Resume()
    {
        Input.SetButton("Accelerate", false);
        Until("SurvivalGameplayState");
        Frames(60);
        Input.SetButton("Accelerate", true);
        for (int i = 0; i < 300; i++)
            Fly(0);
    }

    internal static void Contact(Collider2D a, Collider2D b)
    {
        Physics2D.FireTriggerEnter(a, b);
        Frames(30);
        Physics2D.FireTriggerExit(a, b);
        Frames(1);
    }

    // The ground of the level chunk under the plane.
    internal static Collider2D GroundUnderPlane() => GroundUnder(PlaneController.Instance.transform.position.x);

    static Collider2D GroundUnder(float x) => Object.FindObjectsOfType<LevelChunk>().First(c => c.AnchorLeft.x <= x && x < c.AnchorRight.x).GetComponentInChildren<Surface>().GetComponent<Collider2D>();

    internal static Collider2D PlaneCollider() => Object.FindObjectOfType<PlanePhysics>().GetComponentsInChildren<PolygonCollider2D>().First();

    // The water fillers skim a lake ahead until the tank is full.
    internal static void Scoop()
    {
        var water = FlyUntil(() => Object.FindObjectsOfType<Collider2D>().FirstOrDefault(c => c.gameObject.layer == LayerMask.NameToLayer("Water") && c.transform.position.x > PlaneController.Instance.transform.position.x));
        var fillers = Object.FindObjectOfType<PlanePhysics>().GetComponentsInChildren<CircleCollider2D>().Where(c => c.name == "WaterFiller").ToList();
        fillers.ForEach(f => Physics2D.FireTriggerEnter(f, water));
        for (int i = 0; i < 600 && !PlaneController.Instance.WaterTank.IsFull; i++)
            Frames(1);
        fillers.ForEach(f => Physics2D.FireTriggerExit(f, water));
        Assert.True(PlaneController.Instance.WaterTank.IsFull);
    }

    internal static Fire FireAhead() => FlyUntil(() => Fire.ActiveInstances.FirstOrDefault(f => f.gameObject.activeInHierarchy && !f.IsFlushed && f.transform.position.x > PlaneController.Instance.transform.position.x + 20));

    // Over the fire a tap on the drop-bomb button drops a bomb on the ground by it, and its splash puts
    // the fire out.
    internal static void Flush(Fire fire)
    {
        while (PlaneController.Instance.transform.position.x < fire.transform.position.x - 5)
            Fly(0);
        Bomb(fire);
    }

    internal static void Bomb(Fire fire)
    {
        Assert.InRange(PlaneController.Instance.transform.position.x - fire.transform.position.x, -10, 10);
        Shown(((DropBombButton)Screen<PlaneInputScreen>().Get("dropBombButton")).HoldButton).Tap();
        Frames(1);
        var bomb = Object.FindObjectOfType<WaterBomb>();
        Physics2D.FireTriggerEnter(bomb.GetComponent<Collider2D>(), GroundUnder(fire.transform.position.x));
        Frames(1);
        var splash = Object.FindObjectOfType<WaterBombExplosion>();
        Physics2D.FireTriggerEnter(fire.GetComponent<Collider2D>(), splash.GetComponent<Collider2D>());
        Frames(1);
        Assert.True(fire.IsFlushed);
    }
}

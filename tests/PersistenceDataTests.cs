/*
 * Tests Persistence and the data it saves, in a test's own folders given by GameDataTest. It
 * covers values kept across a restart and carried in the cloud save, recorded runs through
 * serialization and storage, a level keeping its best run, pack stars and unlocks, plane stats
 * summed from plane, skin and upgrade, and the version stamp. The helpers at the top fake a
 * restart, build a cloud save, and make one-stat lists and one-frame runs. Keys made with the id
 * field keep one test from reading values another test left in the Persistence cache.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The save, level packs, recorded runs and plane stats, over a test's own
/// PlayerPrefs and Resources folders. Keys carry a fresh id, since Persistence caches by key.</summary>
public class PersistenceDataTests : GameDataTest
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets its own random name
    /// here.
    /// </summary>
    readonly string id = Path.GetRandomFileName();

    /// <summary>The game quits and starts again: PlayerPrefs is read back from its file.</summary>
    void Restart()
    {
        // Save comes first, so the file that is read back holds the values just set.
        PlayerPrefs.Save();
        string prefs = Application.persistentDataPath;
        Application.persistentDataPath = Path.Combine(Folder, "elsewhere");
        // The HasKey call is made while persistentDataPath points at another folder; the path is
        // then put back, so the next read goes to the saved file.
        PlayerPrefs.HasKey("");
        Application.persistentDataPath = prefs;
    }

    static SaveObject CloudSave()
    {
        // Authentication is set up only while its service is still null, with one 0.1 s frame run
        // before the save object is generated.
        if (Authentication.Service == null)
        {
            Authentication.Initialize();
            Engine.RunFrames(1, 0.1f);
        }
        return new PlayerPrefsPersistenceService().GenerateSaveObject();
    }

    static PlaneStatsList Stats(PlaneStatistic statistic, float value)
    {
        var stat = new PlaneStatsList.Stat { Statistic = statistic, Value = value };
        // The list is filled through its stats field and holds just this one stat.
        return new PlaneStatsList().Set("stats", new List<PlaneStatsList.Stat> { stat });
    }

    static LevelRunRecording Run(float runTime, bool crashed)
    {
        // The one frame's time becomes the run's RunTime, which the best-run test reads back:
        // Run(25f, ...) reads as 25.
        var frame = new LevelRunRecording.PlaneFrameData { Time = runTime };
        return new LevelRunRecording { IsCrashed = crashed, Frames = new[] { frame } };
    }

    [Fact]
    public void SavedValueReadsBackAfterARestartAndTravelsInTheCloudSave()
    {
        Persistence.SetLevelAchievedStarCount(id, 2);

        Restart();
        // The save goes through its string form and back, so the check sees it as it would travel.
        var save = JsonUtility.FromJson<SaveObject>(CloudSave().ToString());
        Assert.Contains(save.Ints, x => x.Key.Contains(id) && x.Value == 2);

        // The save restored on another device reads back through Persistence.
        Application.persistentDataPath = Path.Combine(Folder, "device2");
        // Loading the save object onto the second folder is enough for the star count to read back
        // through Persistence.
        Persistence.LoadSaveObject(save);
        Assert.Equal(2, Persistence.GetLevelAchievedStarCount(id));
    }

    [Fact]
    public void RecordedRunSurvivesSerializationAndTheSave()
    {
        // The input screen exists but is inactive.
        Make<PlaneInputScreen>("Input").gameObject.SetActive(false);
        var plane = Make<Plane>("Plane");
        plane.Title = new LocalizedText { Keyword = "plane-a" };
        plane.Set("CurrentSkin", new PlaneSkin { Title = new LocalizedText { Keyword = "skin|red" } });
        var tank = Make<WaterTank>("Tank");
        var controller = Make<PlaneController>("Controller").Set("Plane", plane)
            .Set("PlanePhysics", Make<PlanePhysics>("Physics")).Set("waterTank", tank);
        // Only the recorder runs; the controller's state is set as a flight would leave it.
        controller.enabled = tank.enabled = false;
        controller.Speed = new Vector2(12f, -3f);
        controller.transform.position = new Vector3(5f, 2f, 0f);

        var recorder = PlaneRunRecorder.StartRecording();
        // Six 0.1 s frames give six recorded frames; the controller is disabled, so the last frame
        // still holds the speed set above.
        Engine.RunFrames(6, 0.1f);
        var run = recorder.GetRecording(flushCount: 4);
        var bombFrame = new LevelRunRecording.BombData.FrameData { Time = 0.1f, Position = new Vector2(1.5f, -2f) };
        // A bomb with one frame is added by hand, so bomb data goes through the round trip as
        // well.
        run.Bombs = new[] { new LevelRunRecording.BombData { DropTime = 0.2f, Frames = new[] { bombFrame } } };

        Assert.Equal(6, run.Frames.Length);
        Assert.Equal(new Vector2(12f, -3f), run.Frames[5].Speed);
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so the round trip under it checks that the numbers
        // survive another culture; the finally block puts the original culture back for later
        // tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var back = LevelRunRecording.Deserialize(LevelRunRecording.Serialize(run));
            // The two runs are compared through their JsonUtility text, field by field.
            Assert.Equal(JsonUtility.ToJson(run), JsonUtility.ToJson(back));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        var level = Make<Level>("Level" + id);
        // The run is stored through the level, and Get reads it back from persistence for that
        // same level.
        level.SetPersistenceRunRecording(run);
        Assert.Equal(JsonUtility.ToJson(run), JsonUtility.ToJson(LevelRunRecording.Get(level)));
    }

    [Fact]
    public void LevelKeepsItsBestRunOnly()
    {
        var level = Make<Level>("Level" + id);
        level.SetPersistenceRunRecording(Run(30f, crashed: false));
        // A crashed run doesn't replace the stored one, even though its 10 s beats 30 s.
        level.SetPersistenceRunRecording(Run(10f, crashed: true));
        Assert.Equal(30f, LevelRunRecording.Get(level).RunTime);

        level.SetPersistenceRunRecording(Run(25f, crashed: false));
        // A finished 25 s run replaces the 30 s one, so among finished runs the shorter time is
        // kept.
        Assert.Equal(25f, LevelRunRecording.Get(level).RunTime);
    }

    [Fact]
    public void PackStarsAndUnlocksFollowItsLevelsResults()
    {
        var levels = new List<Level> { Make<Level>("A" + id), Make<Level>("B" + id), Make<Level>("C" + id) };
        var pack = ScriptableObject.CreateInstance<LevelPack>().Set("levels", levels);
        // The full-pack requirement is made before any score and checked as the results change.
        var allStars = RewardRequirement.GetFullLevelPackScoreRequirement(pack);
        Assert.True(pack.IsLevelUnlocked(levels[0]));
        Assert.False(pack.IsLevelUnlocked(levels[2]));

        levels[0].SubmitScore(3, 3, 3, 20f, false);
        levels[1].SubmitScore(1, 3, 1, 20f, false);
        // A worse result later keeps the level's best stars.
        levels[0].SubmitScore(1, 3, 1, 20f, false);

        // From the first argument as stars: level A keeps its best of 3, and B has 1, so 3 + 1 =
        // 4. The third level is open, but the full-pack requirement is not met.
        Assert.Equal(4, pack.AchievedStarCount);
        Assert.True(pack.IsLevelUnlocked(levels[2]));
        Assert.False(allStars.Check());

        levels[1].SubmitScore(3, 3, 3, 20f, false);
        levels[2].SubmitScore(3, 3, 3, 20f, false);
        // All three levels at 3 stars meet the full-pack requirement.
        Assert.True(allStars.Check());
    }

    [Fact]
    public void PlaneSettingsAddTheSkinsAndUpgradesStats()
    {
        // The settings asset gives base values of maxEngineSpeed 10 and steerSpeed 2, and
        // Initialize loads it.
        Asset("Other/PlaneControllerSettings.asset", "{\"m_Script\":\"PlaneControllerSettings\",\"maxEngineSpeed\":10,\"steerSpeed\":2}");
        PlaneControllerSettings.Initialize();
        var plane = Make<Plane>("Plane");
        plane.Stats = Stats(PlaneStatistic.MaxEngineSpeed, 1f);
        var skin = new PlaneSkin().Set("stats", Stats(PlaneStatistic.SteerSpeed, 0.5f));
        skin.Initialize(plane);
        var upgrade = ScriptableObject.CreateInstance<Upgrade>();
        upgrade.Stats = Stats(PlaneStatistic.MaxEngineSpeed, 2f);
        var inventory = ScriptableObject.CreateInstance<UpgradeInventory>();
        inventory.AddUpgrade(upgrade);

        var settings = PlaneControllerSettings.Get(skin);
        settings.SetUpgradeInventory(inventory);

        // The plane and its upgrade add to the base: 10 + 1 + 2 = 13.
        Assert.Equal(13f, settings.MaxEngineSpeed);
        // The skin adds its steer speed to the base: 2 + 0.5 = 2.5.
        Assert.Equal(2.5f, settings.SteerSpeed);
        Assert.Equal(1f, skin.CumulativeStats.GetMetricValue(PlaneStatisticMetric.Speed));
        // Summing into the settings leaves the plane's own stat at 1.
        Assert.Equal(1f, plane.Stats.GetValue(PlaneStatistic.MaxEngineSpeed));
    }

    [Fact]
    public void StartingOnAnUnversionedSaveStampsTheCurrentVersion()
    {
        // The loaded save holds no strings, ints or floats, so it has no PersistenceVersionNumber.
        Persistence.LoadSaveObject(new SaveObject("p", new SaveObject.Meta(System.DateTime.UtcNow, "d", 1, 0, 0),
            new List<StoredString>(), new List<StoredInt>(), new List<StoredFloat>()));

        Persistence.Initialize();

        // Initialize after the load stamps the current version, both on Persistence and as an int
        // in the cloud save.
        Assert.Equal(PersistenceMigrator.CURRENT_VERSION, Persistence.PersistenceVersionNumber);
        Assert.Contains(CloudSave().Ints, x => x.Key == "PersistenceVersionNumber" && x.Value == PersistenceMigrator.CURRENT_VERSION);
    }
}

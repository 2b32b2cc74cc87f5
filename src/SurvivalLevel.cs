/*
 * Builds the survival course as a chain of parts drawn from the current stage's pools. Each frame,
 * UpdateLevelStream appends parts until the chain reaches 80 units ahead of the camera's
 * MaxPositionX, and retires parts that end more than 90 units behind it. Each new part is placed
 * so that its left anchor meets the previous part's right anchor, and its fires and cave opening
 * stay wired to this level until it is unstreamed. A move between cave and non-cave stages inserts
 * an ambience stage. Entering that stage's opening tears the level down and rebuilds it through
 * queued tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Survival level generator, constantly requests level portions from current pool, then activates and adds them to level stream.
/// </summary>
public class SurvivalLevel : AbstractLevel
{
    public const string SPAWN_KEY = "Survival";

    // Maximal level elevation to start with. This matches the highest occuring start altitude of plane images, so the plane will not clip with terrain.
    private const float MAX_ALTITUDE_OFFSET = 15f;

    // Distance in front of the plane wherein Survival will request the generation of more platforms.
    private const float LEVEL_PART_STREAM_DISTANCE = 80f;

    // Distance from camera to whom Survival will remove platforms when they no longer exist.
    private const float LEVEL_PART_UNSTREAM_DISTANCE = 90f;

    /// <summary>
    /// Y position given to a part added while the chain is empty; every later part is placed
    /// relative to the part before it.
    /// </summary>
    private const float LEVEL_ALTITUDE_START = -15;

    public event Action<Fire, bool> OnPriteTixed;

    public event Action<Fire> OnFireOutOfScreen;

    public event Action OnNewStageStarted;

    public event Action<SurvivalStage> OnNewStageEntered;

    public event Action<SurvivalStage> OnCaveOpeningEntered;

    /// <summary>
    /// StartSurvival sets this back to true; while it is false, entering a cave opening does
    /// nothing.
    /// </summary>
    public bool IsCaveEntranceEnabled = true;

    public SurvivalStage CurrentStage { get; private set; }

    public SurvivalStage EnteredStage { get; private set; }

    /// <summary>
    /// Running water tally of the spawned parts, clamped to 0..5 after each addition and read by
    /// the water predicates in ActivateRandomPart.
    /// </summary>
    private float potentialWater;
    /// <summary>
    /// When false, no parts are streamed and GotoNextStage returns early; it turns false once a
    /// stage without NextStage runs out of parts.
    /// </summary>
    private bool isStreamEnabled;
    /// <summary>
    /// False while StartSurvival runs, so a StartStage reached during setup skips
    /// UpdateLevelStream.
    /// </summary>
    private bool isFullyInitialized;
    private Transform spawnPoint;
    /// <summary>
    /// Count of consecutive IsEmpty parts; any non-empty part resets it to zero.
    /// </summary>
    private int sequentialEmptyPartsSpawned;

    /// <summary>
    /// Active parts in left-to-right order: new parts go on the end and retired parts come off the
    /// front.
    /// </summary>
    private readonly List<SurvivalPart> levelParts = new List<SurvivalPart>();
    /// <summary>
    /// One entry per stage, marking the first logged part of that stage so the fly-over is reported
    /// once; only StartSurvival clears it.
    /// </summary>
    private readonly List<FirstStagePartLog> firstPartLogs = new List<FirstStagePartLog>();

    /// <summary>
    /// Builds the part pools of the theme switch stages, of both checkpoint stages and of every
    /// stage connected to startStage, so those pools exist before parts are requested from them.
    /// </summary>
    public void Construct(SurvivalStage startStage)
    {
        List<SurvivalStage> stages = new List<SurvivalStage>();
        stages.AddRange(SurvivalStage.LoadThemeSwitchStages());
        stages.Add(SurvivalStage.LoadCheckpointLandingStage());
        stages.Add(SurvivalStage.LoadCheckpointTakeOffStage());
        startStage.AddConnectedStagesToList(ref stages, false);

        foreach (SurvivalStage stage in stages)
        {
            stage.ConstructPool();
        }
    }

    /// <summary>
    /// Resets the level and starts a run at startStage. The first part comes from the start pool if
    /// there is one, else from the content pool. A take-off checkpoint is placed ahead of that part
    /// when the stage has one.
    /// </summary>
    public void StartSurvival(SurvivalStage startStage)
    {
        isFullyInitialized = false;

        // Reset level data.
        isStreamEnabled = true;

        // Unhooks the previous run's stage before CurrentStage is replaced, so its continue
        // requests no longer reach this level.
        if (CurrentStage != null)
        {
            CurrentStage.OnStageContinueRequest -= OnStageContinueRequest;
        }

        foreach (SurvivalStage stage in SurvivalStage.LoadAll())
        {
            stage.ClearBehaviours();
        }

        // UnstreamPart removes the entry first, so the list shrinks on each pass; false skips
        // NotifySurvived for fires left over from the old run.
        while (levelParts.Count > 0)
        {
            UnstreamPart(levelParts[0], true, false);
        }

        firstPartLogs.Clear();
        sequentialEmptyPartsSpawned = 0;

        // Notify init.
        LevelRunData.Instance.NotifyThemeVisit(startStage.Theme);
        startStage.ConstructPool();

        // Load the first platform (_always_ first platform, no matter the pool).
        // Use start pool if found one, else use the content pool to spawn the initial platform.
        SurvivalPartPool sourcePool = startStage.StartPool == null ? startStage.ContentPool : startStage.StartPool;
        SurvivalPart firstPart = sourcePool.ActivateRandomPart();
        potentialWater = firstPart.WaterGain;

        CurrentStage = startStage;
        EnteredStage = startStage;
        CurrentStage.ConstructBehaviours();
        CurrentStage.OnStageContinueRequest += OnStageContinueRequest;
        CurrentStage.NotifyPlaneInRange();
        // The run's stage from its start, also at a checkpoint start, whose first part lies past
        // the strip.
        LevelRunData.Instance.NotifyFlyOverNewStage(startStage);

        // Runs before the first part is added. With the chain empty, the checkpoint part lands at
        // LEVEL_ALTITUDE_START and the first part is attached to its right anchor. It reads
        // CurrentStage.Theme, so CurrentStage must already be set.
        SpawnCheckpointIfNeeded(startStage, false);

        AddLevelPartToEndOfLevel(firstPart);
        UpdateFlyingOverStages();

        IsCaveEntranceEnabled = true;

        isFullyInitialized = true;
    }

    /// <summary>
    /// Example: with MaxPositionX at 200, parts are appended until the last right anchor reaches
    /// 280, and parts whose right anchor is below 110 are removed.
    /// </summary>
    public void UpdateLevelStream()
    {
        // ActivateRandomPart matches against the last part, so nothing streams until a first part
        // exists.
        if (levelParts.Count == 0)
        {
            return;
        }

        // Caps one call at 11 additions: control counts down from 10, and the break comes after
        // the addition that takes it to -1.
        int control = 10;
        // When no part fits, AddLevelPartToEndOfLevel either stops the stream or moves on to the
        // next stage, so the condition is tested again on each pass.
        while (isStreamEnabled && SingletonMonoBehaviour<CameraPositioner>.Instance.MaxPositionX + LEVEL_PART_STREAM_DISTANCE > levelParts.GetLast().AnchorRight.x)
        {
            AddLevelPartToEndOfLevel(ActivateRandomPart());

            control--;
            if (control < 0)
            {
                Debug.LogError("Failed to update level stream.");
                break;
            }
        }

        while (levelParts.Count > 0 && SingletonMonoBehaviour<CameraPositioner>.Instance.MaxPositionX - LEVEL_PART_UNSTREAM_DISTANCE > levelParts[0].AnchorRight.x)
        {
            SurvivalPart planeOutOfRangeLevelPart = levelParts[0];
            UnstreamPart(planeOutOfRangeLevelPart);
        }
    }

    public void NotifyCrash()
    {
        if (CurrentStage == null)
        {
            return;
        }

        CurrentStage.NotifyPlaneCrash();
    }

    /// <summary>
    /// CurrentStage is null until StartSurvival has run.
    /// </summary>
    public Theme GetLevelTheme()
    {
        return CurrentStage.Theme;
    }

    public Vector2 GetLeftMostAnchor()
    {
        if (levelParts == null || levelParts.Count == 0)
        {
            Debug.LogWarning("Failed to get left most anchor, as there are no level parts available in this survival level: " + transform.name);
            return Vector2.zero;
        }

        return levelParts[0].AnchorLeft;
    }

    /// <summary>
    /// Retires every part, clears every stage's pool and behaviours, and detaches from the current
    /// stage before the base teardown; CurrentStage must be set by then.
    /// </summary>
    public override void Destruct()
    {
        UnstreamAndUnloadAll();

        CurrentStage.OnStageContinueRequest -= OnStageContinueRequest;

        OnPriteTixed = null;
        OnFireOutOfScreen = null;
        OnNewStageStarted = null;
        base.Destruct();
    }

    /// <summary>
    /// Left of the chain, this uses the first part's left anchor height plus its left water depth.
    /// Right of the chain, it uses the last part's right values. Otherwise it asks the first part
    /// whose right anchor is at or past worldX: with parts ending at x 50 and 100, worldX 70 goes
    /// to the second part.
    /// </summary>
    public override float GetAltitudeAtWorldX(float worldX)
    {
        if (levelParts.Count == 0)
        {
            return 0;
        }

        if (worldX < levelParts[0].AnchorLeft.x)
        {
            return levelParts[0].AnchorLeft.y + levelParts[0].WaterDepthLeft;
        }

        foreach (SurvivalPart levelPart in levelParts)
        {
            if (worldX <= levelPart.AnchorRight.x)
            {
                return levelPart.GetAltitudeAtWorldX(worldX);
            }
        }

        SurvivalPart last = levelParts.GetLast();
        return last.AnchorRight.y + last.WaterDepthRight;
    }

    public override Vector2 GetSpawnPosition()
    {
        SurvivalSpawnpoint spawnpoint = SurvivalSpawnpoint.GetLeftMostActiveInstance();

        if (spawnpoint == null)
        {
            Debug.LogWarning("Can't find spawnpoint in SurvivalLevel.");
            return new Vector2(-35, 12);
        }

        return spawnpoint.transform.position;
    }

    public override string GetSpawnKey()
    {
        return SPAWN_KEY;
    }

    /// <summary>
    /// The right Control key also calls GotoNextStage.
    /// </summary>
    private void Update()
    {
        UpdateLevelStream();
        UpdateFlyingOverStages();

        if (Input.GetKeyDown(KeyCode.RightControl))
        {
            GotoNextStage();
        }
    }

    /// <summary>
    /// For each logged stage not yet flown over, this fires when the camera's MaxPositionX passes
    /// the left anchor of that stage's first part. The stage is told that the plane is in range,
    /// the run data records the fly-over, and OnNewStageEntered is raised. IsFlyingOver then stays
    /// true, and FirstPart is only set while it is false.
    /// </summary>
    private void UpdateFlyingOverStages()
    {
        foreach (FirstStagePartLog firstStagePartLog in firstPartLogs)
        {
            if (firstStagePartLog.FirstPart == null)
            {
                continue;
            }

            if (firstStagePartLog.IsFlyingOver)
            {
                continue;
            }

            if (SingletonMonoBehaviour<CameraPositioner>.Instance.MaxPositionX > firstStagePartLog.FirstPart.AnchorLeft.x)
            {
                firstStagePartLog.Stage.NotifyPlaneInRange();
                firstStagePartLog.IsFlyingOver = true;

                // Notify.
                LevelRunData.Instance.NotifyFlyOverNewStage(firstStagePartLog.Stage);

                if (OnNewStageEntered != null)
                {
                    OnNewStageEntered(firstStagePartLog.Stage);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the level around caveOpening.TargetStage using tasks queued on TaskManager. In
    /// order, it unloads all parts and pools, resets elements, frees unused assets and builds the
    /// reachable pools. It then starts a CaveStart or CaveExit ambience stage ending in a landing
    /// part that suits the target stage. OnCaveOpeningEntered is raised directly here, not from a
    /// task.
    /// </summary>
    private void OnPlaneEnteredCaveOpening(CaveOpening caveOpening)
    {
        if (IsCaveEntranceEnabled == false)
        {
            return;
        }

        // Captured now, because the queued StartStage replaces CurrentStage before the lighting
        // step reads the previous theme.
        SurvivalStage previousStage = CurrentStage;
        SurvivalStage nextStage = caveOpening.TargetStage;

        TaskManager.AddTask(delegate
        {
            UnstreamAndUnloadAll();
        });

        TaskManager.AddTask(delegate
        {
            ResetElements(false, false);
        });

        TaskManager.AddTask(delegate
        {
            Resources.UnloadUnusedAssets();
        });

        // Queued after the unload, so ClearPool in that task does not clear pools built here;
        // StartStage rebuilds the ambience pool.
        TaskManager.AddTask(delegate
        {
            Construct(nextStage);
        });

        TaskManager.AddTask(delegate
        {
            // Entering a cave stage uses the CaveStart ambience; any other stage uses CaveExit.
            bool isNextStageCave = nextStage != null && nextStage.Theme.ThemeGroup.IsCave;
            string stageKey = isNextStageCave ? "CaveStart" : "CaveExit";

            SurvivalStage caveAmbienceStage = Resources.Load<SurvivalStage>("Content/Endless/ThemeSwitchParts/" + stageKey + "/" + stageKey);
            caveAmbienceStage.OverwriteTheme(nextStage.Theme);
            // Makes the ambience stage continue into the target stage when it requests to continue
            // or runs out of parts.
            caveAmbienceStage.NextStage = nextStage;

            // False leaves the ambience start pool unused; the landing part chosen below is
            // appended instead.
            StartStage(caveAmbienceStage, false);

            // Deactivate all but one path in planned stage, to ensure you land at the right location.
            SurvivalPartPool sourcePool = nextStage.StartPool == null ? nextStage.ContentPool : nextStage.StartPool;

            SurvivalPart firstPartOfNextStage = sourcePool.Pool.First();
            LevelChunkConnectionType firstConnectionTypeOfNextStage = firstPartOfNextStage.ConnectionTypeLeft;

            // True for a part whose right connection differs from the left connection of the
            // target stage's first pooled part.
            Predicate<SurvivalPart> isMatch_ConnectionType = x => x.ConnectionTypeRight != firstConnectionTypeOfNextStage;

            SurvivalPart landingPart;
            if (caveOpening.PreferredTargetPart == null)
            {
                landingPart = caveAmbienceStage.ContentPool.ActivateRandomPart(isMatch_ConnectionType);
            }
            else
            {
                // When the opening names a preferred part, parts of any other prefab are flagged
                // as well.
                Predicate<SurvivalPart> isMatch_Prefab = x => x.Prefab != caveOpening.PreferredTargetPart;
                landingPart = caveAmbienceStage.ContentPool.ActivateRandomPart(isMatch_ConnectionType, isMatch_Prefab);
            }

            // Tints the landing part's cave lights with the entrance colour of the stage the plane
            // came from.
            if (previousStage != null)
            {
                CaveOpeningLighting[] lights = landingPart.GetComponentsInChildren<CaveOpeningLighting>();
                foreach (var light in lights)
                {
                    light.SetColor(previousStage.Theme.CaveEntranceColor);
                }
            }

            // The first task emptied the chain, so unless a checkpoint was just spawned, this part
            // starts at LEVEL_ALTITUDE_START and is logged as the ambience stage's first part.
            AddLevelPartToEndOfLevel(landingPart);
        });

        TaskManager.AddTask(delegate
        {
            LevelRunData.Instance.NotifyFlyOverNewStage(nextStage);
        });

        if (OnCaveOpeningEntered != null)
        {
            OnCaveOpeningEntered(nextStage);
        }
    }

    /// <summary>
    /// Makes newStage current, moving behaviour construction and the continue subscription over
    /// from the old stage. It then re-enables streaming, raises OnNewStageStarted and adds a
    /// landing checkpoint if the stage has one. When asked, it also adds a part from the stage's
    /// start pool. A null newStage keeps the current stage and runs only these later steps.
    /// </summary>
    private void StartStage(SurvivalStage newStage, bool spawnPotentialStartPart)
    {
        LevelRunData.Instance.NotifyNewStage();

        if (newStage != null)
        {
            SurvivalStage currentStage = CurrentStage;
            currentStage.ClearBehaviours();
            currentStage.OnStageContinueRequest -= OnStageContinueRequest;

            CurrentStage = newStage;
            CurrentStage.ConstructPool();
            CurrentStage.ConstructBehaviours();
            CurrentStage.OnStageContinueRequest += OnStageContinueRequest;
        }

        // Generate new parts from start pool when available.
        isStreamEnabled = true;

        if (OnNewStageStarted != null)
        {
            OnNewStageStarted();
        }

        // Runs before the start part, so the checkpoint sits between the old stage's last part and
        // the new stage's first part.
        SpawnCheckpointIfNeeded(CurrentStage, true);

        if (spawnPotentialStartPart && CurrentStage.StartPool != null)
        {
            var potentialStartPart = CurrentStage.StartPool.ActivateRandomPart();
            AddLevelPartToEndOfLevel(potentialStartPart);
        }

        // Skipped during StartSurvival, which finishes its own chain setup first.
        if (isFullyInitialized)
        {
            UpdateLevelStream();
        }

        UpdateFlyingOverStages();
    }

    /// <summary>
    /// Records the flushed fire in the run data before passing it on to this level's listeners.
    /// </summary>
    private void OnPriteTixedInPart(Fire flushedFire, bool isAcrobatic)
    {
        // Notify the theme.
        LevelRunData.Instance.NotifyPriteTix(flushedFire, isAcrobatic);

        if (OnPriteTixed != null)
        {
            OnPriteTixed(flushedFire, isAcrobatic);
        }
    }

    private void OnFireOutOfScreenInPart(Fire fire)
    {
        if (OnFireOutOfScreen != null)
        {
            OnFireOutOfScreen(fire);
        }
    }

    private void OnStageContinueRequest()
    {
        GotoNextStage();
    }

    /// <summary>
    /// Parents the part under this level and places it. It wires the part's cave opening and fires,
    /// then updates the water tally, the first-part log, the spawn statistics and the empty-part
    /// streak. A false logAsFirstPart keeps checkpoint parts from becoming a stage's first-part
    /// marker.
    /// </summary>
    private void AddLevelPartToEndOfLevel(SurvivalPart activatedLevelPart, Vector3? overridePosition = null, bool logAsFirstPart = true)
    {
        if (activatedLevelPart == null)
        {
            // No active part found, check if there is an active stage. Otherwise stop survival.
            if (CurrentStage == null || CurrentStage.NextStage == null)
            {
                // Once the stream stops, later GotoNextStage calls return early until a stage
                // start turns it on again.
                isStreamEnabled = false;
            }
            else
            {
                Debug.LogWarning("No level parts left in this stage. Start new stage.");
                GotoNextStage();
            }

            return;
        }

        activatedLevelPart.transform.SetParent(transform);

        if (overridePosition != null)
        {
            activatedLevelPart.transform.position = overridePosition.GetValueOrDefault();
        }
        else
        {
            if (levelParts.Count > 0)
            {
                // Shifts the part by the offset from its own left anchor to the previous right
                // anchor, so the two anchors meet. Example: with a previous right anchor at (100,
                // 2) and a part at (0, 0) whose left anchor is (-5, 1), the part moves to (105,
                // 1). Going through Vector2 also sets z to 0.
                activatedLevelPart.transform.position = levelParts.GetLast().AnchorRight + (Vector2)activatedLevelPart.transform.position - activatedLevelPart.AnchorLeft;
            }
            else
            {
                // The first part of an empty chain gets x 0 and y LEVEL_ALTITUDE_START.
                activatedLevelPart.transform.position = Vector3.up * LEVEL_ALTITUDE_START;
            }
        }

        CaveOpening caveOpening = activatedLevelPart.GetComponent<CaveOpening>();
        if (caveOpening != null)
        {
            // Unsubscribed again in UnstreamPart, as are the fire handlers below.
            caveOpening.OnEnter += OnPlaneEnteredCaveOpening;
        }

        levelParts.Add(activatedLevelPart);

        potentialWater += activatedLevelPart.WaterGain;
        // Example: a tally of 4 plus a gain of 3 is held at 5.
        potentialWater = Mathf.Clamp(potentialWater, 0f, 5f);

        if (logAsFirstPart)
        {
            // Keyed by the stage that is current when the part is added, so the first part after a
            // stage change opens that stage's entry.
            FirstStagePartLog firstStagePartLog = firstPartLogs.Find(x => x.Stage == CurrentStage);
            if (firstStagePartLog == null)
            {
                firstStagePartLog = new FirstStagePartLog()
                {
                    IsFlyingOver = false,
                    Stage = CurrentStage
                };

                firstPartLogs.Add(firstStagePartLog);
            }

            if (firstStagePartLog.FirstPart == null)
            {
                if (firstStagePartLog.IsFlyingOver == false)
                {
                    firstStagePartLog.FirstPart = activatedLevelPart;
                }
            }
        }

        foreach (Fire fire in activatedLevelPart.Fires)
        {
            fire.OnFlushed += OnPriteTixedInPart;
            fire.OnOutOfScreen += OnFireOutOfScreenInPart;
        }

        // Notify the theme.
        if (CurrentStage != null && isStreamEnabled)
        {
            LevelRunData.Instance.NotifyPartSpawn();

            if (activatedLevelPart.FireCount > 0)
            {
                LevelRunData.Instance.NotifyFireSpawns(activatedLevelPart.FireCount);
            }
        }

        // Checkpoint parts count towards the empty streak as well.
        if (activatedLevelPart.IsEmpty)
        {
            ++sequentialEmptyPartsSpawned;
        }
        else
        {
            sequentialEmptyPartsSpawned = 0;
        }
    }

    /// <summary>
    /// Removes a part from the chain, unhooks its fires and cave opening, and asks it to retire.
    /// When callbackSurvivedFires is true, each fire that was not flushed is first told that it
    /// survived.
    /// </summary>
    private void UnstreamPart(SurvivalPart activateLevelPart, bool instantUnstream = false, bool callbackSurvivedFires = true)
    {
        // Removal comes before the null check, so even a null entry leaves the list and the unload
        // loops end.
        levelParts.Remove(activateLevelPart);

        if (activateLevelPart == null)
        {
            return;
        }

        foreach (Fire fire in activateLevelPart.Fires)
        {
            if (fire == null)
            {
                continue;
            }

            if (callbackSurvivedFires && fire.IsFlushed == false)
            {
                fire.NotifySurvived();
            }

            fire.OnFlushed -= OnPriteTixedInPart;
            fire.OnOutOfScreen -= OnFireOutOfScreenInPart;
        }

        CaveOpening caveOpening = activateLevelPart.GetComponent<CaveOpening>();
        if (caveOpening != null)
        {
            caveOpening.OnEnter -= OnPlaneEnteredCaveOpening;
        }

        // instantUnstream == true means the stage has ended, so retire all parts no matter what though.
        activateLevelPart.RequestRetirement(instantUnstream);
    }

    /// <summary>
    /// Asks the current content pool for a random part. Each predicate passed is true for a part
    /// that breaks one rule: unmet conditions, a left connection unlike the last part's right
    /// connection, the fire spawn target, the 0..5 water range, or the empty streak limit. Returns
    /// null without asking when HasOnlyPartsWithUncheckedConditions is set.
    /// </summary>
    private SurvivalPart ActivateRandomPart()
    {
        // Needs at least one part in the chain; UpdateLevelStream checks this before calling.
        SurvivalPart lastLevelPart = levelParts.GetLast();
        LevelChunkConnectionType currentConnectionType = lastLevelPart.ConnectionTypeRight;

        if (CurrentStage.ContentPool.HasOnlyPartsWithUncheckedConditions)
        {
            return null;
        }

        Predicate<SurvivalPart> isMatch_IsConditionMet = x => x.CheckConditions() == false;

        Predicate<SurvivalPart> isMatch_ConnectionType = x => x.ConnectionTypeLeft != currentConnectionType;

        // Applies only to stages continued by SpawnFiresCondition with a positive FireCount. It is
        // true when StageFireSpawnCount minus the part's WaterGain is still above FireCount: 12
        // minus 1 is 11, which is above 10.
        Predicate<SurvivalPart> isMatch_SurvivalFireSpawnFilter = delegate (SurvivalPart x)
        {
            if (CurrentStage.ContinueBehaviourType != typeof(SpawnFiresCondition))
            {
                return false;
            }

            if (CurrentStage.FireCount <= 0)
            {
                return false;
            }

            if (LevelRunData.Instance.StageFireSpawnCount - x.WaterGain <= CurrentStage.FireCount)
            {
                return false;
            }

            return true;
        };

        // With a tally of 1, a part with gain -2 breaks the minimum; with a tally of 4, a part
        // with gain 2 breaks the maximum of 5.
        Predicate<SurvivalPart> isMatch_WaterMin = x => x.WaterGain < 0 && potentialWater + x.WaterGain < 0;
        Predicate<SurvivalPart> isMatch_WaterMax = x => x.WaterGain > 0 && potentialWater + x.WaterGain > 5;

        Predicate<SurvivalPart> isMatch_NonEmptyUntilMaxEmptyParts = x => false;
        // With SequentialEmptyPartsMax at 2, after two empty parts in a row every empty part is
        // flagged until a non-empty one resets the count; a value of 0 or less sets no limit.
        if (CurrentStage.SequentialEmptyPartsMax > 0 && sequentialEmptyPartsSpawned >= CurrentStage.SequentialEmptyPartsMax)
        {
            isMatch_NonEmptyUntilMaxEmptyParts = x => x.IsEmpty;
        }

        return CurrentStage.ContentPool.ActivateRandomPart(isMatch_IsConditionMet, isMatch_ConnectionType, isMatch_SurvivalFireSpawnFilter, isMatch_WaterMin, isMatch_WaterMax, isMatch_NonEmptyUntilMaxEmptyParts);
    }

    /// <summary>
    /// Between two stages that are both caves or both not caves, the next stage starts directly
    /// with its start part. Otherwise a CaveEnd or CaveEntrance ambience stage in the current theme
    /// starts first, and its cave openings point at the next stage, so entering one of them leads
    /// into OnPlaneEnteredCaveOpening.
    /// </summary>
    private void GotoNextStage()
    {
        if (CurrentStage == null)
        {
            return;
        }

        SurvivalStage nextStage = CurrentStage.NextStage;
        if (nextStage == null)
        {
            isStreamEnabled = false;
        }

        if (isStreamEnabled == false)
        {
            return;
        }

        // A stage without a theme counts as not a cave.
        bool wasCave = CurrentStage.Theme != null && CurrentStage.Theme.ThemeGroup.IsCave;
        bool isCave = nextStage.Theme != null && nextStage.Theme.ThemeGroup.IsCave;

        if (wasCave == isCave)
        {
            StartStage(nextStage, true);
        }
        else
        {
            string stageKey = wasCave ? "CaveEnd" : "CaveEntrance";
            SurvivalStage caveAmbienceStage = Resources.Load<SurvivalStage>("Content/Endless/ThemeSwitchParts/" + stageKey + "/" + stageKey);
            caveAmbienceStage.OverwriteTheme(CurrentStage.Theme);
            caveAmbienceStage.ConstructPool();

            // Every part in this pool needs a CaveOpening component, which is read here directly.
            foreach (SurvivalPart part in caveAmbienceStage.ContentPool.Pool)
            {
                CaveOpening caveOpening = part.GetComponent<CaveOpening>();
                caveOpening.TargetStage = nextStage;
            }

            StartStage(caveAmbienceStage, false);
        }
    }

    /// <summary>
    /// Adds one part from the landing or take-off checkpoint stage. Its right connection fits the
    /// first part of the stage's start or content pool. When the chain already has parts, its left
    /// connection also fits the last part's right connection.
    /// </summary>
    private void SpawnCheckpointIfNeeded(SurvivalStage stage, bool isLanding)
    {
        if (stage.HasCheckpoint == false)
        {
            return;
        }

        SurvivalStage checkpointStage = isLanding ? SurvivalStage.LoadCheckpointLandingStage() : SurvivalStage.LoadCheckpointTakeOffStage();

        // Deactivate all but one path in planned stage, to ensure you land at the right location.
        SurvivalPartPool sourcePool = stage.StartPool == null ? stage.ContentPool : stage.StartPool;

        LevelChunkConnectionType firstConnectionTypeOfNextStage = sourcePool.AllParts.First().ConnectionTypeLeft;
        Predicate<SurvivalPart> isMatch_ConnectionType = x => x.ConnectionTypeRight != firstConnectionTypeOfNextStage;

        SurvivalPart chosenPart;
        if (levelParts.Count > 0)
        {
            Predicate<SurvivalPart> isMatch_OldConnectionType = x => x.ConnectionTypeLeft != levelParts.GetLast().ConnectionTypeRight;
            chosenPart = checkpointStage.ContentPool.ActivateRandomPart(isMatch_OldConnectionType, isMatch_ConnectionType);
        }
        else
        {
            chosenPart = checkpointStage.ContentPool.ActivateRandomPart(isMatch_ConnectionType);
        }

        // Both callers have already set CurrentStage to the stage being started.
        chosenPart.OverwriteTheme(CurrentStage.Theme);

        LandingStrip strip = chosenPart.GetComponent<LandingStrip>();
        if (strip != null)
        {
            strip.Initialize(stage);
        }

        // Not logged as a first part, so the stage's fly-over triggers at its own first part.
        AddLevelPartToEndOfLevel(chosenPart, null, false);
    }

    /// <summary>
    /// Retires every part at once without survival callbacks, then clears the pool and behaviours
    /// of every stage that LoadAll returns.
    /// </summary>
    private void UnstreamAndUnloadAll()
    {
        while (levelParts.Count > 0)
        {
            UnstreamPart(levelParts[0], true, false);
        }

        foreach (SurvivalStage stage in SurvivalStage.LoadAll())
        {
            stage.ClearPool();
            stage.ClearBehaviours();
        }
    }

    /// <summary>
    /// Tracks, for one stage, its first logged part and whether the camera has passed it.
    /// </summary>
    private class FirstStagePartLog
    {
        public SurvivalStage Stage;
        public SurvivalPart FirstPart;
        public bool IsFlyingOver;
    }
}

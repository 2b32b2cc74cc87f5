/*
 * Runs one round of a competitive match. It freezes time, spawns the round's level, resets the run
 * data, and starts a recorder for the local run and a ghost of the opponent's recording, both
 * paused. Once a black loading screen is ready it shows the fire map and timer. The first throttle
 * press unfreezes time and resumes recording, music and ghost together. Fire flushes update the
 * run data and the map through the same fire index. A crash or finish stores the local recording
 * on the current round, reports analytics and moves the state machine to the round end state, with
 * a crash delay first when crashed.
 */
using System.Linq;

using UnityEngine;

public class CompetitiveGameplayState : GameplayState<CompetitiveGameplayState.StateData> {
    [SerializeField]
    private Reward competitiveReward;

    /// <summary>
    /// Set at activation on a fresh round and cleared by the first throttle press; while it is set,
    /// generateMap shows the accelerate hint.
    /// </summary>
    private bool isWaitingForThrottle;

    /// <summary>
    /// Set by the first queued task; later tasks, callbacks and overrides here all read it.
    /// </summary>
    private Level levelInstance;

    /// <summary>
    /// The recorder and the ghost are both created paused and resumed together in
    /// OnThrottleDownStart, so the recording and the ghost playback share one starting moment.
    /// </summary>
    private PlaneRunRecorder planeRunRecorder;
    private PlaneRunGhost timeGhost;

    protected override void OnActivate() {
        bool isStateContinued = false;

        if(isStateContinued == false) {
            // On a fresh round time stops and the input overlay stays up until the player presses
            // throttle.
            Time.timeScale = 0.0f;
            PlaneInputScreen.Instance.SetOverlayVisible(true, true);
            isWaitingForThrottle = true;
        }

        if(isStateContinued) {
            Time.timeScale = 1.0f;
        }

        TaskManager.AddTask(() => {
            if(isStateContinued == false) {
                // Queued before base.OnActivate, whose queued plane spawn and theme tasks read
                // levelInstance through GetPlaneSpawnPosition, GetPlaneSpawnAngle and
                // GetLevelTheme. The run is reset with the level's fire count.
                levelInstance = AbstractLevel.SpawnOrGetLevel<Level>(stateData.RunData.LevelPrefab, null);
                LevelRunData.Instance.ResetRun(levelInstance.FiresInInstance.Count);
            }
        });

        TaskManager.AddTask(() => {
            // Flushes of the level's fires route to OnPriteTixed; OnDeactivate removes the same
            // handlers.
            levelInstance.FiresInInstance.ForEach(x => x.OnFlushed += OnPriteTixed);
        });

        base.OnActivate();

        // On a fresh round the music is stopped and the plane muted; OnThrottleDownStart starts
        // both.
        TaskManager.AddTask(() => {
            if(isStateContinued) {
                StartMusic();
                SingletonMonoBehaviour<PlaneController>.Instance.SetSoundMute(false);
            } else {
                Audio.StopMusic();
                SingletonMonoBehaviour<PlaneController>.Instance.SetSoundMute(true);
            }
        });

        TaskManager.AddTask(() => {
            if(isStateContinued == false) {
                LevelScenery.SetAltitudesTarget(levelInstance);
            }
        });

        TaskManager.AddTask(() => {
            if(isStateContinued) {
                AddPlaneListeners();
            }
        });

        TaskManager.AddTask(() => {
            if(isStateContinued) {
                planeRunRecorder.Continue();
                if(timeGhost != null) {
                    timeGhost.Continue();
                }
            } else {
                // Recording starts here but is paused at once; OnThrottleDownStart resumes it at
                // the first throttle press.
                planeRunRecorder = PlaneRunRecorder.StartRecording();
                planeRunRecorder.Pause();

                CompetitiveRunData.RoundRunData opponentRun = stateData.RunData.CurrentRound.OpponentRun;
                // A ghost plays only when the opponent's round has a recording, so timeGhost can
                // stay null and is null-checked wherever it resumes.
                if(opponentRun != null && opponentRun.RunRecording != null) {
                    timeGhost = PlaneRunGhost.Play(opponentRun.RunRecording, Theme.CurrentTheme.ThemeGroup.IsCave);
                    timeGhost.Pause();
                }
            }
        });

        TaskManager.AddTask(() => {
            if(isStateContinued) {
                RunPerformanceRecorder.Instance.Continue();
            } else {
                RunPerformanceRecorder.Instance.StartRecording();
                RunPerformanceRecorder.Instance.Pause();
            }
        });

        TaskManager.AddTask(() => WaterFillHintTrigger.Activate()); 
        TaskManager.AddTask(() => LevelFinish.ShowFinish());

        // Passed to LoadingScreen.Load as the callback for when loading is done. The map is built
        // with the same fire count used for the run reset, so map slots line up with
        // FiresInInstance indices.
        System.Action generateMap = () => {
            if(isStateContinued == false) {
                AbstractScreen<FireMapScreen>.Instance.Initialize(levelInstance.FiresInInstance.Count);
                AbstractScreen<FireMapScreen>.Instance.SetFireFactor(1.0f, true);
            }
            AbstractScreen<FireMapScreen>.Instance.Show();

            if(isStateContinued == false) {
                // The round label is 1-based: index 0 shows round 1.
                string level = Localization.GetTranslation("competitive-round", new object[] { "round", (stateData.RunData.CurrentRoundIndex + 1) });

                // With three rounds, index 2 equals 3 - 1, so the last-round text replaces the
                // numbered label.
                bool lastRun = stateData.RunData.CurrentRoundIndex == stateData.RunData.Rounds.Count - 1;
                if(lastRun) {
                    level = Localization.GetTranslation("competitive-round-last");
                }

                AbstractScreen<TimerScreen>.Instance.Initialize(levelInstance, false, level);
            }
            AbstractScreen<TimerScreen>.Instance.Show();

            Analytics.Service. DispatchUIScreenOpened(Analytics.ScreenCategory.COMPETITIVE, Analytics.ScreenName.GAMEPLAY);

            if(isWaitingForThrottle) {
                HintScreen.Instance.ShowHint("AccelerateHint");
            }

            if(isStateContinued == false) {
                Analytics.Service .DispatchCompetitiveRunStarted(stateData.RunData.LevelPrefab, stateData.RunData.CurrentRoundIndex);

                // The handler removes itself on its first call, so only the first throttle press
                // starts the run.
                PlaneInputScreen.Instance.OnThrottleDown += OnThrottleDownStart;
            }
        };

        // Time is frozen above, and every load type but Black waits its show fade in scaled time
        // first, so each round loads at once (the original skipped that wait: skipPreload). The
        // first round also hides the searching screen.
        if(stateData.RunData.CurrentRoundIndex == 0) {
            bool versus = stateData.RunData.IsSoloRun == false; 

            if(versus) {
                CompetitiveSearchingScreen.Instance.ShowVersusHint();
            }

            LoadingScreen.Load(LoadingScreen.ScreenType.Black, generateMap);
            CompetitiveSearchingScreen.Instance.Hide(false);
        } else {
            LoadingScreen.Load(LoadingScreen.ScreenType.Black, generateMap);
        }
    }

    protected override void OnDeactivate() {
        base.OnDeactivate();
        // Removes the flush handlers added at activation.
        levelInstance.FiresInInstance.ForEach(x => x.OnFlushed -= OnPriteTixed);
        WaterFillHintTrigger.Deactivate();
        AbstractScreen<FireMapScreen>.Instance.Hide(false);
        AbstractScreen<TimerScreen>.Instance.Hide(false);
        AbstractScreen<HintScreen>.Instance.HideHints(false, true);
    }

    protected override Theme GetLevelTheme() {
        return levelInstance.GetTheme();
    }

    protected override void OnPlaneCrash(Collider2D collider) {
        base.OnPlaneCrash(collider);

        SingletonMonoBehaviour<CameraPositioner>.Instance.Deactivate();
        ProcessFinishQuests();
        planeRunRecorder.NotifyCrash();
        LevelRunData.Instance.LogPlaneStatisticToPersistence();

        LevelRunData.Instance.IsCrashed = true;
        float crashPositionX = SingletonMonoBehaviour<PlaneController>.Instance.transform.position.x;
        float spawnPositionX = levelInstance.GetSpawnPosition().x;
        float finishPositionX = levelInstance.GetFinishPositionX();
        // Crash progress as a percent of the spawn-to-finish distance: spawn 0, finish 200 and
        // crash at 50 give 100 / 200 * 50 = 25. A finish reports a fixed 100 instead.
        int crashPerformance = Mathf.RoundToInt(100f / (finishPositionX - spawnPositionX) * (crashPositionX - spawnPositionX));
        Analytics.Service .DispatchCompetitiveRunEnded(Analytics.RunResult.CRASH, stateData.RunData.LevelPrefab, LevelRunData.Instance, RunPerformanceRecorder.Instance, 
                                        crashPerformance, stateData.RunData.CurrentRoundIndex);

        LevelFinish.HideFinish(false);

        // Saves the local run's recording on the current round, so the round end state can read
        // it.
        stateData.RunData.CurrentRound.LocalRun.RunRecording = planeRunRecorder.GetRecording(LevelRunData.Instance.TotalPriteTixCount);

        // The queue is cleared, then the crash delay and the round end are queued in that order.
        // CrashingState calls ContinueQueue after its wait, which moves on to
        // CompetitiveRoundEndState.
        fsm.ClearQueue();

        fsm.GotoState<CrashingState, CrashingState.StateData>(new CrashingState.StateData(CrashingState.WaitDuration.Normal), queueMode: QueueMode.After);
        fsm.GotoState<CompetitiveRoundEndState, CompetitiveRoundEndState.StateData>(new CompetitiveRoundEndState.StateData(stateData.RunData), queueMode: QueueMode.After);

        fsm.ContinueQueue();
    }

    protected override void OnPlaneFinishHit() {
        base.OnPlaneFinishHit();

        SingletonMonoBehaviour<PlaneController>.Instance.Finish(levelInstance.GetTheme().ThemeGroup.IsCave);

        Audio.StopMusic();

        ProcessFinishQuests();
        LevelRunData.Instance.LogPlaneStatisticToPersistence();

        Analytics.Service .DispatchCompetitiveRunEnded(Analytics.RunResult.FINISH, stateData.RunData.LevelPrefab, LevelRunData.Instance, RunPerformanceRecorder.Instance, 100, stateData.RunData.CurrentRoundIndex);

        LevelFinish.HideFinish(false);

        stateData.RunData.CurrentRound.LocalRun.RunRecording = planeRunRecorder.GetRecording(LevelRunData.Instance.TotalPriteTixCount);

        // A finish skips the crash delay and goes straight to the round end.
        fsm.GotoState<CompetitiveRoundEndState, CompetitiveRoundEndState.StateData>(new CompetitiveRoundEndState.StateData(stateData.RunData));
    }

    /// <summary>
    /// When continuing, GameplayState keeps the existing plane and skips both the plane respawn and
    /// the camera activation.
    /// </summary>
    protected override bool IsReinstantiationOfPlaneDisabled() {
        return stateData.ContinueState;
    }

    #pragma warning disable 0693
    /// <summary>
    /// Carries the whole competitive run, including its current round, and whether this state
    /// continues a round instead of starting it.
    /// </summary>
    public class StateData : AbstractStateData {
        public CompetitiveRunData RunData { get; private set; }
        public bool ContinueState { get; private set; }

        public StateData ( CompetitiveRunData runData, bool continueState = false) : base() {
            this.RunData        = runData;
            this.ContinueState  = continueState;
        }
    }
    #pragma warning restore 0693

    /// <summary>
    /// Empty, so losing application focus during a competitive round does not pause it.
    /// </summary>
    protected override void GotoPauseState() {}

    protected override Vector2 GetPlaneSpawnPosition() {
        return levelInstance.GetSpawnPosition();
    }

    protected override float GetPlaneSpawnAngle() {
        return levelInstance.Spawnpoint.Angle;
    }

    protected override bool StartsFlying() {
        #pragma warning disable 0162
        return levelInstance.StartFlying;
        #pragma warning restore 0162
    }

    /// <summary>
    /// No retry fuel is passed to the plane's Initialize.
    /// </summary>
    protected override int GetRetryFuelAmount() {
        return 0;
    }

    /// <summary>
    /// Undoes the freeze set at activation: it restores time scale 1, clears the hint, overview,
    /// overlay and title, starts music and engine sound, and resumes the paused recorders and
    /// ghost.
    /// </summary>
    private void OnThrottleDownStart() {
        isWaitingForThrottle = false;
        HintScreen.Instance.HideHints(false, true);
        TimerScreen.Instance.HideOverview(false);

        PlaneInputScreen.Instance.OnThrottleDown -= OnThrottleDownStart;

        Time.timeScale = 1.0f;
        PlaneInputScreen.Instance.SetOverlayVisible(false, false);
        TimerScreen.Instance.SetTitleVisible(false, false);
        StartMusic();
        
        SingletonMonoBehaviour<PlaneController>.Instance.SetSoundMute(false);
        SingletonMonoBehaviour<PlaneController>.Instance.StartEngineSound();
        planeRunRecorder.Continue();
        RunPerformanceRecorder.Instance.Continue();

        if(timeGhost != null) {
            timeGhost.Continue();
        }
    }

    private void OnPriteTixed(Fire flushedFire, bool isAcrobatic) {
        LevelRunData.Instance.NotifyPriteTix(flushedFire, isAcrobatic);
        // The map was built with FiresInInstance.Count slots, so the fire's position in that list
        // names its slot.
        int index = levelInstance.FiresInInstance.IndexOf(flushedFire);
        AbstractScreen<FireMapScreen>.Instance.FlushFireAtIndex(index);
    }

    /// <summary>
    /// Called on both crash and finish, so any ended round completes the competitive quest and
    /// marks the reward as visited.
    /// </summary>
    private void ProcessFinishQuests() {
        Persistence.CompleteQuest(Quest.PlayCompetitive);

        competitiveReward.RewardStatus.IsVisited = true;
    }

    /// <summary>
    /// Follows the current theme, which GameplayState's queued task sets from the level theme.
    /// </summary>
    private void StartMusic() {
        Audio.PlayMusic(Theme.CurrentTheme.ThemeGroup.SceneryMusic);
    }
}

/*
 * Drives the first tutorial run on a survival level built from startStage, with behaviour chosen
 * by two flags in the state data. Without IsCinematicShowed, it builds the level and queues
 * scenery tasks, then leaves for IntroductionCinematicState behind a loading screen. When entered
 * with the flag set, it queues TaskManager tasks that rebuild the level on retry, wire plane
 * listeners, start analytics, music, hints and recording, and then runs them with ProcessInstant.
 * After that, the throttle button and acceleration hint appear with delays. A late PriteTix event
 * with a total of at least one switches to IntroductionFinishState, and a crash queues
 * CrashingState and then IntroductionCrashedState.
 */
using UnityEngine;

public class IntroductionGameplayState : GameplayState<IntroductionGameplayState.StateData>
{
    [SerializeField]
    private SurvivalStage startStage;

    private SurvivalLevel survivalLevel;
    private bool hasAccelerated;

    protected override void OnActivate()
    {
        // The time scale is forced to 1 before anything else, whatever value the previous state
        // left.
        Time.timeScale = 1;

        if (!stateData.IsCinematicShowed)
        {
            // Music.
            Audio.StopMusic(fade: false);

            // Cam.
            SingletonMonoBehaviour<CameraPositioner>.Instance.ResetPosition();

            LevelRunData.Instance.ResetRun();

            // Level & entities.
            InstantiateSurvivalLevel();

            // Base state.
            base.OnActivate();

            // Scenery.
            TaskManager.AddTask(delegate
            {
                LevelScenery.SetAltitudesTarget(survivalLevel);
            });
            // LevelStream.
            TaskManager.AddTask(delegate
            {
                survivalLevel.UpdateLevelStream();
            });

            if (!stateData.IsCinematicShowed)
            {
                LoadingScreen.Load(LoadingScreen.ScreenType.Default, delegate
                {
                    fsm.GotoState<IntroductionCinematicState>();
                }, true);
                // Returning here means the quest, analytics and control setup below only happen on
                // a later activation with IsCinematicShowed set.
                return;
            }
        }

        // The quest check limits the cinematic quest completion and the default plane unlock event
        // to activations where that quest is not yet recorded.
        if (!Persistence.IsQuestCompleted(Quest.CompleteIntroductionCinematic))
        {
            Persistence.CompleteQuest(Quest.CompleteIntroductionCinematic);

            // Analytics.
            Analytics.Service.DispatchPlaneUnlocked(Plane.GetDefault());
        }

        // Level retry.
        if (stateData.IsRetry)
        {
            // On retry the camera and level are rebuilt as queued tasks; a non-retry entry after
            // the cinematic does not rebuild the level here.
            TaskManager.AddTask(delegate
            {
                // Cam.
                SingletonMonoBehaviour<CameraPositioner>.Instance.ResetPosition();

                // Level & entities.
                InstantiateSurvivalLevel();
            });
        }

        // Base state.
        base.OnActivate();

        // When the plane is not reinstantiated (cinematic shown and not a retry), listeners are
        // attached to the plane already in the scene.
        if (IsReinstantiationOfPlaneDisabled())
        {
            // Add previous level instance of plane listeners.
            TaskManager.AddTask(delegate
            {
                AddPlaneListeners();
            });
        }

        // Analytics.
        if (stateData.IsRetry)
        {
            TaskManager.AddTask(delegate
            {
                Analytics.Service.DispatchRunRestarted(Analytics.PlayMode.TUTORIAL);
            });
        }
        TaskManager.AddTask(delegate
        {
            Analytics.Service.DispatchUIScreenOpened(Analytics.ScreenCategory.TUTORIAL, Analytics.ScreenName.GAMEPLAY);
        });
        TaskManager.AddTask(delegate
        {
            Analytics.Service.DispatchTutorialRunStarted();
        });
        TaskManager.AddTask(delegate
        {
            // The run data is reset again just before subscribing, so the PriteTix count checked
            // by OnLatePriteTixed covers only this run.
            LevelRunData.Instance.ResetRun();
            LevelRunData.Instance.OnLatePriteTix += OnLatePriteTixed;
        });

        // Music.
        TaskManager.AddTask(delegate
        {
            SingletonMonoBehaviour<PlaneController>.Instance.StartEngineSound();

            Audio.PlayMusic(Theme.CurrentTheme.ThemeGroup.SceneryMusic);
            SingletonMonoBehaviour<PlaneController>.Instance.SetSoundMute(false);
        });

        // Scenery.
        TaskManager.AddTask(delegate
        {
            LevelScenery.SetAltitudesTarget(survivalLevel);
        });
        TaskManager.AddTask(delegate
        {
            GoDownHintTrigger.Activate();
        });
        TaskManager.AddTask(delegate
        {
            RunPerformanceRecorder.Instance.StartRecording();
        });

        // Control screen.
        TaskManager.AddTask(delegate
        {
            // All controls start hidden except the overlay. The throttle button reappears in the
            // OnDone handler; this state does not show the steering or bomb buttons again.
            AbstractScreen<PlaneInputScreen>.Instance.SetDropBombButtonVisible(false, true);
            AbstractScreen<PlaneInputScreen>.Instance.SetSteeringButtonsVisible(false, true);
            AbstractScreen<PlaneInputScreen>.Instance.SetThrottleButtonVisible(false, true);
            AbstractScreen<PlaneInputScreen>.Instance.SetOverlayVisible(true, false);

            // Hint screen.
            AbstractScreen<HintScreen>.Instance.ShowHint("HoldDeviceHint", false, true);
        });
        TaskManager.AddTask(delegate
        {
            SingletonMonoBehaviour<PlaneController>.Instance.SetControlButtonsHighlightingEnabled(false);
            SingletonMonoBehaviour<PlaneController>.Instance.SetLoopingEnabled(false);
        });
        TaskManager.AddTask(delegate
        {
            IntroductionDiveHint.Construct();
        });

        // With these delays, the throttle button shows 1.5 s after the tasks finish and the
        // acceleration hint 0.4 s later. hasAccelerated is reset at the 1.5 s mark, so the hold
        // hint and overlay are hidden on the first later frame where speed x is positive.
        TaskManager.OnDone += delegate
        {
            CoroutineHelper.Delay(1.5f, delegate
            {
                hasAccelerated = false;

                AbstractScreen<PlaneInputScreen>.Instance.SetThrottleButtonVisible(true, false);

                CoroutineHelper.Delay(.4f, delegate
                {
                    AbstractScreen<HintScreen>.Instance.ShowHint("AccelerateHint", false, false);
                });
            });
        };
        // Everything above was only queued; it takes effect once ProcessInstant runs the tasks.
        TaskManager.ProcessInstant();
    }
    protected override void OnDeactivate()
    {
        base.OnDeactivate();

        GoDownHintTrigger.Deactivate();
        // This removes the subscription that a queued task made during activation.
        LevelRunData.Instance.OnLatePriteTix -= OnLatePriteTixed;

        AbstractScreen<HintScreen>.Instance.Hide(false);

        IntroductionDiveHint.Destruct(true);
    }
    protected override void OnActiveUpdate()
    {
        base.OnActiveUpdate();

        // Backspace skips straight to the outro at any point of the run.
        if (Input.GetKeyDown(KeyCode.Backspace))
            fsm.GotoState<IntroductionFinishState>();

        // The null check covers frames without a PlaneController instance; a positive x speed is
        // treated as the player's first acceleration.
        if (!hasAccelerated && SingletonMonoBehaviour<PlaneController>.Instance != null && SingletonMonoBehaviour<PlaneController>.Instance.Speed.x > 0)
        {
            hasAccelerated = true;

            AbstractScreen<HintScreen>.Instance.HideHint("HoldDeviceHint");
            AbstractScreen<PlaneInputScreen>.Instance.SetOverlayVisible(false, false);
        }
    }
    protected override Theme GetLevelTheme()
    {
        return startStage.Theme;
    }
    protected override void OnPlaneCrash(Collider2D collider)
    {
        base.OnPlaneCrash(collider);

        // Analytics.
        Analytics.Service.DispatchTutorialRunEnded(Analytics.RunResult.CRASH, RunPerformanceRecorder.Instance,
            LevelRunData.Instance.RunDuration, LevelRunData.Instance.TotalPriteTixCount);

        survivalLevel.NotifyCrash();

        SingletonMonoBehaviour<CameraPositioner>.Instance.Deactivate();

        Audio.StopMusic(fade: false);

        // The queue is cleared, then the crash wait with normal duration and the introduction
        // crashed screen are queued in that order; ContinueQueue starts them.
        fsm.ClearQueue();
        fsm.GotoState<CrashingState, CrashingState.StateData>(new CrashingState.StateData(CrashingState.WaitDuration.Normal), false, QueueMode.After);
        fsm.GotoState<IntroductionCrashedState>(false, QueueMode.After);
        fsm.ContinueQueue();
    }
    protected override Vector2 GetPlaneSpawnPosition()
    {
        return survivalLevel.GetSpawnPosition();
    }
    protected override bool StartsFlying()
    {
        // Returns false, so the run does not start in flight.
        return false;
    }
    protected override bool IsReinstantiationOfPlaneDisabled()
    {
        // Cinematic shown and not a retry gives true, and the plane is reused; cinematic not
        // shown, or any retry, gives false.
        return stateData.IsCinematicShowed && !stateData.IsRetry;
    }
    protected override void AddPlaneListeners()
    {
        base.AddPlaneListeners();

        SingletonMonoBehaviour<PlaneController>.Instance.OnWaterTouch += OnWaterTouched;
        SingletonMonoBehaviour<PlaneController>.Instance.OnTakeOff += OnTakeOff;
    }
    protected override void RemovePlaneListeners()
    {
        base.RemovePlaneListeners();

        SingletonMonoBehaviour<PlaneController>.Instance.OnWaterTouch -= OnWaterTouched;
        SingletonMonoBehaviour<PlaneController>.Instance.OnTakeOff -= OnTakeOff;
    }
    protected override void GotoPauseState()
    {
        
    }
    protected override int GetRetryFuelAmount()
    {
        // A retry in the introduction grants zero fuel.
        return 0;
    }
    private void InstantiateSurvivalLevel()
    {
        // Without a start stage, only the error is logged and no level tasks are queued.
        if (startStage == null)
        {
            Debug.LogError("Can't start introduction gameplay as no start stage is defined.");
            return;
        }

        // The work is split into two tasks: the level named Introduction is spawned or fetched and
        // constructed from startStage, and then the survival run is started on it.
        TaskManager.AddTask(delegate
        {
            survivalLevel = AbstractLevel.SpawnOrGetLevel<SurvivalLevel>(null, "Introduction");
            survivalLevel.Construct(startStage);
        });
        TaskManager.AddTask(delegate
        {
            survivalLevel.StartSurvival(startStage);
        });
    }
    private void OnWaterTouched()
    {
        LevelRunData.Instance.NotifyWaterTouch();
    }
    private void OnTakeOff()
    {
        LevelRunData.Instance.NotifyTakeOff();
    }
    private void OnLatePriteTixed()
    {
        // Any total of one or more ends the tutorial run, so the first PriteTix collected after
        // ResetRun triggers the outro.
        if (LevelRunData.Instance.TotalPriteTixCount >= 1)
        {
            // Trigger outro.
            fsm.GotoState<IntroductionFinishState>();
        }
    }

    /// <summary>
    /// IsCinematicShowed and IsRetry together select the activation path;
    /// IsReinstantiationOfPlaneDisabled shows how they combine.
    /// </summary>
    public new class StateData : AbstractStateData
    {
        public StateData(bool isCinematicShowed, bool isRetry)
        {
            IsCinematicShowed = isCinematicShowed;
            IsRetry = isRetry;
        }

        public bool IsCinematicShowed { get; private set; }
        public bool IsRetry { get; private set; }
    }
}

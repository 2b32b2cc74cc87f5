/*
 * Drives one player plane through a per-frame state machine keyed on FlyState. Initialize creates
 * the visual plane, the physics proxy, the water tank and the engine sound, then picks the
 * starting state. Each Update runs the handler for the current state and then integrates Speed
 * into the transform. While flying, engine power, gravity, drag and Angle combine into Speed, and
 * the proxy's WaterLevel (0 dry, 1 submerged) scales steering, lift, drag, audio and water pickup.
 * FixedUpdate copies the motion onto the rigidbody, whose contacts report water, ground, finish
 * and landing strips back.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
using UnityToolbag;

public class PlaneController : SingletonMonoBehaviour<PlaneController>
{
    /// <summary>
    /// Velocity in world units per second; ProcessPhysics integrates it into the transform and
    /// FixedUpdate feeds it to the rigidbody. Take-off, landing and taxi code overwrite single
    /// components of it in place.
    /// </summary>
    public Vector2 Speed;

    /// <summary>
    /// UpdateMain switches on this value, and Flying falls into the default branch that runs the
    /// full flight simulation.
    /// </summary>
    public enum FlyState 
    {
        Flying,
        TakingOff,
        Landing,
        LandingTaxi,
        Landed,
        Crashing,
        CaveFinish,
    }

    /// <summary>
    /// Crossfades one mixer between its above-water and under-water snapshots according to the
    /// water level; each entry of waterAudioMixers is configured in the inspector.
    /// </summary>
    [Serializable]
    private class WaterAudioMixer
    {
        [SerializeField]
        public AudioMixer Mixer;
        [SerializeField]
        public AudioMixerSnapshot AboveWaterSnapshot;
        [SerializeField]
        public AudioMixerSnapshot UnderWaterSnapshot;
        
        /// <summary>
        /// The weight and snapshot arrays are built on the first Update and reused afterwards, so
        /// later calls allocate nothing.
        /// </summary>
        private bool isInitialized;
        private float[] weights;
        private AudioMixerSnapshot[] snapshots;

        public void Update(float waterLevel)
        {
            if (!isInitialized)
            {
                weights = new float[2];
                snapshots = new AudioMixerSnapshot[] {AboveWaterSnapshot, UnderWaterSnapshot};
                isInitialized = true;
            }

            // Weights always sum to 1; for example, waterLevel 0.25 gives 0.75 above and 0.25
            // under, and the mixer reaches that blend over 0.2 s.
            weights[0] = 1 - waterLevel;
            weights[1] = waterLevel;

            Mixer.TransitionToSnapshots(snapshots, weights, 0.2f);
        }
    }

    /// <summary>
    /// Changed only through SetFlyState, so TimeInFlyState always restarts together with it.
    /// </summary>
    public FlyState CurrentFlyState { get; private set; }
    public Vector3 PositionOnFinish { get; private set; }

    /// <summary>
    /// Reset to 0 by SetFlyState and advanced in UpdateMain; landing, taxi and cave finish use it
    /// as their animation clock.
    /// </summary>
    public float TimeInFlyState { get; private set; }

    public bool IsFinished { get; private set; }

    public Plane Plane { get; private set; }
    public PlanePhysics PlanePhysics { get; private set; }
    public PlaneControllerSettings Settings { get; private set; }

    /// <summary>
    /// After finishing, the throttle counts as held so the autopilot keeps accelerating, but a
    /// running loop always reads as not accelerating.
    /// </summary>
    public bool IsAccelerating => (AbstractScreen<PlaneInputScreen>.Instance.IsHoldingThrottle || IsFinished) && !IsInLooping;
    public bool IsSteering => Mathf.Abs(AbstractScreen<PlaneInputScreen>.Instance.SteeringValue) > 0;
    public bool IsSteeringUp => AbstractScreen<PlaneInputScreen>.Instance.SteeringValue > 0;
    public bool IsSteeringDown => AbstractScreen<PlaneInputScreen>.Instance.SteeringValue < 0;
    public bool IsInLooping { get; private set; }
    /// <summary>
    /// While flying, UpdateLooping wraps this value into [0, 2π) each frame; ProcessEngineSpeed
    /// treats 0 as thrust along +x and π/2 as straight up.
    /// </summary>
    public float Angle { get; private set; } // In radians

    /// <summary>
    /// A missing instance counts as crashed, which covers the time after the delayed crash callback
    /// has destroyed the object.
    /// </summary>
    public static bool IsCrashed
    {
        get
        {
            if (Instance == null)
            {
                return true;
            }

            if (Instance.CurrentFlyState == FlyState.Crashing)
            {
                return true;
            }

            return false;
        }
    }

    public WaterTank WaterTank => waterTank;

    public float Altitude => currentAltitude;

    [Header("Audio")]
    [SerializeField]
    [Reorderable]
    private WaterAudioMixer[] waterAudioMixers;

    [Header("Sounds")]
    [SerializeField]
    private AudioLoopStack flyLoopStack; 
    [SerializeField]
    private AudioSource diveSound;
    [SerializeField]
    private AudioSource loopTrickSound;

    [Header("Prefabs")]
    [SerializeField]
    private WaterDive waterDivePrefab;
    [SerializeField]
    private EjectingPilot ejectingPilotPrefab;

    [Header("Water")]
    [SerializeField]
    private AnimationCurve waterGainCurve;
    
    /// <summary>
    /// Take-off tuning read by UpdateTakeOff; the two angles are in degrees and converted to
    /// radians by the helper methods at the end of the class.
    /// </summary>
    [Header("Take off")]
    [SerializeField]
    private float takeOffAcceleration;
    [SerializeField]
    private float takeOffMinSpeed;
    [SerializeField]
    private float takeOffRideAngle;
    [SerializeField]
    private float takeOffAngle;
    [SerializeField]
    private float takeOffAltitudePush;
    /// <summary>
    /// Fraction of takeOffMinSpeed at which the nose starts to rise from the ride angle towards
    /// takeOffAngle.
    /// </summary>
    [SerializeField]
    private float takeOffAngleStartFactor;
    [SerializeField]
    private float takeOffUpwardsPush;

    private Plane planePrefab;
    private WaterTank waterTank;
    /// <summary>
    /// Thrust per second along Angle. HandleEngineInput clamps it to the water- and ammo-dependent
    /// min and max, and the autopilot sets it to MaxEngineSpeed.
    /// </summary>
    private float enginePower;
    /// <summary>
    /// Accumulator that lets ApplyDrag run in fixed 0.02 s steps independent of frame rate.
    /// </summary>
    private float timeTillNextDragUpdate;

    private EngineSound engineSound;
    /// <summary>
    /// Velocity captured by Finish; the cave finish animation starts from it.
    /// </summary>
    private Vector2 speedOnFinish;

    /// <summary>
    /// Seconds since the first Update. Take-off may end by leaving the lane only after 2 s.
    /// </summary>
    private float age;

    private const float PULL_INPUT_RANGE = 0.8f;

    public event Action OnFinishHit;
    public event Action<Collider2D> OnCrash;
    public event Action OnWaterGained;
    public event Action OnWaterTouch;
    public event Action<LandingStrip> OnLanded;
    public event Action OnTakeOff;
    public event Action OnLoop;
    public event Action OnAccelerate;

    /// <summary>
    /// Snapshots taken when a landing begins; UpdateLanding interpolates from them towards its
    /// targets.
    /// </summary>
    private Vector2 positionOnLandingStart;
    private Vector2 speedOnLandingStart;
    private float angleOnLandingStart;
    private Vector2 speedOnLandingTaxiStart;
    private float timeSinceLastAcceleration;

    /// <summary>
    /// Altitude is refreshed at most once per ALTITUDE_UPDATE_INTERVAL, so currentAltitude can lag
    /// the real height by up to a second.
    /// </summary>
    private float timeSinceLastAltitudeCheck;
    private float currentAltitude;
    private const float ALTITUDE_UPDATE_INTERVAL = 1f;

    private float timeSinceLastWaterSplasherSpawn;

    /// <summary>
    /// Compared with stored fuel when the pilot ejects, to tell the pilot whether a retry is
    /// affordable.
    /// </summary>
    private int retryFuelCost;

    private bool highlightControlButtons;

    private bool isLoopingEnabled;

    /// <summary>
    /// Read only by UpdateCaveFinish, which destroys the object at the end of its animation when
    /// this is set.
    /// </summary>
    private bool destroyOnFinishDone;

    /// <summary>
    /// Set by CheckLandingHit and read by the landing and taxi updates; it keeps its value after
    /// the plane leaves the strip.
    /// </summary>
    private LandingStrip currentLandingStrip;

    /// <summary>
    /// Must run once before the first Update, because Update reads Settings, PlanePhysics,
    /// waterTank and engineSound, which are all created here. The subscriptions made here are
    /// removed in OnDestroy. PlanePhysics is created before the engine power is seeded, because
    /// GetWaterLevel reads from it.
    /// </summary>
    public void Initialize(Plane planePrefab, string planeSkinKey, bool startFlying, Vector2 position, int retryFuelCost, float? angle = null) {
        this.planePrefab = planePrefab;

        AbstractScreen<PlaneInputScreen>.Instance.OnDropBomb += OnDropBombInput;

        transform.position = position;
        if (angle != null)
        {
            Angle = angle.Value;
        }

        // Settings come from the chosen skin, so tuning can differ per skin of the same plane
        // prefab.
        Settings = PlaneControllerSettings.Get(planePrefab.GetSkin(planeSkinKey));

        // Load engine sound
        engineSound = Instantiate(planePrefab.EngineSound);
        engineSound.Initialize(this);

        this.Plane = Instantiate(planePrefab, transform);
        Plane.transform.SetParent(transform, false);
        Plane.transform.Reset();
        Plane.SetSkin(planeSkinKey);
        Plane.Wiggler.Initialize(Settings);
        Plane.PrewarmEffects();
        
        this.PlanePhysics = PlanePhysics.Instantiate(this);
        this.PlanePhysics.OnWaterEnter += OnWaterEnter;
        this.PlanePhysics.OnWaterExit += OnWaterExit;
        this.PlanePhysics.OnCaveOpeningEnter += OnCaveOpeningEnter;

        this.waterTank = WaterTank.Instantiate(this, Settings);
        this.waterTank.OnBombGain += OnTankWaterBombGained;

        // A flying start sets engine power to the midpoint of its allowed range (min 4 and max 12
        // would give 8) and gives a rightward speed of 10. A ground start leaves Speed untouched
        // and waits in TakingOff for throttle input.
        if (startFlying)
        {
            enginePower = 0.5f * (Settings.GetMinEngineSpeed(GetWaterLevel(), waterTank.AmmoCount) + Settings.GetMaxEngineSpeed(GetWaterLevel(), waterTank.AmmoCount));
            Speed = Vector2.right * 10;
            SetFlyState(FlyState.Flying);
            Plane.HideLandingGear(true);
        }
        else
        {
            Plane.SetEngineTrailEnabled(false);
            Plane.SetTrailLength(0);
            Plane.ShowLandingGear(true);
            SetFlyState(FlyState.TakingOff);
        }

        this.retryFuelCost = retryFuelCost;

        // Sound starts muted and stays so until SetSoundMute(false) is called.
        SetSoundMute(true);

        highlightControlButtons = true;

        isLoopingEnabled = true;
    }

    /// <summary>
    /// Moves the transform and the physics proxy together. The angle is in radians and is converted
    /// to degrees for both physics and rotation. The trail is cleared so no streak is drawn across
    /// the jump.
    /// </summary>
    public void SetTransform(Vector2 position, float angle, bool resetCollisions, bool resetEngineSpeed)
    {
        this.Angle = angle;

        transform.position = position;
        PlanePhysics.Teleport(position, angle * Mathf.Rad2Deg);
        transform.rotation = Quaternion.Euler(0, 0, Angle * Mathf.Rad2Deg);
        Plane.SetTrailLength(0);
        if (resetCollisions)
        {
            PlanePhysics.ResetCollisions();
        }

        // Resetting the engine zeroes both thrust and velocity, so the plane restarts from rest.
        if (resetEngineSpeed)
        {
            enginePower = 0;
            Speed = Vector2.zero;
        }
    }

    /// <summary>
    /// Every state change passes through here so TimeInFlyState restarts. The ammo display is
    /// suppressed in TakingOff, Landing, LandingTaxi and Landed, and shown in Flying, Crashing and
    /// CaveFinish. Landing starts the loop keyed "taxiLoop", which Landed stops.
    /// </summary>
    public void SetFlyState(FlyState newFlyState)
    {
        TimeInFlyState = 0;
        CurrentFlyState = newFlyState;

        switch (newFlyState)
        {
            case FlyState.TakingOff:
            case FlyState.LandingTaxi:
                waterTank.SetSuppressAmmoShow(true, true);
                break;
            case FlyState.Landing:
                Audio.PlaySound(planePrefab.LandingSound);
                Audio.PlayLoop(planePrefab.TaxiLoop, "taxiLoop");
                waterTank.SetSuppressAmmoShow(true, true);
                break;
            case FlyState.Landed:
                Audio.StopLoop("taxiLoop", false);
                waterTank.SetSuppressAmmoShow(true, true);
                break;
            default:
                waterTank.SetSuppressAmmoShow(false, true);
                break;
        }
    }
    
    public void SetControlButtonsHighlightingEnabled(bool enabled)
    {
        highlightControlButtons = enabled;
    }

    /// <summary>
    /// Checked only when a new loop would start; a loop already in progress runs to its end.
    /// </summary>
    public void SetLoopingEnabled(bool enabled)
    {
        isLoopingEnabled = enabled;
    }

    public void StartEngineSound()
    {
        engineSound.Start();
    }

    public void SetSoundMute(bool mute)
    {
        flyLoopStack.SetMute(mute);
        engineSound.SetMute(mute);
    }

    /// <summary>
    /// Returns at once if already crashing, so repeated ground hits trigger the sequence only once.
    /// The sequence shakes the camera, pushes the physics body and, after CrashDuration, explodes,
    /// may eject the pilot, spawns wreckage and destroys this object.
    /// </summary>
    public void Crash(Vector2? hitPosition = null, Collider2D collider = null)
    {
        if (CurrentFlyState == FlyState.Crashing)
        {
            return;
        }

        SetFlyState(FlyState.Crashing);

        engineSound.Stop(0);
        CameraShaker.Effect.Shake(Settings.CameraShakeOnDeath, alsoRumble: true);

        // Unsubscribing here stops water pickups from being reported while the wreck tumbles.
        waterTank.OnBombGain -= OnTankWaterBombGained;

        // Mixers are forced fully to the above-water snapshot so audio does not stay muffled after
        // a crash underwater.
        foreach (var mixer in waterAudioMixers)
        {
            mixer.Mixer.TransitionToSnapshots(new[] {mixer.AboveWaterSnapshot}, new float[] {1}, 0.2f);
        }

        OnCrash?.Invoke(collider);

        // From here on, ProcessPhysics and FixedUpdate skip the Crashing state, so the plane
        // follows the rigidbody under its new parent, pushed by a force of 40 times the last
        // velocity.
        transform.SetParent(PlanePhysics.transform);
        PlanePhysics.Rigidbody.AddForce(Speed * 40f);

        Plane.Crash(PlaneControllerSettings.CrashDuration, true, hitPosition);

        // Stops running tweens on the visual, such as the landing rotation or the take-off settle,
        // so they don't fight the crash motion.
        Plane.transform.DOKill();

        // The local copy lets the delayed callback use Unity's destroyed-object null check and
        // skip its work if the controller is already gone.
        var that = this;
        CoroutineHelper.Delay(PlaneControllerSettings.CrashDuration, () =>
        {
            if (that == null)
            {
                return;
            }

            if (Plane == null)
            {
                return;
            }

            PooledEffect.Play(Plane.ExplosionEffectPrefab, transform.position, null);
            EjectPilotIfNeeded();

            CameraShaker.Effect.Shake(Settings.CameraShakeOnDeathExplosion, alsoRumble: true);

            Audio.PlaySound(Plane.ExplosionSound);

            if (Plane.WreckagePrefab != null)
            {
                var wreckage = Instantiate(Plane.WreckagePrefab);
                wreckage.transform.position = transform.position;
                // The wreckage inherits the rigidbody's velocity, so debris keeps the wreck's
                // momentum.
                wreckage.Emit(PlanePhysics.Rigidbody.velocity);
            }
            Destroy(gameObject);

        }, true);
    }

    /// <summary>
    /// With markAsFinished false, IsFinished stays unset, so the finish data is recorded but a
    /// later call runs again. Only a cave finish changes state. Otherwise the plane stays Flying,
    /// and IsFinished switches UpdateMain to the autopilot.
    /// </summary>
    public void Finish(bool isCaveFinish, bool markAsFinished = true, bool destroyOnFinishDone = true) {

        if (IsFinished) {
            return;
        }

        if (markAsFinished) {
            IsFinished = true;
        }

        this.destroyOnFinishDone = destroyOnFinishDone;

        speedOnFinish = Speed;
        PositionOnFinish = transform.position;

        engineSound.Stop(3);

        foreach (var mixer in waterAudioMixers){
            mixer.Mixer.TransitionToSnapshots(new[] {mixer.AboveWaterSnapshot}, new float[] {1}, 0.2f);
        }

        if (isCaveFinish)
        {
            SetFlyState(FlyState.CaveFinish);
        }
    }

    public void StopEngineSound()
    {
        engineSound.Stop(3);
    }

    /// <summary>
    /// Prewarms two water dive effects, so the first water entry and exit don't have to create
    /// them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        PooledEffect.Prewarm(waterDivePrefab, 2);
    }

    /// <summary>
    /// The null checks allow destruction before Initialize has finished. Clearing the events drops
    /// every subscriber, so listeners are not kept alive by this object.
    /// </summary>
    protected override void OnDestroy()
    {
        if (Plane != null)
        {
            if (waterTank != null)
            {
                waterTank.OnBombGain -= OnTankWaterBombGained;
            }

            if (PlanePhysics != null)
            {
                PlanePhysics.OnWaterEnter -= OnWaterEnter;
                PlanePhysics.OnWaterExit -= OnWaterExit;
                PlanePhysics.OnCaveOpeningEnter -= OnCaveOpeningEnter;
            }
        }

        if (AbstractScreen<PlaneInputScreen>.Instance != null) {
            AbstractScreen<PlaneInputScreen>.Instance.OnDropBomb -= OnDropBombInput;
        }

        if (Settings != null) {
            Destroy(Settings);
        }

        engineSound.Stop(0);
        
        // Unsubscribe all events
        OnFinishHit = null;
        OnCrash = null;
        OnWaterGained = null;
        OnWaterTouch = null;
        OnLanded = null;
        OnTakeOff = null;
        OnLoop = null;
        OnAccelerate = null;

        if (Settings != null) {
            Destroy(Settings);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// UpdateMain runs first, so speed changes made this frame move the plane in the same frame.
    /// </summary>
    private void Update()
    {
        UpdateMain();
        ProcessPhysics();
    }

    private void UpdateMain()
    {
        age += Time.deltaTime;
        TimeInFlyState += Time.deltaTime;

        engineSound.Update();
        this.Plane.SetWaterLevel(PlanePhysics.WaterLevel);

        // Landed and Crashing do nothing here; once landed the plane holds still, because taxiing
        // set Speed.x to 0.
        switch (CurrentFlyState)
        {
            case FlyState.TakingOff:
                UpdateTakeOff();
                break;
            case FlyState.Landing:
                UpdateLanding();
               break;
            case FlyState.LandingTaxi:
                UpdateLandingTaxi();
                break;
            case FlyState.Landed:
                break;
            case FlyState.Crashing:
                break;
            case FlyState.CaveFinish:
                UpdateCaveFinish();
                break;
            default:
                // UpdateLooping runs first so Angle is wrapped and clamped before steering or
                // autopilot change it.
                UpdateLooping();

                if (IsFinished)
                {
                    FlyInAutoPilot();
                }
                else
                {
                    // Steering is skipped during a loop because the loop drives Angle itself.
                    if (!IsInLooping)
                    {
                        UpdateSteering();
                    }
                    HandleEngineInput();
                    HighlightThrottleIfNeeded();
                }

                ProcessEngineSpeed();
                UpdateGravity();
                ApplyCamShakeOnWater();
                FillWaterTankOnWater();
                UpdateWiggle();
                UpdateLandingGear();
                UpdateAmbientLoopSound();
                SpawnWaterSplashesIfNeeded();
                UpdatePlaneSpeedEffects();
                UpdateAltitude();
                // Ground crashes are checked before finish and landing, so touching ground and a
                // strip in the same frame crashes.
                CrashOnGroundIfNeeded();
                CheckFinishHit();
                CheckLandingHit();
                HandleCheats();

                break;
        }
    }

    /// <summary>
    /// Starts a landing only when flying over a strip, not climbing, and at or above its landing
    /// altitude; a negative distance also covers the case of no strip.
    /// </summary>
    private void CheckLandingHit()
    {
        if (CurrentFlyState != FlyState.Flying)
        {
            return;
        }

        if (PlanePhysics.CurrentLandingStrip == null)
        {
            return;
        }

        if (Speed.y > 0f)
        {
            return;
        }

        currentLandingStrip = PlanePhysics.CurrentLandingStrip;
        var distance = GetAltitudeAboveLanding();
        if (distance < 0)
        {
            return;
        }

        positionOnLandingStart = transform.position;
        speedOnLandingStart = Speed;
        angleOnLandingStart = Angle;

        // Any loop is cancelled so the landing controls Angle alone.
        IsInLooping = false;
        
        SetFlyState(FlyState.Landing);
        Plane.ShowLandingGear(false);
        Plane.SetEngineTrailEnabled(false);
        Plane.SetIsAccelerating(false);
        
        // Levels the visual plane back to its parent's rotation over 0.5 s.
        Plane.transform.DOLocalRotateQuaternion(Quaternion.identity, 0.5f);
    }


    private void ProcessPhysics()
    {
        if (CurrentFlyState == FlyState.Crashing)
        {
            return;
        }

        // Drag runs in 0.02 s steps: a 0.05 s frame with nothing carried over applies two steps
        // and keeps 0.01 s for the next frame.
        timeTillNextDragUpdate += Time.deltaTime;
        while (timeTillNextDragUpdate > 0.02f)
        {
            timeTillNextDragUpdate -= 0.02f;
            ApplyDrag();
        }

        var delta = Speed * Time.deltaTime;
        transform.position = (Vector2) transform.position + delta;
        transform.rotation = Quaternion.Euler(0, 0, Angle * Mathf.Rad2Deg);

        // Travel is split by water level for the run statistics: with WaterLevel 0.3 and a step of
        // 2 units, 1.4 counts as flown and 0.6 as swum.
        var deltaDistance = delta.magnitude;
        var flyDistance = (1 - PlanePhysics.WaterLevel) * deltaDistance;
        var swimDistance = PlanePhysics.WaterLevel * deltaDistance;

        LevelRunData.Instance.NotifyFlyDistance(flyDistance);
        LevelRunData.Instance.NotifySwimDistance(swimDistance);
    }

    /// <summary>
    /// Moves the rigidbody to where the transform will be after this step, so physics contacts are
    /// detected along the flight path.
    /// </summary>
    private void FixedUpdate()
    {
        if (CurrentFlyState == FlyState.Crashing)
        {
            return;
        }

        this.PlanePhysics.Rigidbody.MovePosition((Vector2) transform.position + Speed * Time.deltaTime);
        this.PlanePhysics.Rigidbody.MoveRotation(Angle * Mathf.Rad2Deg);
    }

    /// <summary>
    /// The throttle button lights up once no acceleration has happened for
    /// HighlightThrottleNoInputDuration seconds, and turns off at the next acceleration.
    /// </summary>
    private void HighlightThrottleIfNeeded()
    {
        if (highlightControlButtons == false)
        {
            return;
        }

        if (IsAccelerating)
        {
            timeSinceLastAcceleration = 0;
            AbstractScreen<PlaneInputScreen>.Instance.SetThrottleHighlight(false);
        }
        else
        {
            timeSinceLastAcceleration += Time.deltaTime;
            var isHighlighted = timeSinceLastAcceleration > Settings.HighlightThrottleNoInputDuration;
            AbstractScreen<PlaneInputScreen>.Instance.SetThrottleHighlight(isHighlighted);
        }
    }

    /// <summary>
    /// Throttle adds forward speed only along x. Past the start fraction of the minimum speed, the
    /// nose blends to the take-off angle and the visual lifts. For example, with takeOffMinSpeed 10
    /// and start factor 0.5, the blend starts at 5, and at 7.5 it is halfway: (7.5 - 5) / (10 *
    /// 0.5) = 0.5.
    /// </summary>
    private void UpdateTakeOff()
    {
        if (AbstractScreen<PlaneInputScreen>.Instance.IsHoldingThrottle)
        {
            Speed.x += Time.deltaTime * takeOffAcceleration;
            Plane.SetPropellerSpeed(Settings.PropellerSpeedMax, Settings.GetPropellerAccelerationWhileNotFlying());
        }
        else
        {
            Plane.SetPropellerSpeed(Settings.PropellerSpeedMin, Settings.GetPropellerAccelerationWhileNotFlying());
        }

        if (Speed.x > takeOffMinSpeed * takeOffAngleStartFactor)
        {
            var factor = Mathf.Clamp01((Speed.x - takeOffMinSpeed * takeOffAngleStartFactor) / (takeOffMinSpeed * (1 - takeOffAngleStartFactor)));
            Angle = Mathf.Lerp(GetTakeOffRideAngleRadians(), GetTakeOffAngleRadians(), factor);
            // This sets the visual's world position from the controller's, while the else branch
            // resets its local offset; the tween at take-off brings it back to local zero.
            Plane.transform.position = transform.position + Vector3.up * (takeOffAltitudePush * factor);
        }
        else
        {
            Angle = GetTakeOffRideAngleRadians();
            Plane.transform.localPosition = Vector3.zero;
        }

        // Take-off ends either when the lane is left after the first 2 s or when the minimum speed
        // is exceeded; either way the plane gets takeOffUpwardsPush as vertical speed.
        var hasLeftTakeOffZone = age > 2f && !PlanePhysics.IsInTakeOffLane;
        var isFastEnough = Speed.x > takeOffMinSpeed;

        if (hasLeftTakeOffZone || isFastEnough) {
            Plane.transform.DOLocalMove(Vector3.zero, 2);
            SetFlyState(FlyState.Flying);
            Speed.y = takeOffUpwardsPush;
            OnTakeOff?.Invoke();
        }
    }

    /// <summary>
    /// Aborts back to Flying once the plane is over neither the take-off lane nor a strip.
    /// </summary>
    private void UpdateLanding()
    {
        if (PlanePhysics.IsInTakeOffLane == false && PlanePhysics.CurrentLandingStrip == null)
        {
            SetFlyState(FlyState.Flying);
            return;
        }

        // Longer approaches land more slowly: a stall point 7.5 units ahead gives a 0.6 s landing,
        // 15 or more gives 1 s, and 0 or less gives 0.2 s.
        var distanceBetweenLanding = currentLandingStrip.LandingStallPositionX - positionOnLandingStart.x;
        var landingDuration = Mathf.Lerp(0.2f, 1f, Mathf.Clamp01(distanceBetweenLanding / 15));

        var altitude = GetAltitudeAboveLanding();
        // Height above the strip sets the target velocity: 5 or more units up targets (10, -10),
        // and at touchdown height it targets (8, -2).
        var factor = Mathf.Clamp01(altitude / 5);

        var targetSpeedX = Mathf.Lerp(8, 10, EasingHelper.EaseInSine(factor));
        var targetSpeedY = Mathf.Lerp(-2, -10, factor);

        var landingLerpFactor = Mathf.Clamp01(TimeInFlyState / landingDuration);

        var targetSpeed = Vector2.Lerp(speedOnLandingStart, new Vector2(targetSpeedX, targetSpeedY), landingLerpFactor);

        // Below 0.1 units the plane stops sinking. It switches to taxi only once the blend from
        // the entry velocity has fully completed.
        if (altitude < 0.1f)
        {
            targetSpeed.y = 0;
            if (landingLerpFactor >= 1)
            {
                Angle = GetTakeOffRideAngleRadians();
                Speed.y = 0;
                this.Plane.Wiggler.ResetWiggle();
                speedOnLandingTaxiStart = Speed;
                SetFlyState(FlyState.LandingTaxi);
                return;
            }
        }

        // The nose reaches the ride angle by half the landing duration, because the factor is
        // doubled before easing.
        var angleFactor = EasingHelper.EaseInOutSine(Mathf.Clamp01(landingLerpFactor * 2));
        Angle = MathHelper.LerpRadians(angleOnLandingStart, GetTakeOffRideAngleRadians(), angleFactor);

        Speed = targetSpeed;
        // The last argument fades the wiggle out as the landing blend completes.
        this.Plane.Wiggler.UpdateWiggle(Speed.magnitude, Settings.WiggleFlyTimeMin, this.PlanePhysics.WaterLevel, waterTank.AmmoCount, enginePower, Angle, 1 - landingLerpFactor);
    }

    /// <summary>
    /// Taxi speed eases from its entry speed to a target over 0.5 s. The target is 10 when 10 or
    /// more units from the stall point and falls linearly to 5 at it. The plane stops, enters
    /// Landed and raises OnLanded when it reaches or passes the stall point.
    /// </summary>
    private void UpdateLandingTaxi()
    {
        var distanceToStall = currentLandingStrip.LandingStallPositionX - transform.position.x;
        var distanceFactor = Mathf.Clamp01(distanceToStall / 10);
        var targetSpeed = Mathf.Lerp(5, 10, distanceFactor);
        
        var taxiStartLerpFactor = Mathf.Clamp01(TimeInFlyState / 0.5f);
        
        Speed.x = Mathf.Lerp(speedOnLandingTaxiStart.x, targetSpeed, taxiStartLerpFactor);


        if (distanceToStall <= 0)
        {
            Speed.x = 0;
            SetFlyState(FlyState.Landed);
            OnLanded?.Invoke(currentLandingStrip);
        }
    }

    /// <summary>
    /// A one-second animation: the first half eases from the finish velocity to speed 15 in the
    /// same direction, and the second half eases to rest. After that the object is destroyed if
    /// Finish asked for it.
    /// </summary>
    private void UpdateCaveFinish()
    {
        var duration = 1f;

        var start = speedOnFinish;
        var middle = speedOnFinish.normalized * 15;
        var end = Vector2.zero;

        if (TimeInFlyState < duration * 0.5f)
        {
            var factor = EasingHelper.EaseInOutSine(TimeInFlyState / (duration * 0.5f));
            Speed = Vector2.Lerp(start, middle, factor);
        }
        else if (TimeInFlyState < duration)
        {
            var factor = EasingHelper.EaseOutSine((TimeInFlyState - duration * 0.5f) / (duration * 0.5f));
            Speed = Vector2.Lerp(middle, end, factor);
        }
        else if (destroyOnFinishDone) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The stack level rises from 0 to 1 as WaterLevel goes from 0 to 0.2, holds at 1 up to 0.6,
    /// then climbs to 2 at full submersion; for example, 0.8 gives 1.5.
    /// </summary>
    private void UpdateAmbientLoopSound()
    {
        if (PlanePhysics.WaterLevel < 0.2f)
        {
            flyLoopStack.SetStackLevel(PlanePhysics.WaterLevel / 0.2f);
        }
        else if (PlanePhysics.WaterLevel < 0.6f)
        {
            flyLoopStack.SetStackLevel(1f);
        }
        else
        {
            flyLoopStack.SetStackLevel(1f + (PlanePhysics.WaterLevel - 0.6f) / 0.4f);
        }

        for(int i = waterAudioMixers.Length - 1; i >= 0; i--)
        {
            waterAudioMixers[i].Update(PlanePhysics.WaterLevel);
        }
    }

    /// <summary>
    /// Bombs are dropped only while Flying. During a loop, the bomb is thrown along the plane's
    /// negative local up axis at BackflipBombThrowSpeed; otherwise it is released with zero
    /// velocity.
    /// </summary>
    private void OnDropBombInput()
    {
        if (CurrentFlyState != FlyState.Flying)
        {
            return;
        }

        if (IsInLooping)
        {
            var backwardVelocity = (-transform.up).normalized * Settings.BackflipBombThrowSpeed;
            waterTank.DropBomb(backwardVelocity, true);
            Plane.ThrowBomb();
        }
        else
        {
            waterTank.DropBomb(Vector3.zero, false);
        }
    }

    /// <summary>
    /// Wraps Angle into [0, 2π). A pitch past straight up (between π/2 and π) is pinned to π/2, and
    /// a loop starts only if looping is enabled and the plane is shallower than the water
    /// threshold. Otherwise the nose stays pinned at vertical.
    /// </summary>
    private void UpdateLooping()
    {
        while (Angle < 0)
        {
            Angle += Mathf.PI * 2;
        }
        Angle = Angle % (Mathf.PI * 2);

        if (!IsInLooping && Angle > Mathf.PI / 2 && Angle < Mathf.PI)
        {
            Angle = Mathf.PI / 2;
            var shouldStartLooping = isLoopingEnabled && GetWaterLevel() < Settings.LoopingWaterLevelThreshold;
            if (shouldStartLooping)
            {
                Audio.PlaySound(loopTrickSound);
                IsInLooping = true;
                OnLoop?.Invoke();
            }
        }

        if (!IsInLooping)
        {
            return;
        }

        // During a loop, Angle keeps increasing at the water-dependent loop speed until it exceeds
        // LoopingEndAngle, which ends the loop.
        Angle += Settings.GetLoopingSpeed(GetWaterLevel()) * Time.deltaTime;
        if (Angle > Settings.LoopingEndAngle)
        {
            IsInLooping = false;
        }
    }

    /// <summary>
    /// Positive steering raises the nose (counter-clockwise). Within 10 units of MaxAltitude, an
    /// extra push down at half the dry steering speed applies.
    /// </summary>
    private void UpdateSteering()
    {
        var direction = AbstractScreen<PlaneInputScreen>.Instance.SteeringValue;

        Angle += Settings.GetSteerSpeed(GetWaterLevel()) * direction * Time.deltaTime;
        if (currentAltitude > Settings.MaxAltitude - 10f)
        {
            Angle -= Settings.GetSteerSpeed(0f) * 0.5f * Time.deltaTime;
        }

        // Pointing down and backwards (between π and 1.5π) is pinned to straight down. Together
        // with the vertical pin in UpdateLooping, this keeps the nose in the forward half outside
        // loops. The steering factor passed to the visual is zeroed here.
        if (Angle < Mathf.PI * 1.5f && Angle > Mathf.PI)
        {
            Angle = Mathf.PI * 1.5f;
            direction = 0;
        }

        Plane.SetSteeringFactor(direction);
    }

    /// <summary>
    /// The engine trail shows only when the plane is completely out of water. The final clamp uses
    /// limits that depend on water level and ammo count, so power can be pulled down when those
    /// limits shrink.
    /// </summary>
    private void HandleEngineInput()
    {
        if (IsAccelerating)
        {
            var isClear = this.PlanePhysics.WaterLevel == 0f;
            Plane.SetEngineTrailEnabled(isClear);
            enginePower += Time.deltaTime * Settings.GetAccelerationFactor(GetWaterLevel());
        }
        else
        {
            Plane.SetEngineTrailEnabled(false);
            enginePower -= Time.deltaTime * Settings.GetAutoDeaccelerationFactor(GetWaterLevel());
        }

        enginePower = Mathf.Clamp(enginePower, Settings.GetMinEngineSpeed(GetWaterLevel(), waterTank.AmmoCount), Settings.GetMaxEngineSpeed(GetWaterLevel(), waterTank.AmmoCount));
    }

    /// <summary>
    /// Spawns surface splashes every 0.05 s while the throttle is held and the plane is fully out
    /// of water.
    /// </summary>
    private void SpawnWaterSplashesIfNeeded()
    {
        const float WATER_SPLASH_INTERVAL = 0.05f;
        if (this.PlanePhysics.WaterLevel > 0)
        {
            return;
        }

        if (!AbstractScreen<PlaneInputScreen>.Instance.IsHoldingThrottle)
        {
            return;
        }

        timeSinceLastWaterSplasherSpawn += Time.deltaTime;
        if (timeSinceLastWaterSplasherSpawn <= WATER_SPLASH_INTERVAL)
        {
            return;
        }

        timeSinceLastWaterSplasherSpawn -= WATER_SPLASH_INTERVAL;
        // Crossing local right with the z axis gives local down, so the ray points 45 degrees
        // backwards and downwards from the plane.
        var backward = (-transform.right + Vector3.Cross(transform.right, Vector3.forward)).normalized;

        // Ground and the take-off lane are in the mask so they block the ray; only a first hit on
        // water spawns a splash, oriented to the surface normal.
        var layerMask = 1 << LayerMask.NameToLayer("Water") | 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("TakeOffLane");
        var hit = Physics2D.Raycast(transform.position, backward, 10f, layerMask);

        if (hit.collider == null)
        {
            return;
        }

        if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Water"))
        {
            var rotation = Quaternion.LookRotation(Vector3.forward, hit.normal);
            var plane = PooledEffect.Play(this.Plane.WaterSurfaceSplashPrefab, hit.point, rotation) as WaterSurfaceSplash;
            // The splash strength is the hit distance divided by 100, so within the 10-unit ray it
            // stays at or below 0.1.
            var factor = hit.distance / 100;
            plane.Initialize(factor);
        }
    }

    private void ProcessEngineSpeed()
    {
        var engineDirection = new Vector2(Mathf.Cos(Angle), Mathf.Sin(Angle));
        Speed += engineDirection * enginePower * Time.deltaTime;
    }

    /// <summary>
    /// The gravity factor can be negative, so strong engine lift or flotation produces upward
    /// acceleration.
    /// </summary>
    private void UpdateGravity()
    {
        Speed += Time.deltaTime * Vector2.down * Settings.GravitySpeed * GetGravityFactor();
    }

    /// <summary>
    /// The drag value is blended between air and water drag by the curve, and each 0.02 s step
    /// divides Speed by it; for example, drag 1.01 keeps about 99% per step. Non-positive drag is
    /// skipped, which also avoids division by zero.
    /// </summary>
    private void ApplyDrag()
    {
        var factor = Settings.WaterDragCurve.Evaluate(PlanePhysics.WaterLevel);
        var drag = Mathf.Lerp(Settings.Drag, Settings.WaterDrag, factor);
        if (drag <= 0)
        {
            return;
        }

        Speed *= 1f / drag;
    }

    private void ApplyCamShakeOnWater()
    {
        if (PlanePhysics.WaterLevel <= 0f)
        {
            return;
        }

        CameraShaker.Effect.Shake(PlanePhysics.WaterLevel * Settings.CameraShakeInWater);
        CameraShaker.Effect.Rumble(PlanePhysics.WaterLevel * 0.15f);
    }

    /// <summary>
    /// Fill amount comes from the curve at speed normalized between WaterGainMinSpeed and
    /// WaterGainTopSpeed; with 10 and 30, a speed of 20 evaluates the curve at 0.5.
    /// </summary>
    private void FillWaterTankOnWater()
    {
        if (PlanePhysics.WaterLevel <= 0)
        {
            return;
        }

        waterTank.Fill(waterGainCurve.Evaluate(Mathf.Clamp01((Speed.magnitude - Settings.WaterGainMinSpeed) / (Settings.WaterGainTopSpeed - Settings.WaterGainMinSpeed))));
    }
    
    private void UpdateWiggle()
    {
        this.Plane.Wiggler.UpdateWiggle(Speed.magnitude, TimeInFlyState, PlanePhysics.WaterLevel, waterTank.AmmoCount, enginePower, Angle, 1);
    }

    /// <summary>
    /// The gear retracts once the plane has spent LandingGearPullInDelay seconds in its current
    /// state.
    /// </summary>
    private void UpdateLandingGear()
    {
        if (Plane.IsLandingGearVisible && TimeInFlyState > Settings.LandingGearPullInDelay)
        {
            Plane.HideLandingGear(false);
        }
    }

    /// <summary>
    /// Only a plane in the Flying state crashes on ground contact, so take-off, landing and taxi
    /// may touch the ground.
    /// </summary>
    private void CrashOnGroundIfNeeded()
    {
        if (!PlanePhysics.IsHittingGround)
        {
            return;
        }

        if (CurrentFlyState != FlyState.Flying)
        {
            return;
        }

        Crash(PlanePhysics.GroundHitPosition, PlanePhysics.GroundHitCollider);
    }

    /// <summary>
    /// Raises OnFinishHit on every frame the finish contact lasts, until IsFinished becomes true.
    /// </summary>
    private void CheckFinishHit()
    {
        if (IsFinished)
        {
            return;
        }

        if (!PlanePhysics.IsHittingFinish)
        {
            return;
        }

        OnFinishHit?.Invoke();
    }
    
    private void OnCaveOpeningEnter() {
        if (IsFinished) {
            return;
        }
        if (OnFinishHit != null) OnFinishHit();
    }

    /// <summary>
    /// Shifts Angle by whole turns to the equivalent nearest zero (for example 5.5 becomes about
    /// -0.78), then levels out at 1 radian per second at full engine power. Loops are left to
    /// finish first.
    /// </summary>
    private void FlyInAutoPilot()
    {
        if (IsInLooping)
        {
            return;
        }

        while(Mathf.Abs(Angle - Mathf.PI * 2) < Mathf.Abs(Angle)) {
            Angle -= Mathf.PI * 2;
        }
        while(Mathf.Abs(Angle + Mathf.PI * 2) < Mathf.Abs(Angle)) {
            Angle += Mathf.PI * 2;
        }

        Angle = Mathf.MoveTowards(Angle, 0, Time.deltaTime * 1);
        enginePower = Settings.MaxEngineSpeed;
    }

    private void UpdatePlaneSpeedEffects()
    {
        // The trail grows from 0 to full over 10 units of speed above TrailParticleMinSpeed, and
        // is off whenever any water is touched.
        var factor = Mathf.Clamp01((Speed.magnitude - Settings.TrailParticleMinSpeed) / 10);
        factor = PlanePhysics.WaterLevel == 0f ? factor : 0;
        Plane.SetTrailLength(factor);

        // Propeller speed
        var speedFactor = (enginePower - Settings.MinEngineSpeed) / (Settings.MaxEngineSpeed - Settings.MinEngineSpeed);
        // The speed factor is measured against the base engine range; Mathf.Lerp clamps it, so
        // power outside that range pins the propeller at its minimum or maximum speed.
        Plane.SetPropellerSpeed(Mathf.Lerp(Settings.PropellerSpeedMin, Settings.PropellerSpeedMax, speedFactor), float.MaxValue);
        Plane.SetIsAccelerating(IsAccelerating);
    }

    /// <summary>
    /// Once per interval, altitude becomes 0 in water; otherwise it is the downward ray distance to
    /// ground, water or a water edge.
    /// </summary>
    private void UpdateAltitude()
    {
        timeSinceLastAltitudeCheck += Time.deltaTime;
        if (timeSinceLastAltitudeCheck > ALTITUDE_UPDATE_INTERVAL)
        {
            timeSinceLastAltitudeCheck = 0;
            if (this.GetWaterLevel() > 0)
            {
                currentAltitude = 0;
                return;

            }

            var hit = Physics2D.Raycast(transform.position, Vector2.down, float.MaxValue, 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Water") | 1 << LayerMask.NameToLayer("WaterEdge"));
            if (hit.collider == null)
            {
                currentAltitude = 0;
            }

            currentAltitude = hit.distance;
        }
    }

    private void HandleCheats()
    {
    }

    private void OnTankWaterBombGained()
    {
        LevelRunData.Instance.NotifyWaterGain();
        OnWaterGained?.Invoke();
    }

    private void OnWaterEnter()
    {
        SpawnWaterDiveIfNeeded(true);
        OnWaterTouch?.Invoke();
    }

    private void OnWaterExit()
    {
        SpawnWaterDiveIfNeeded(false);
    }

    /// <summary>
    /// A water entry needs a water surface within 10 units along the velocity, and ground hit first
    /// cancels the effect. Eight rays at 45-degree steps then pick the nearest water surface
    /// normal, which is flipped on exit. If nothing is found, the normal stays straight down for
    /// entry and up for exit.
    /// </summary>
    private void SpawnWaterDiveIfNeeded(bool intoWater)
    {
        var normal = intoWater ? Vector2.down : Vector2.up;
        var groundLayer = LayerMask.NameToLayer("Ground");
        var layerMask = 1 << LayerMask.NameToLayer("Water") | 1 << groundLayer;

        if (intoWater)
        {
            var hitForward = Physics2D.Raycast(transform.position, Speed, 10f, layerMask);
            if (hitForward.collider == null)
            {
                return;
            }

            if (hitForward.collider.gameObject.layer == groundLayer)
            {
                return;
            }
        }

        var minDistance = 0f;
        for (int i = 0; i < 8; i++)
        {
            var angle = (float) i / 8 * Mathf.PI * 2;
            var direction = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));

            var hit = Physics2D.Raycast(transform.position, direction, 10f, layerMask);
            if (hit.collider == null)
            {
                continue;
            }

            if (hit.collider.gameObject.layer == groundLayer)
            {
                continue;
            }

            if (minDistance == 0 || hit.distance < minDistance)
            {
                minDistance = hit.distance;
                normal = hit.normal;
                if (!intoWater) {
                    normal *= -1;
                }
            }
        }

        var effectNormal = intoWater ? normal : -normal;
        var dive = PooledEffect.Play(waterDivePrefab, transform.position, Quaternion.LookRotation(Vector3.forward, effectNormal)) as WaterDive;
        // Strength is the speed between DiveSpeedMin and DiveSpeedMax, scaled by the squared
        // alignment with the surface. A head-on dive with speed factor 0.8 keeps 0.8, while a
        // glancing one (dot 0) gives 0.8 * 0.25 = 0.2.
        var diveFactor = Mathf.Clamp01((Speed.magnitude - Settings.DiveSpeedMin) / (Settings.DiveSpeedMax - Settings.DiveSpeedMin));
        var normalFactor = 0.5f + Vector2.Dot(Speed.normalized, -normal) * 0.5f;

        diveFactor *= Mathf.Pow(normalFactor, 2);
        // The camera shakes only above strength 0.5; the shake amount is blended from the dive
        // minimum at 0.5 to the maximum at 1.
        if (diveFactor > 0.5f) {
            var cameraShakeFactor = Mathf.Lerp(Settings.CameraShakeOnDiveMin, Settings.CameraShakeOnDiveMax, 2 * diveFactor - 1f);
            CameraShaker.Effect.Shake(diveFactor * cameraShakeFactor, alsoRumble: true);
        }
        dive.Initialize(diveFactor);

        Audio.PlaySound(diveSound);
    }

    /// <summary>
    /// The pilot ejects only when no revives are left. The pilot is flagged out of fuel when stored
    /// fuel is below the retry cost and fuel is not unlimited.
    /// </summary>
    private void EjectPilotIfNeeded()
    {
        var shouldEject = LevelRunData.Instance.RevivesLeft <= 0;
        if (!shouldEject)
        {
            return;
        }

        var pilot = Instantiate(ejectingPilotPrefab);
        var position = this.Plane.transform.TransformPoint(this.Plane.PilotLocation);

        var isOutOfFuel = Persistence.GetFuel(true) < retryFuelCost && !Monetization.Instance.HasUnlimitedFuel();
        pilot.Initialize(position, PlanePhysics.Rigidbody.velocity, transform.up, isOutOfFuel);
    }

    /// <summary>
    /// Lift scales with normalized engine power times |cos Angle|: full lift when level, none when
    /// vertical, blended towards full lift in water. For example, dry level flight at half the lift
    /// range gives 1 - 0.5 = 0.5, and at the top of the range gravity cancels out.
    /// </summary>
    private float GetGravityFactor()
    {
        var upFactor = Mathf.Abs(Vector2.Dot(new Vector2(Mathf.Cos(Angle), Mathf.Sin(Angle)), Vector2.right));
        upFactor = Mathf.Lerp(upFactor, 1f, PlanePhysics.WaterLevel);
        
        var engineMin = Settings.GetSpeedForMostGravity(GetWaterLevel());
        var engineMax = Settings.GetSpeedForMostLift(GetWaterLevel());

        var combine = (enginePower - engineMin) / (engineMax - engineMin) * upFactor + GetAltitudeFactor();
        var floatFactor = PlanePhysics.WaterLevel * Settings.FloatSpeed;
        return 1 - (combine + floatFactor);
    }

    /// <summary>
    /// Zero below MaxAltitude minus AltitudeFalloff, then falling linearly to -1 at MaxAltitude.
    /// With 100 and 20, an altitude of 90 gives -0.5, which adds 0.5 to the gravity factor.
    /// </summary>
    private float GetAltitudeFactor()
    {
        if (IsFinished) {
            return 0;
        }

        if (currentAltitude < Settings.MaxAltitude - Settings.AltitudeFalloff)
        {
            return 0;
        }

        return -(currentAltitude - (Settings.MaxAltitude - Settings.AltitudeFalloff)) / Settings.AltitudeFalloff;
    }

    private float GetWaterLevel()
    {
        return PlanePhysics.WaterLevel;
    }

    /// <summary>
    /// Returns -1 without a strip, which CheckLandingHit treats as not being above a strip.
    /// </summary>
    private float GetAltitudeAboveLanding()
    {
        if (currentLandingStrip == null)
        {
            return -1;
        }

        return transform.position.y - currentLandingStrip.LandingAltitude;
    }
    
    /// <summary>
    /// The ride angle includes the plane prefab's own offset, so each plane model can sit at its
    /// own angle on the ground.
    /// </summary>
    private float GetTakeOffRideAngleRadians()
    {
        return Mathf.Deg2Rad * (takeOffRideAngle + planePrefab.TakeOffRideAngleOffset);
    }

    private float GetTakeOffAngleRadians()
    {
        return Mathf.Deg2Rad * takeOffAngle;
    }
}

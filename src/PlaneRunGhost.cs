/*
 * Replays a LevelRunRecording as a plane on the "Ghost" layer with its collisions turned off. Play
 * builds the object, loads the recorded plane and skin, the ghost billboard and a water-bomb ammo
 * display, and places it at the first frame. Each unpaused Update advances a local clock and
 * refreshes the opacity, ammo, water, engine, wiggle, trail and landing-gear visuals. It then
 * interpolates position, rotation and speed between the two recorded frames around the clock. When
 * the frames run out, HandleEnding either crashes the ghost or switches to UpdateFinished, which
 * eases it level and flies it off. Dropped bombs become WaterBombGhost objects that pause and
 * continue with the ghost.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Instantiates a run recording and plays it as an object in the scene.
/// </summary>
public class PlaneRunGhost : LevelElement {

	/// <summary>
	/// Used as the z of every position set through SetPosition, and also as the lowest opacity in
	/// UpdateGhostColorFactor.
	/// </summary>
	private const float POSITION_Z = 0.2f;
	/// <summary>
	/// Opacity ramps between these distances from the player's plane: at 2 or closer it is 0.2, and
	/// at 15 or farther it is 0.8.
	/// </summary>
	private const float GHOST_COLOR_CHANGE_DISTANCE_MIN = 2f;
	private const float GHOST_COLOR_CHANGE_DISTANCE_MAX = 15f; // arbitrary, adjust to match desired "feel"
	/// <summary>
	/// In a cave, the finished ghost is destroyed this many seconds after the last recorded frame
	/// time.
	/// </summary>
	private const float CAVE_FINISH_DURATION = 0.5f;
	/// <summary>
	/// Seconds for currentWaterLevel to go fully from 0 to 1 or back; with a deltaTime of 0.02 it
	/// moves by 0.2 per frame.
	/// </summary>
	private const float TIME_IN_WATER_MAX_DURATION = 0.1f;
	/// <summary>
	/// Seconds for currentEngineFactor to go fully from 0 to 1 or back.
	/// </summary>
	private const float PLANE_ENGINE_FACTOR_MAX_DURATION = 1f;

	private Plane plane;
	private PlaneControllerSettings planeSettings;
	private LevelRunRecording runData;
	private bool isInCave;
	/// <summary>
	/// Seconds since Play, advanced only while not paused, and compared directly against recorded
	/// frame, bomb-gain and drop times.
	/// </summary>
	private float time;
	private bool isPaused;
	/// <summary>
	/// Index of the recorded frame at or before time; Update interpolates between frame and
	/// frame+1.
	/// </summary>
	private int frame;
	private bool isFinished;
	/// <summary>
	/// Both indices only move forward, so BombGainedTimes and Bombs must be in time order;
	/// GetRecording sorts Bombs by DropTime.
	/// </summary>
	private int waterBombGainIndex;
	private int waterBombDropIndex;
	private Transform ghostRenderer;
	private Renderer billboardRenderer;
	private WaterBombAmmoVisual ammoVisual;
	private float currentAngle;
	private Vector2 currentSpeed;
	private float currentWaterLevel;
	private float currentEngineFactor;
	/// <summary>
	/// Keeps the player plane's last known position so opacity still has a reference after
	/// PlaneController.Instance is gone.
	/// </summary>
	private Vector2 lastPlaneControllerPosition;
	private bool lastIsPlaneInWater;
	/// <summary>
	/// Both flags come from the earlier of the two interpolated frames and are not blended.
	/// </summary>
	private bool lastIsPlaneAccelerating;

	private readonly List<WaterBombGhost> bombGhosts = new List<WaterBombGhost>();
	private List<WaterBombAmmo> waterBombAmmo = new List<WaterBombAmmo>();

	// Instantiation: -------------------------------
	public static PlaneRunGhost Play(LevelRunRecording runData, bool isCave) {
		// A null recording yields no ghost, so callers get null back.
		if (runData == null) return null;
		// Create instance and set values:
		var instance = new GameObject("Ghost").AddComponent<PlaneRunGhost>();
		instance.runData = runData;
		instance.isInCave = isCave;
		// Instantiate plane visual:
		string planeFinderName = runData.PlaneKey;
		var planePack = Plane.Load(planeFinderName);
		if (planePack == null) {
			// Falls back to the default plane when the recorded key does not load.
			planePack = Plane.GetDefault();
		}
		var planeSkin = planePack.GetSkin(runData.PlaneSkinKey);
		instance.planeSettings = PlaneControllerSettings.Get(planeSkin);
		instance.plane = Instantiate<Plane>(planePack, instance.transform);
		instance.plane.transform.Reset();
		instance.plane.SetSkin(runData.PlaneSkinKey);
		instance.plane.Wiggler.Initialize(instance.planeSettings);
		// Set objects visible:
		instance.plane.TurnOn();
		instance.plane.SetPilotVisible(false);
		// Collisions stay off during replay; Crash turns them back on.
		instance.plane.SetCollisionsEnabled(false);
		instance.plane.ExplosionEffectPrefab = Resources.Load<PooledEffect>("Effects/PlaneExplosion/Explosion/Effect/GhostExplosionEffect");
		instance.plane.WreckagePrefab = null;
		instance.gameObject.SetLayerRecursively("Ghost");
		// Instantiate the ghost visual:
		instance.ghostRenderer = Instantiate(Resources.Load("Other/Ghost/GhostRenderer") as GameObject).transform;
		instance.ghostRenderer.transform.SetParent(instance.transform);
		instance.billboardRenderer = instance.ghostRenderer.GetComponentInChildren<Renderer>();
		// Load water bomb ammo visual:
		var ammoVisualPrefab = Resources.Load<WaterBombAmmoVisual>("Other/Components/WaterBombAmmoVisual");
		instance.ammoVisual = Instantiate<WaterBombAmmoVisual>(ammoVisualPrefab, instance.transform);
		instance.ammoVisual.transform.Reset();
		instance.ammoVisual.transform.localPosition = instance.plane.WaterTankLocation;
		var ghostWaterBombPrefab = Resources.Load<GameObject>("Effects/WaterBomb/Ghost/GhostWaterBomb");
		instance.ammoVisual.Initialize(ghostWaterBombPrefab, ref instance.waterBombAmmo);
		// Set landing gear:
		if (runData.FlyStartTime == 0f) {
			instance.plane.HideLandingGear(true);
		} else {
			instance.plane.ShowLandingGear(true);
		}
		// Set initial values:
		instance.SetPosition(runData.Frames[0].Position);
		instance.transform.rotation = Quaternion.Euler(0f,0f,runData.Frames[0].Angle * Mathf.Rad2Deg);
		// Sets opacity before the first rendered frame.
		instance.UpdateGhostColorFactor();
		instance.plane.PrewarmEffects();
		return instance;
	}
	
	public void Pause () {
		isPaused = true;
		bombGhosts.ForEach(x=>x.Pause());
	}
	public void Continue () {
		isPaused = false;
		bombGhosts.ForEach(x=>x.Continue());
	}

	void Update () {
		// While paused the clock stops, so replay resumes where it left off.
		if (isPaused) return;
		time += Time.deltaTime;
		// These visual updates run before the ending check, so they keep running during the
		// fly-away.
		UpdateGhostColorFactor();
		UpdateWaterBombGain();
		UpdateWaterBombDrop();
		UpdateWaterLevel();
		UpdateEngineFactor();
		UpdateWiggle();
		UpdateSpeedEffects();
		UpdateLandingGear();
		if (isFinished) {
			UpdateFinished();
			return;
		}
		// With one frame there is nothing to interpolate; the ghost stays at frame 0 and only the
		// visuals update.
		if (IsOutOfFrames()) return;
		// Skips every frame whose successor time has passed, so one long deltaTime can cross
		// several frames. Example: with frames at 0, 0.067 and 0.133 and time 0.15, frame goes to
		// 1, then 2, and 3 >= 3 triggers HandleEnding.
		while (time > runData.Frames[frame+1].Time) {
			frame++;
			if (IsOutOfFrames()) {
				HandleEnding();
				return;
			}
		}
		var prevData = runData.Frames[frame];
		var nextData = runData.Frames[frame+1];
		// t runs from 0 to 1 between the two frame times; prev 0.2, next 0.3 and time 0.25 give t
		// = 0.5.
		float t = (time - prevData.Time) / (nextData.Time - prevData.Time);
		SetPosition(Vector2.Lerp(prevData.Position, nextData.Position, t));
		var prevRotation = Quaternion.Euler(0f, 0f, prevData.Angle * Mathf.Rad2Deg);
		var nextRotation = Quaternion.Euler(0f, 0f, nextData.Angle * Mathf.Rad2Deg);
		// Quaternion.Lerp takes the shorter arc, so moving from about 359° to 1° turns through 0°
		// rather than all the way around.
		this.transform.rotation = Quaternion.Lerp(prevRotation, nextRotation, t);
		currentSpeed = Vector2.Lerp(prevData.Speed, nextData.Speed, t);
		// Reads the blended angle back in radians for the wiggle.
		currentAngle = this.transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
		lastIsPlaneInWater = prevData.IsInWater;
		lastIsPlaneAccelerating = prevData.IsAccelerating;
	}

	void UpdateLandingGear () {
		float flyTime = time - runData.FlyStartTime;
		// Retracts the gear once LandingGearPullInDelay seconds have passed since FlyStartTime.
		if (plane.IsLandingGearVisible && flyTime > planeSettings.LandingGearPullInDelay) {
			plane.HideLandingGear(false);
		}
	}

	void UpdateWaterBombGain () {
		// Adds one ammo per gain time passed; several can be added in one frame after a long
		// deltaTime.
		while (waterBombGainIndex < runData.BombGainedTimes.Length) {
			if (time > runData.BombGainedTimes[waterBombGainIndex]) {
				waterBombAmmo.Add(new WaterBombAmmo(Theme.CurrentTheme));
				ammoVisual.NotifyBombGained();
				waterBombGainIndex++;
			} else {
				break;
			}
		}
	}

	void UpdateSpeedEffects () {
		// Trail length is 0 at TrailParticleMinSpeed and reaches 1 at 10 units above it; a minimum
		// of 5 and a speed of 10 give 0.5.
		float factor = Mathf.Clamp01((currentSpeed.magnitude - planeSettings.TrailParticleMinSpeed) / 10f);
		factor = (currentWaterLevel == 0f) ? factor : 0f; // disable at water
		plane.SetTrailLength(factor);
		plane.SetIsAccelerating(lastIsPlaneAccelerating);
		// Set propeller speed:
		float propellerSpeed = Mathf.Lerp(planeSettings.PropellerSpeedMin, planeSettings.PropellerSpeedMax, currentEngineFactor);
		plane.SetPropellerSpeed(propellerSpeed, float.MaxValue);
		// Set engine trail:
		bool isEngineTrail = (currentWaterLevel == 0f) && lastIsPlaneAccelerating && time >= runData.FlyStartTime;
		plane.SetEngineTrailEnabled(isEngineTrail);
	}

	void UpdateEngineFactor () {
		if (lastIsPlaneAccelerating) {
			currentEngineFactor += Time.deltaTime / PLANE_ENGINE_FACTOR_MAX_DURATION;
		} else {
			currentEngineFactor -= Time.deltaTime / PLANE_ENGINE_FACTOR_MAX_DURATION;
		}
		currentEngineFactor = Mathf.Clamp01(currentEngineFactor);
	}

	void UpdateWaterLevel () {
		if (lastIsPlaneInWater) {
			currentWaterLevel += Time.deltaTime / TIME_IN_WATER_MAX_DURATION;
		} else {
			currentWaterLevel -= Time.deltaTime / TIME_IN_WATER_MAX_DURATION;
		}
		currentWaterLevel = Mathf.Clamp01(currentWaterLevel);
		plane.SetWaterLevel(currentWaterLevel);
	}

	void UpdateWiggle () {
		float engineSpeed = Mathf.Lerp(
			planeSettings.GetMinEngineSpeed(currentWaterLevel, 1),
			planeSettings.GetMaxEngineSpeed(currentWaterLevel, 1),
			currentEngineFactor
		);
		plane.Wiggler.UpdateWiggle(currentSpeed.magnitude, time, currentWaterLevel, 1, engineSpeed, currentAngle);
	}

	void UpdateWaterBombDrop () {
		while (waterBombDropIndex < runData.Bombs.Length) {
			// Each bomb whose DropTime has passed becomes a WaterBombGhost and removes one bomb
			// from the ammo display.
			if (time > runData.Bombs[waterBombDropIndex].DropTime) {
				var bomb = new GameObject("Bomb Ghost").AddComponent<WaterBombGhost>();
				bomb.Initialize(runData.Bombs[waterBombDropIndex]);
				bombGhosts.Add(bomb);
				ammoVisual.NotifyBombDropped();
				waterBombDropIndex++;
			} else {
				break;
			}
		}
	}

	void UpdateGhostColorFactor () {
		if (plane == null) return; // hackfix
		if (PlaneController.Instance != null) {
			lastPlaneControllerPosition = PlaneController.Instance.transform.position;
		}
		var distAbs = Vector2.Distance(lastPlaneControllerPosition, transform.position);
		// Distance 8.5 gives (8.5 - 2) / 13 = 0.5, which is then eased before being mapped onto
		// 0.2..0.8.
		float distanceLerp = Mathf.Clamp01((distAbs - GHOST_COLOR_CHANGE_DISTANCE_MIN) / (GHOST_COLOR_CHANGE_DISTANCE_MAX - GHOST_COLOR_CHANGE_DISTANCE_MIN));
		var input = EasingHelper.EaseInSine(distanceLerp);
		var opacity = Mathf.Lerp(POSITION_Z, 0.8f, input);

		// Reading .material gives this renderer its own material instance, so the opacity does not
		// change other ghosts.
		billboardRenderer.material.SetFloat("_Opacity", opacity);
	}

	void UpdateFinished () {
		var lastData = runData.Frames[runData.Frames.Length - 1];
		float flyAwayDuration = 1f;
		// Progress is measured from the last frame's time, and the rotation eases to level over 1
		// second.
		float flyAwayDurationPassed = time - lastData.Time;
		float t = Mathf.Clamp01(flyAwayDurationPassed / flyAwayDuration);
		float remainingRotationFactor = EasingHelper.EaseInOutSine(t);
		float rotationAngle = lastData.Angle;
		var fromRotation = Quaternion.Euler(0f, 0f, rotationAngle * Mathf.Rad2Deg);
		var toRotation = Quaternion.identity;
		this.transform.rotation = Quaternion.Lerp(fromRotation, toRotation, remainingRotationFactor);
		currentAngle = this.transform.rotation.eulerAngles.z * Mathf.Deg2Rad;
		var initialVelocity = lastData.Speed;
		if (isInCave) {
			// In a cave, velocity eases toward zero and the object is destroyed after 0.5 s,
			// before the rotation finishes.
			var caveVelocity = Vector2.Lerp(initialVelocity, Vector2.zero, remainingRotationFactor);
			transform.Translate(caveVelocity * Time.deltaTime, Space.World);
			if (flyAwayDurationPassed >= CAVE_FINISH_DURATION) {
				Destroy(gameObject);
			}
		} else {
			// Outside a cave, velocity eases toward 30 units per second to the right and keeps
			// moving; nothing here destroys the object.
			var topSpeedVelocity = Vector2.right * 30f;
			var rightVelocityLerp = Vector2.Lerp(initialVelocity, topSpeedVelocity, remainingRotationFactor);
			transform.Translate(rightVelocityLerp * Time.deltaTime, Space.World);
		}
	}

	void HandleEnding () {
		// Non-crashed runs call UpdateFinished right away, so the frame that ends the replay
		// already moves the ghost.
		if (runData.IsCrashed) {
			Crash();
		} else {
			isFinished = true;
			UpdateFinished();
		}
	}

	void Crash () {
		// The physics body is pushed with the last recorded speed times 40.
		var planeBody = PlanePhysics.AddRigidbodyTo(gameObject);
		var velocity = runData.Frames[runData.Frames.Length - 1].Speed;
		planeBody.AddForce(velocity * 40f);
		// Plane controller dies after a delay.
		float delay = PlaneControllerSettings.CrashDuration;
		plane.SetCollisionsEnabled(true);
		plane.Crash(delay, false);
		// Stops any tweens still running on the plane's transform.
		plane.transform.DOKill();
		CoroutineHelper.Delay(delay, () => {
			// Plane can unexpectedly turn to null:
			// MissingReferenceException: The object of type 'Plane' has been destroyed but you are still trying to access it.
			// We don't know why this happens, so we disable the error if it happens.
			if (plane == null) return;
			var effect = PooledEffect.Play(plane.ExplosionEffectPrefab, this.transform.position);
			effect.gameObject.SetLayerRecursively("Ghost");
			// The ghost renderer is detached first, so destroying this object does not take it
			// along.
			ghostRenderer.transform.SetParent(null);
			Destroy(gameObject);
		});
	}

	void SetPosition (Vector2 position) {
		var newPosition = (Vector3)position;
		newPosition.z = POSITION_Z;
		this.transform.position = newPosition;
	}

	bool IsOutOfFrames () {
		// True when frame is the last index, leaving no next frame to interpolate toward.
		return frame + 1 >= runData.Frames.Length;
	}

}

/*
 * Records the player plane's run into a LevelRunRecording. StartRecording reads the plane and skin
 * keys from PlaneController.Instance and subscribes to the water tank's bomb gain and drop events,
 * which OnDestroy removes again. Update samples position, angle, speed, water and acceleration
 * about 15 times per second on its own pausable clock, along with positions of bombs still in
 * flight. GetRecording copies everything gathered so far into a new recording, with bombs sorted
 * by drop time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Records a run or recording.
/// It's attached to a game object, and records everything into a data instance.
/// </summary>
public class PlaneRunRecorder : MonoBehaviour {

	/// <summary>
	/// A sample is taken once more than 1/15 s (about 0.067 s) has passed. The counter is reset to
	/// zero rather than reduced, so the real spacing depends on the frame rate.
	/// </summary>
	const int RECORDING_FPS = 15; // how many frames per second will the recording have

	readonly List<LevelRunRecording.PlaneFrameData> frames = new List<LevelRunRecording.PlaneFrameData>();
	readonly List<float> bombGainedTimes = new List<float>();
	/// <summary>
	/// Bombs move to explodedBombs once their WaterBomb object is gone.
	/// </summary>
	readonly List<WaterBombRecord> activeBombs = new List<WaterBombRecord>();
	readonly List<WaterBombRecord> explodedBombs = new List<WaterBombRecord>();

	bool isPaused = false;
	float time = 0f;
	float timeSinceLastFrame = 0f;
	string planeKey;
	string planeSkinKey;
	bool isCrashed = false;
	/// <summary>
	/// Stays false until the plane first reaches Flying, which also sets flyStartTime.
	/// </summary>
	bool wasFlying = false;
	float flyStartTime;
	
	public static PlaneRunRecorder StartRecording () {
		var instance = new GameObject("Plane Run Recorder").AddComponent<PlaneRunRecorder>();

		instance.planeKey = PlaneController.Instance.Plane.Title.Keyword;
		instance.planeSkinKey = PlaneController.Instance.Plane.CurrentSkinKey;
		
		if (PlaneController.Instance.CurrentFlyState == PlaneController.FlyState.TakingOff) {
			instance.wasFlying = false;
		} else {
			instance.wasFlying = true; // Disable the landing gear animation.
			instance.flyStartTime = 0f; // Landing gear will be instantly in place.
		}
		
		// These handlers are removed again in OnDestroy.
		PlaneController.Instance.WaterTank.OnBombGain += instance.OnBombGained;
		PlaneController.Instance.WaterTank.OnBombDrop += instance.OnBombDropped;
		return instance;
	}

	public void Pause () {
		isPaused = true;
	}

	public void Continue () {
		isPaused = false;
	}

	public void NotifyCrash () {
		isCrashed = true;
	}

	// Creates the data instance. Should be called for the recording to be captured.
	public LevelRunRecording GetRecording (int flushCount) {
		var recording = new LevelRunRecording();
		recording.PlaneKey = planeKey;
		recording.PlaneSkinKey = planeSkinKey;
		recording.IsCrashed = isCrashed;
		recording.FlyStartTime = flyStartTime;
		recording.Frames = frames.ToArray();
		recording.BombGainedTimes = bombGainedTimes.ToArray();
		recording.FlushCount = flushCount;
		var bombsData = new List<LevelRunRecording.BombData>();
		activeBombs.ForEach(x => {
			bombsData.Add(new LevelRunRecording.BombData() {
				DropTime = x.DropTime,
				Frames = x.Frames.ToArray(),
			});
		});
		explodedBombs.ForEach(x => {
			bombsData.Add(new LevelRunRecording.BombData() {
				DropTime = x.DropTime,
				Frames = x.Frames.ToArray(),
			});
		});
		// Sorting lets the ghost walk bombs by increasing DropTime with a single index.
		bombsData.Sort((x,y) => x.DropTime.CompareTo(y.DropTime));
		recording.Bombs = bombsData.ToArray();
		return recording;
	}
	
	void OnDestroy () {
		if (PlaneController.Instance != null &&
			PlaneController.Instance.WaterTank != null) {
			PlaneController.Instance.WaterTank.OnBombGain -= this.OnBombGained;
			PlaneController.Instance.WaterTank.OnBombDrop -= OnBombDropped;
		}
	}

	void Update () {
		// Without the controller there is nothing to sample, so the recorder removes itself.
		if (PlaneController.Instance == null) { // destroy if there's no plane controller
			Destroy(this.gameObject);
			return;
		}
		if (isPaused) return;
		time += Time.deltaTime;
		timeSinceLastFrame += Time.deltaTime;
		// frames.Count == 0 forces a sample on every unpaused Update until the first frame exists.
		if (timeSinceLastFrame > (1f / RECORDING_FPS) || frames.Count == 0) {
			timeSinceLastFrame = 0f;
			RecordPlaneFlyState();
			RecordPlaneFrame();
			UpdateBombsRecording();
		}
	}

	void RecordPlaneFlyState () {
		if (wasFlying) return;
		if (PlaneController.Instance.CurrentFlyState == PlaneController.FlyState.Flying) {
			wasFlying = true;
			flyStartTime = time;
		}
	}

	void RecordPlaneFrame () {
		// After NotifyCrash no plane frames are added, so the recording ends at the crash, while
		// bombs keep being recorded.
		if (isCrashed) return;
		var frameData = new LevelRunRecording.PlaneFrameData();
		frameData.Time = time;
		frameData.Position = PlaneController.Instance.transform.position;
		frameData.Angle = PlaneController.Instance.Angle;
		frameData.Speed = PlaneController.Instance.Speed;
		frameData.IsInWater = PlaneController.Instance.PlanePhysics.WaterLevel > 0f;
		frameData.IsAccelerating = PlaneController.Instance.IsAccelerating;
		frames.Add(frameData);
	}

	void UpdateBombsRecording () {

		// Add frame data for exploded bombs:
		for (int i = activeBombs.Count - 1; i >= 0; i--) {
			var bomb = activeBombs[i].WaterBomb;
			// A destroyed WaterBomb compares equal to null in Unity, which marks it as exploded.
			if (bomb == null) {
				explodedBombs.Add(activeBombs[i]);
				activeBombs.RemoveAt(i);
			} else {
				var newFrame = new LevelRunRecording.BombData.FrameData();
				// Bomb frame times are relative to the drop, matching WaterBombGhost's clock,
				// which starts at 0.
				newFrame.Time = time - activeBombs[i].DropTime;
				newFrame.Position = bomb.transform.position;
				activeBombs[i].Frames.Add(newFrame);
			}
		}
		
	}

	void OnBombGained () {
		bombGainedTimes.Add(time);
	}

	void OnBombDropped (WaterBomb waterBomb) {
		// The record starts with a frame at time 0 at the drop position.
		var bombRecord = new WaterBombRecord(waterBomb, time, waterBomb.transform.position);
		waterBomb.OnExplode += OnWaterBombExploded;
		activeBombs.Add(bombRecord);
	}

	void OnWaterBombExploded (WaterBomb waterBomb) {
		// Adds a final frame at the explosion point so the replayed bomb ends where the real one
		// burst; unknown bombs are ignored.
		var record = activeBombs.Find(x => x.WaterBomb == waterBomb);
		if (record == null) return;
		var frame = new LevelRunRecording.BombData.FrameData();
		frame.Time = time - record.DropTime;
		frame.Position = waterBomb.transform.position;
		record.Frames.Add(frame);
	}

	class WaterBombRecord {
		public WaterBomb WaterBomb;
		public float DropTime;
		public List<LevelRunRecording.BombData.FrameData> Frames;
		public WaterBombRecord (WaterBomb target, float dropTime, Vector2 position) {
			this.WaterBomb = target;
			this.DropTime = dropTime;
			this.Frames = new List<LevelRunRecording.BombData.FrameData> {
				new LevelRunRecording.BombData.FrameData() { Time = 0f, Position = position }
			};
		}
	}
}

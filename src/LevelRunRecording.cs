using System;
using UnityEngine;

/// <summary>
/// A recorded run: the plane's sampled frames, the bomb pickups and the path of every dropped bomb.
/// PlaneRunRecorder fills it, PlaneRunGhost plays it back, and Competitive scores it and sends it to
/// the game server as the JSON text of Serialize. A level's best run is kept in the save.
/// </summary>
[Serializable]
public class LevelRunRecording {

	[Serializable]
	public class PlaneFrameData {
		public float Time;
		public Vector2 Position;
		public float Angle; // In radians
		public Vector2 Speed;
		public bool IsInWater;
		public bool IsAccelerating;
	}

	[Serializable]
	public class BombData {

		[Serializable]
		public class FrameData {
			public float Time; // Seconds since the drop
			public Vector2 Position;
		}

		public float DropTime;
		public FrameData[] Frames;
	}

	// Scores: a run that flushed every fire and did not crash scores minus its run time, so faster
	// is higher. Every other run scores far below, by flushed fires, and a run that did not crash
	// is just above a crashed one with as many fires. All scores stay above -1000, the score
	// Persistence reports when a level has none.
	const float MAX_SCORED_RUN_TIME = 500f;
	const float INCOMPLETE_SCORE_BASE = -900f;

	public string PlaneKey;
	public string PlaneSkinKey;
	public bool IsCrashed;
	public float FlyStartTime;
	public PlaneFrameData[] Frames;
	public float[] BombGainedTimes;
	public int FlushCount;
	public BombData[] Bombs;

	/// <summary>
	/// Time of the last recorded frame, which PlaneRunRecorder samples up to the finish or the
	/// crash.
	/// </summary>
	public float RunTime {
		get { return Frames == null || Frames.Length == 0 ? 0f : Frames[Frames.Length - 1].Time; }
	}

	public float GetScore (int firesInLevel) {
		if (!IsCrashed && FlushCount >= firesInLevel) {
			return -Mathf.Min(RunTime, MAX_SCORED_RUN_TIME);
		}
		return INCOMPLETE_SCORE_BASE + FlushCount * 2 + (IsCrashed ? 0 : 1);
	}

	/// <summary>
	/// Text for a score from GetScore: the run time, the crash, or the flushed fires of the level's
	/// fires, as CompetitiveBestRunWidget shows a run.
	/// </summary>
	public static string GetLocalizedScore (float score, int firesInLevel) {
		if (score >= -MAX_SCORED_RUN_TIME) {
			return StringHelper.GetTimerText(-score, 3);
		}
		int steps = Mathf.RoundToInt(score - INCOMPLETE_SCORE_BASE);
		if (steps % 2 == 0) {
			return Localization.GetTranslation("competitive-round-end-crashed");
		}
		return Localization.GetTranslation("competitive-round-end-fires-score", "current", steps / 2, "target", firesInLevel);
	}

	// Persistence: ---------------------------------

	/// <summary>
	/// The level's best stored run, or null. Runs are stored per level version, because a changed
	/// level makes an old ghost useless.
	/// </summary>
	public static LevelRunRecording Get (Level level) {
		return Deserialize(Persistence.GetLevelRunRecording(level.VersionedKey));
	}

	/// <summary>
	/// Stores the run unless the stored one scores at least as high.
	/// </summary>
	public static void Set (Level level, LevelRunRecording recording) {
		if (recording == null) return;
		int firesInLevel = level.GetFireCount();
		var stored = Get(level);
		if (stored != null && stored.GetScore(firesInLevel) >= recording.GetScore(firesInLevel)) return;
		Persistence.SetLevelRunRecording(level.VersionedKey, Serialize(recording));
	}

	// Serialization: -------------------------------

	/// <summary>
	/// Written with JsonUtility, as the save is; its floats do not depend on the culture, so both
	/// sides of a match score the same numbers. A null recording gives an empty string.
	/// </summary>
	public static string Serialize (LevelRunRecording recording) {
		if (recording == null) return string.Empty;
		return JsonUtility.ToJson(recording);
	}

	/// <summary>
	/// Returns null for an empty text, and logs and returns null for one it cannot read. JsonUtility
	/// writes a null key as an empty one; an empty key is read back as null.
	/// </summary>
	public static LevelRunRecording Deserialize (string text) {
		if (string.IsNullOrEmpty(text)) return null;
		try {
			var recording = JsonUtility.FromJson<LevelRunRecording>(text);
			if (recording.PlaneKey == string.Empty) recording.PlaneKey = null;
			if (recording.PlaneSkinKey == string.Empty) recording.PlaneSkinKey = null;
			return recording;
		} catch (Exception exception) {
			Debug.LogWarning("Could not read run recording: " + exception.Message);
			return null;
		}
	}
}

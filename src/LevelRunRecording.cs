using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// A recorded run: the plane's sampled frames, the bomb pickups and the path of every dropped bomb.
/// PlaneRunRecorder fills it, PlaneRunGhost plays it back, and Competitive scores it and sends it to
/// the game server as the plain text of Serialize. A level's best run is kept in the save.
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

	// Serialized form: fields separated by '|', list items by ';' and values by ','.
	const string FORMAT_VERSION = "1";
	const char FIELD_SEPARATOR = '|';
	const char ITEM_SEPARATOR = ';';
	const char VALUE_SEPARATOR = ',';
	const int FIELD_COUNT = 9;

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
	/// Floats are written in invariant round-trip form, so both sides of a match score the same
	/// numbers. A null recording gives an empty string.
	/// </summary>
	public static string Serialize (LevelRunRecording recording) {
		if (recording == null) return string.Empty;
		var text = new StringBuilder();
		text.Append(FORMAT_VERSION).Append(FIELD_SEPARATOR);
		text.Append(WriteKey(recording.PlaneKey)).Append(FIELD_SEPARATOR);
		text.Append(WriteKey(recording.PlaneSkinKey)).Append(FIELD_SEPARATOR);
		text.Append(recording.IsCrashed ? '1' : '0').Append(FIELD_SEPARATOR);
		text.Append(WriteFloat(recording.FlyStartTime)).Append(FIELD_SEPARATOR);
		text.Append(recording.FlushCount.ToString(CultureInfo.InvariantCulture)).Append(FIELD_SEPARATOR);
		WriteItems(text, recording.Frames, (item, frame) => {
			item.Add(frame.Time);
			item.Add(frame.Position.x);
			item.Add(frame.Position.y);
			item.Add(frame.Angle);
			item.Add(frame.Speed.x);
			item.Add(frame.Speed.y);
			item.Add((frame.IsInWater ? 1 : 0) + (frame.IsAccelerating ? 2 : 0));
		});
		text.Append(FIELD_SEPARATOR);
		WriteItems(text, recording.BombGainedTimes, (item, time) => item.Add(time));
		text.Append(FIELD_SEPARATOR);
		// A bomb is its drop time followed by time, x and y of each of its frames.
		WriteItems(text, recording.Bombs, (item, bomb) => {
			item.Add(bomb.DropTime);
			if (bomb.Frames == null) return;
			foreach (var frame in bomb.Frames) {
				item.Add(frame.Time);
				item.Add(frame.Position.x);
				item.Add(frame.Position.y);
			}
		});
		return text.ToString();
	}

	/// <summary>
	/// Returns null for an empty text, and logs and returns null for one it cannot read.
	/// </summary>
	public static LevelRunRecording Deserialize (string text) {
		if (string.IsNullOrEmpty(text)) return null;
		try {
			var fields = text.Split(FIELD_SEPARATOR);
			if (fields.Length != FIELD_COUNT || fields[0] != FORMAT_VERSION) {
				throw new FormatException("Unknown run recording format.");
			}
			var recording = new LevelRunRecording();
			recording.PlaneKey = ReadKey(fields[1]);
			recording.PlaneSkinKey = ReadKey(fields[2]);
			recording.IsCrashed = fields[3] == "1";
			recording.FlyStartTime = ReadFloat(fields[4]);
			recording.FlushCount = int.Parse(fields[5], NumberStyles.Integer, CultureInfo.InvariantCulture);
			recording.Frames = ReadItems(fields[6], values => {
				int flags = (int)values[6];
				return new PlaneFrameData() {
					Time = values[0],
					Position = new Vector2(values[1], values[2]),
					Angle = values[3],
					Speed = new Vector2(values[4], values[5]),
					IsInWater = (flags & 1) != 0,
					IsAccelerating = (flags & 2) != 0,
				};
			});
			recording.BombGainedTimes = ReadItems(fields[7], values => values[0]);
			recording.Bombs = ReadItems(fields[8], values => {
				var frames = new BombData.FrameData[(values.Length - 1) / 3];
				for (int i = 0; i < frames.Length; i++) {
					frames[i] = new BombData.FrameData() {
						Time = values[1 + i * 3],
						Position = new Vector2(values[2 + i * 3], values[3 + i * 3]),
					};
				}
				return new BombData() { DropTime = values[0], Frames = frames };
			});
			return recording;
		} catch (Exception exception) {
			Debug.LogWarning("Could not read run recording: " + exception.Message);
			return null;
		}
	}

	static void WriteItems<T> (StringBuilder text, T[] items, Action<List<float>, T> write) {
		if (items == null) return;
		var values = new List<float>();
		for (int i = 0; i < items.Length; i++) {
			if (i > 0) text.Append(ITEM_SEPARATOR);
			values.Clear();
			write(values, items[i]);
			for (int j = 0; j < values.Count; j++) {
				if (j > 0) text.Append(VALUE_SEPARATOR);
				text.Append(WriteFloat(values[j]));
			}
		}
	}

	static T[] ReadItems<T> (string field, Func<float[], T> read) {
		if (field.Length == 0) return new T[0];
		var items = field.Split(ITEM_SEPARATOR);
		var result = new T[items.Length];
		for (int i = 0; i < items.Length; i++) {
			var values = items[i].Split(VALUE_SEPARATOR);
			var numbers = new float[values.Length];
			for (int j = 0; j < values.Length; j++) {
				numbers[j] = ReadFloat(values[j]);
			}
			result[i] = read(numbers);
		}
		return result;
	}

	static string WriteFloat (float value) {
		return value.ToString("R", CultureInfo.InvariantCulture);
	}

	static float ReadFloat (string text) {
		return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
	}

	// Keys are escaped, so separators in a key cannot break the format. A null key is written
	// empty and read back as null.
	static string WriteKey (string key) {
		return key == null ? string.Empty : Uri.EscapeDataString(key);
	}

	static string ReadKey (string text) {
		return text.Length == 0 ? null : Uri.UnescapeDataString(text);
	}
}

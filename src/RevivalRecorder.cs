using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Remembers where the plane flew during the last seconds of a survival run, so a revive can put
/// it back at a safe point a little before the crash instead of at the crash itself.
/// </summary>
public class RevivalRecorder
{
	public struct Frame
	{
		public Vector2 Position;
		/// <summary>
		/// In radians, as PlaneController.Angle.
		/// </summary>
		public float Angle;
		public float Time;
	}

	// A frame is kept at most this often.
	private const float RECORD_INTERVAL = 0.1f;
	// Frames older than this are dropped.
	private const float RECORD_DURATION = 3.0f;
	// The revive point is the newest frame at least this old, so the plane comes back before the
	// obstacle it hit.
	private const float REVIVE_TIME_OFFSET = 1.5f;

	private readonly List<Frame> frames = new List<Frame>();

	/// <summary>
	/// Call every frame while the plane flies. Frames in water or in a looping are skipped, as the
	/// plane could not be revived flying there.
	/// </summary>
	public void Update()
	{
		PlaneController planeController = SingletonMonoBehaviour<PlaneController>.Instance;
		if (planeController == null)
		{
			return;
		}
		if (planeController.IsInLooping || planeController.PlanePhysics.WaterLevel > 0.0f)
		{
			return;
		}

		float now = UnityEngine.Time.time;
		if (frames.Count > 0 && now - frames[frames.Count - 1].Time < RECORD_INTERVAL)
		{
			return;
		}

		frames.Add(new Frame
		{
			Position = planeController.transform.position,
			Angle = planeController.Angle,
			Time = now
		});
		frames.RemoveAll(x => now - x.Time > RECORD_DURATION);
	}

	public void ResetRecording()
	{
		frames.Clear();
	}

	public bool CanRevive()
	{
		return frames.Count > 0;
	}

	/// <summary>
	/// The newest frame old enough, or the oldest one when all are recent. Only valid when
	/// CanRevive is true.
	/// </summary>
	public Frame GetRevivalStatus()
	{
		if (frames.Count == 0)
		{
			Debug.LogWarning("No revival frame recorded.");
			return new Frame();
		}

		float now = UnityEngine.Time.time;
		for (int i = frames.Count - 1; i >= 0; i--)
		{
			if (now - frames[i].Time >= REVIVE_TIME_OFFSET)
			{
				return frames[i];
			}
		}
		return frames[0];
	}
}

/*
 * Measures frame-rate statistics for a run through a lazily created singleton component. Each
 * unpaused Update adds the unscaled frame time and a frame count, and feeds three slow-frame
 * counters. Call StartRecording as soon as Instance exists, because the counters are null until
 * then.
 */
using UnityEngine;

public class RunPerformanceRecorder : MonoBehaviour {
	/// <summary>
	/// Counts frames whose delta meets or exceeds the threshold; with 0.025, a 0.025 s frame
	/// counts.
	/// </summary>
	public class FrameDropCounter {
		private float deltaTimeFrameDropThreshold;

		public FrameDropCounter(float threshold) {
			deltaTimeFrameDropThreshold = threshold;
			FrameDropCount = 0;
		}

		public int FrameDropCount { get; private set; }

		public void Record(float frameDeltaTime) {
			if (frameDeltaTime < deltaTimeFrameDropThreshold) return;
			FrameDropCount++;
		}
	}

	private static RunPerformanceRecorder instance;

	public static RunPerformanceRecorder Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject("Run Performance Recorder");
				instance = go.AddComponent<RunPerformanceRecorder>();
			}

			return instance;
		}
	}

	/// <summary>
	/// For example, 600 frames over 10 s gives 60. Before any unpaused frame the divisor is zero.
	/// </summary>
	public int AverageFPS {
		get {
			return Mathf.RoundToInt((float)frameCount / runDuration);
		}
	}

	public FrameDropCounter FPSBelow40Counter { get; private set; } // 1000ms/40 = 25ms
	public FrameDropCounter FPSBelow30Counter { get; private set; } // 1000ms/30 = 33.3333ms
	public FrameDropCounter FPSBelow20Counter { get; private set; } // 1000ms/20 = 50ms

	private bool isPaused;

	private float runDuration;
	private long frameCount;

	public void StartRecording() {
		isPaused = false;

		runDuration = 0;
		frameCount = 0;

		FPSBelow40Counter = new FrameDropCounter(0.025f);
		FPSBelow30Counter = new FrameDropCounter(0.033333335f);
		FPSBelow20Counter = new FrameDropCounter(0.05f);
	}

	public void Pause() {
		isPaused = true;
	}

	public void Continue() {
		isPaused = false;
	}

	private void Update() {
		if (isPaused) return;

		// Unscaled time keeps Time.timeScale changes from hiding real frame cost.
		float frameDeltaTime = Time.unscaledDeltaTime;
		runDuration += frameDeltaTime;
		frameCount++;

		FPSBelow40Counter.Record(frameDeltaTime);
		FPSBelow30Counter.Record(frameDeltaTime);
		FPSBelow20Counter.Record(frameDeltaTime);
	}
}

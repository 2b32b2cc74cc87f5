using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player: does the engine's part at start-up and no more. It points the save folder
/// (Application.persistentDataPath) at a fresh folder or a given one, registers the scenes, loads
/// the first one and runs frames of 1/60 s until the frame or time limit. It prints each state the
/// game's FSM enters, each analytics event recorded and each exception or error logged.
///   --frames N        stop after N frames
///   --seconds S       stop after S seconds of game time (default 30)
///   --save DIR        use the save in DIR (kept there); without it a fresh save is used
///   --save-from DIR   start from a copy of the save in DIR (DIR itself stays as it is)
/// </summary>
public static class Program
{
	const float FrameSeconds = 1f / 60f;

	public static int Main(string[] args)
	{
		int frames = int.MaxValue;
		float seconds = 30f;
		string save = null;
		string saveFrom = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--frames": frames = int.Parse(args[i + 1]); seconds = float.MaxValue; break;
				case "--seconds": seconds = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture); break;
				case "--save": save = Path.GetFullPath(args[i + 1]); break;
				case "--save-from": saveFrom = Path.GetFullPath(args[i + 1]); break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		if (save == null)
		{
			save = Path.Combine(Path.GetTempPath(), "game-save-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(save);
			if (saveFrom != null)
				foreach (var file in Directory.GetFiles(saveFrom))
					File.Copy(file, Path.Combine(save, Path.GetFileName(file)));
		}
		Application.persistentDataPath = save;
		Console.WriteLine("Save folder: " + save);

		int exceptions = 0, errors = 0;
		Application.logMessageReceived += (condition, stackTrace, type) =>
		{
			if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
			{
				if (type == LogType.Exception)
					exceptions++;
				else
					errors++;
				Console.WriteLine("[" + type + "] " + condition + (string.IsNullOrEmpty(stackTrace) ? "" : "\n" + stackTrace));
			}
		};

		GameScenes.Register();
		GameScenes.Start();

		int printedEvents = 0;
		int frame = 0;
		while (frame < frames && Time.realtimeSinceStartup < seconds)
		{
			Engine.RunFrames(1, FrameSeconds);
			frame++;
			// The splash turns the game's log off in a release build; the player turns it back on,
			// so the FSM's own log shows each state it enters.
			Debug.unityLogger.logEnabled = true;
			var events = DeltaDNA.DDNA.Instance.RecordedEvents;
			for (; printedEvents < events.Count; printedEvents++)
				Console.WriteLine("[" + Time.realtimeSinceStartup.ToString("0.00") + " s] analytics: " + events[printedEvents].Key + " " + MiniJSON.Json.Serialize(events[printedEvents].Value));
		}

		var fsm = UnityEngine.Object.FindObjectOfType<GameFSM>();
		Console.WriteLine("Stopped after " + frame + " frames (" + Time.realtimeSinceStartup.ToString("0.00") + " s).");
		Console.WriteLine("Current state: " + (fsm != null && fsm.CurrentState != null ? fsm.CurrentState.GetType().Name : "none"));
		Console.WriteLine("Screens showing: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<AbstractScreen>().Where(s => s.IsShowing).Select(s => s.GetType().Name)));
		Console.WriteLine("Exceptions logged: " + exceptions + ", errors logged: " + errors);
		PlayerPrefs.Save();
		return 0;
	}
}

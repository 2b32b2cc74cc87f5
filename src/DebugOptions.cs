/*
 * Debug shortcuts that drive the game state machine straight into a level or a survival stage. A
 * static start-level title decides whether a level is opened on startup.
 */
using UnityEngine;

public class DebugOptions : MonoBehaviour {

	public static DebugOptions Instance;

	void Awake() {
		Instance = this;
	}

	public static bool GoToLevelOnStart {
		// The title getter always returns an empty string, so this is always false.
		get { return !string.IsNullOrEmpty(TitleOfStartLevel); }
	}
	public static string TitleOfStartLevel {
		get { return string.Empty; }
	}

	public void GotoLevel(string levelTitle) {
		
		var level = Level.GetLevelByKey(levelTitle);
		
		// An unknown key leaves the current state untouched.
		if (level == null) {
			return;
		}

		var game = FindObjectOfType<GameFSM>();
		var data = new LevelGameplayState.StateData(level);
		game.GotoState<LevelGameplayState, LevelGameplayState.StateData>(data);
	}

	public void GotoSurvival(SurvivalStage stage) {
		
		// The run is reset before the survival state starts, so each jump begins a fresh run.
		LevelRunData.Instance.ResetRun();

		var game = FindObjectOfType<GameFSM>();
		var data = new SurvivalGameplayState.StateData(stage, false, false);
		game.GotoState<SurvivalGameplayState, SurvivalGameplayState.StateData>(data);
	}
}

/*
 * Plays sound effects for run data events: one sound on each discovery and another when a stage
 * with a title is entered. Handlers are added in Start and removed in OnDestroy.
 */
using UnityEngine;

public class LevelRunAudio : MonoBehaviour {

	#region resources

	[Header("Resources")]
	[SerializeField]
	[AssetDropdown("Audio/SFX/UI/Survival", typeof(AudioSource), true)]
	private AudioSource discoverySound;
	[SerializeField]
	[AssetDropdown("Audio/SFX/UI/Survival", typeof(AudioSource), true)]
	private AudioSource stageEnteredSound;
	#endregion

	void Start() {
		
		LevelRunData.Instance.OnDiscovery += OnDiscovery;
		LevelRunData.Instance.OnStageEntered += OnStageEntered;
	}

	private void OnDiscovery(Landmark landMark) {
		Audio.PlaySound(discoverySound);
	}

	private void OnStageEntered(SurvivalStage stageEntered) {

		// Stages without a title are entered silently.
		if (stageEntered.HasTitle) {
			Audio.PlaySound(stageEnteredSound);
		}
	}

	void OnDestroy() {

		// The run data may already be gone at teardown, so unsubscribing is skipped then.
		if (LevelRunData.Instance != null) {
			LevelRunData.Instance.OnDiscovery -= OnDiscovery;
			LevelRunData.Instance.OnStageEntered -= OnStageEntered;
		}
	}
}

/*
 * Base for gameplay states. On activation it stops camera shake, hides menu screens, removes
 * leftover water bombs, and queues a plane respawn, camera activation, the level theme and the
 * input screen through TaskManager. Subclasses supply the theme, spawn position and angle, flying
 * start, retry fuel and pause behaviour, and react to crash and finish through the plane events
 * wired here. While active it advances the run time every frame.
 */
using UnityEngine;

using DG.Tweening;

public abstract class GameplayState<T> : AbstractStateWithData<T> where T : AbstractStateData {
	[SerializeField]
	protected PlaneController planeControllerPrefab; 

	protected override void OnActivate() {
		CameraShaker.Effect.Stop();

		Logo.Instance.Hide();
		TopBarScreen.Instance.Hide(false);
		MissionsProgressScreen.Instance.Hide(true);

		DestroyRemainingWaterBombs();
        ReinstantiatePlane();

		Audio.PreloadAudio("SFX/Gameplay", true);

		// Camera activation is skipped together with the plane respawn when a subclass keeps the
		// existing plane.
		if(IsReinstantiationOfPlaneDisabled() == false) {
			TaskManager.AddTask(() => SingletonMonoBehaviour<CameraPositioner>.Instance.Activate(StartsFlying()));
		}
		TaskManager.AddTask(() => Theme.SetTheme(GetLevelTheme(), false));

		TaskManager.AddTask(() => PlaneInputScreen.Instance.Show());

		// The SwitchPlane quest completes as soon as gameplay starts with a skin other than the
		// default plane's skin.
		if(Persistence.IsQuestCompleted(Quest.SwitchPlane) == false && Persistence.SelectedPlaneSkin != Plane.GetDefault().GetSkin(null)) {
			Persistence.CompleteQuest(Quest.SwitchPlane);
		}
	}

	protected override void OnDeactivate() {
		RunPerformanceRecorder.Instance.Pause();
		PlaneInputScreen.Instance.Hide(false);
		RemovePlaneListeners();
	}

	protected override void OnActiveUpdate() {
		// Uses scaled deltaTime, so run time stands still while Time.timeScale is 0.
		LevelRunData.Instance.UpdateTime(Time.deltaTime);
	}
	
	protected abstract Theme GetLevelTheme();
	
	protected virtual bool IsReinstantiationOfPlaneDisabled() {
		return false;
	}

	protected virtual void OnPlaneCrash(Collider2D collider) {}
	protected virtual void OnPlaneFinishHit() {}
	
	protected abstract Vector2 GetPlaneSpawnPosition();
	protected virtual float GetPlaneSpawnAngle() {
		return 0.0f;
	}
	
	protected abstract bool StartsFlying();
	protected abstract void GotoPauseState();
	
	protected abstract int GetRetryFuelAmount();
	
	protected void DestroyRemainingWaterBombs() {
		WaterBomb.DestroyAll();
	}

	/// <summary>
	/// Losing focus only pauses a running game: not while inactive, while time is frozen, or behind
	/// the loading screen.
	/// </summary>
	private void OnApplicationFocus(bool focus) {
		if(isActiveState == false) return;
		if(Time.timeScale == 0.0f) return;
		if(LoadingScreen.Instance.IsShowing) return;

		if(focus == false) {
			GotoPauseState();
		}
	}

	private void ReinstantiatePlane() {
		TaskManager.AddTask(() => {
			if(IsReinstantiationOfPlaneDisabled()) {
				return;
			}

			if(SingletonMonoBehaviour<PlaneController>.Instance != null) {
				// Handlers come off the old plane before it is destroyed; AddPlaneListeners then
				// puts them on the new one.
				RemovePlaneListeners();
				DestroyImmediate(SingletonMonoBehaviour<PlaneController>.Instance.gameObject);
			}

			Instantiate(planeControllerPrefab);
			// Spawn values are read from subclass overrides when the task runs, so any level data
			// those overrides use must be ready by then.
			SingletonMonoBehaviour<PlaneController>.Instance.Initialize(Persistence.SelectedPlane, Persistence.SelectedPlaneSkinKey, StartsFlying(), GetPlaneSpawnPosition(), GetRetryFuelAmount(), GetPlaneSpawnAngle());
			AddPlaneListeners();
			PlaneInputScreen.Instance.Initialize();
		});
	}

	protected virtual void AddPlaneListeners() {
		SingletonMonoBehaviour<PlaneController>.Instance.OnCrash += OnPlaneCrash;
		SingletonMonoBehaviour<PlaneController>.Instance.OnFinishHit += OnPlaneFinishHit;
	}

	protected virtual void RemovePlaneListeners() {
		// With no plane there are no handlers to remove.
		if(SingletonMonoBehaviour<PlaneController>.Instance == null) return;
		SingletonMonoBehaviour<PlaneController>.Instance.OnCrash -= OnPlaneCrash;
		SingletonMonoBehaviour<PlaneController>.Instance.OnFinishHit -= OnPlaneFinishHit;
	}
}

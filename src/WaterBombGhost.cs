/*
 * Replays one recorded water bomb. Initialize loads the ghost bomb visual, gives it a random
 * orientation and a 2-second spin tween, and places it at the first recorded position. Each
 * unpaused Update advances a clock from zero and interpolates between recorded frames. When no
 * next frame remains, it plays an explosion effect, raises OnExplode and destroys itself.
 */
using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Plays a recorded water bomb as an object in the scene.
/// </summary>
public class WaterBombGhost : LevelElement {

	public event Action OnExplode;

	GameObject visual;
	LevelRunRecording.BombData bombData;
	bool isPaused;
	int frame;
	float time;

	public void Initialize (LevelRunRecording.BombData bombData) {
		this.bombData = bombData;
		// Instantiate the ghost visual:
		var prefab = Resources.Load<GameObject>("Effects/WaterBomb/Ghost/GhostWaterBomb");
		this.visual = Instantiate(prefab, transform);
		this.visual.transform.Reset();
		// Set rotation:
		var initialRotation = new Vector3(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f));
		this.visual.transform.localRotation = Quaternion.Euler(initialRotation);
		// Apply constant rotation into one direction:
		float ltz = initialRotation.z + MathHelper.OneOrMinusOne() * UnityEngine.Random.Range(80f, 140f);
		var resultRotation = Quaternion.Euler(initialRotation.x, initialRotation.y, ltz);
		this.visual.transform.DOLocalRotateQuaternion(resultRotation, 2f);
		// Set position:
		transform.position = bombData.Frames[0].Position;
	}
	
	public void Pause () {
		isPaused = true;
	}

	public void Continue () {
		isPaused = false;
	}

	protected override void OnDestroy () {
		base.OnDestroy();
		// Kills the spin tween so it stops with the object.
		visual.transform.DOKill();
	}

	void Update () {
		if (isPaused) return;
		time += Time.deltaTime;
		// Explode when there's no more frames:
		if (IsOutOfFrames()) {
			Explode();
			return;
		}
		while (time > bombData.Frames[frame+1].Time) {
			frame++;
			if (IsOutOfFrames()) {
				Explode();
				return;
			}
		}
		var prevData = bombData.Frames[frame];
		var nextData = bombData.Frames[frame+1];
		// Frame times are relative to DropTime; prev 0.1, next 0.2 and time 0.15 give t = 0.5.
		float t = (time - prevData.Time) / (nextData.Time - prevData.Time);
		transform.position = Vector2.Lerp(prevData.Position, nextData.Position, t);
	}

	void Explode () {
		var effectPrefab = Resources.Load<PooledEffect>("Effects/WaterBomb/Ghost/GhostWaterBombExplosion");
		PooledEffect.Play(effectPrefab, transform.position);
		if (OnExplode != null) {
			OnExplode();
		}
		Destroy(gameObject);
	}

	bool IsOutOfFrames () {
		return frame + 1 >= bombData.Frames.Length;
	}

}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Several loops are stacked on top of each other, stackLevel determines how much we hear them.
/// </summary>
public class AudioLoopStack : MonoBehaviour {

	[SerializeField]
	private List<AudioSource> sourcePrefabs;

	private float stackLevel;
	private float smoothStackLevel;
	private bool isMuted;

	private List<AudioSource> sources = new List<AudioSource>();

	public void SetMute(bool mute) {

		if (isMuted == mute) {
			return;
		}
		isMuted = mute;

		// Sources stay silent while muted because Update returns early; after unmuting, Update
		// restores the blended volumes.
		for (int i = sources.Count - 1; i >= 0; --i) {

			if (sources[i] == null) {
				continue;
			}

			sources[i].volume = 0f;
		}
	}

	/// <summary>
	/// Level n means source n is complete and the others are silenced, fractions blend between neighbouring sources.
	/// </summary>
	/// <param name="level">Level.</param>
	public void SetStackLevel(float level) {
		stackLevel = level;
	}

	void Awake() {
		
		foreach (var prefab in sourcePrefabs) {
			if (prefab == null) {
				// A null entry keeps its slot so that source indices still match stack levels.
				sources.Add(null);
				continue;
			}

			var source = GameObjectHelper.InstantiateAsChild<AudioSource>(gameObject, prefab.gameObject);
			// Every loop runs from Awake at zero volume; Update only changes volumes and never
			// starts or stops a source.
			source.volume = 0f;
			source.Play();
			sources.Add(source);
		}
	}

	void OnDestroy() {

		foreach (var source in sources) {

			if (source == null) {
				continue;
			}

			source.Stop();
		}
	}

	void Update() {

		if (isMuted) {
			return;
		}

		stackLevel = Mathf.Clamp(stackLevel, 0f, sources.Count);
		// Each frame keeps 80% of the old value: from 0 toward 2, it goes 0.4, then 0.72.
		smoothStackLevel = Mathf.Lerp(stackLevel, smoothStackLevel, 0.8f);

		for (int i = 0; i < sources.Count; ++i) {

			if (sources[i] == null) {
				continue;
			}

			// At 1.25, source 1 plays at 0.75, source 2 at 0.25, and the others at 0.
			if (i <= smoothStackLevel && i + 1 > smoothStackLevel) {
				sources[i].volume = 1f - (smoothStackLevel - i);
			} else if (i > smoothStackLevel && i - 1 < smoothStackLevel) {
				sources[i].volume = 1f - (i - smoothStackLevel);
			} else {
				sources[i].volume = 0f;
			}
		}
	}
}

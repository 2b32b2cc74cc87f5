using UnityEngine;

/// <summary>
/// Plays a random clip at the audiosource while offsetting it's pitch by a random amount.
/// </summary>
public class AudioClipRandomizer : MonoBehaviour {

	public AudioClip[] Clips;

	[SerializeField]
	private Vector2 pitchRange = Vector2.one;

	public void PlayClip() {
		
		if (Clips == null || Clips.Length < 1) {
			return;
		}
		
		var audioSource = GetComponent<AudioSource>();
		if (audioSource == null) {
			Debug.LogWarning("Could not find audiosource");
			return;
		}

		// The int overload of Random.Range excludes its upper bound, so the index always stays
		// inside Clips.
		var clip = Clips[Random.Range(0, Clips.Length)];
		audioSource.clip = clip;
		// The float overload includes both ends; the default of (1, 1) leaves the pitch at 1.
		audioSource.pitch = Random.Range(pitchRange.x, pitchRange.y);
		audioSource.Play();
	}
}

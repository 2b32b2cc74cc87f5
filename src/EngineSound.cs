using UnityEngine;

[CreateAssetMenu(menuName = "PriteTix/Engine Sound")]
public class EngineSound : ScriptableObject {

	/// <summary>
	/// The engine loop sound
	/// </summary>
	[SerializeField]
	private AudioSource engineLoop;

	/// <summary>
	/// The starting sounds to randomize at start
	/// </summary>
	[SerializeField]
	private AudioSource[] engineStart;

	/// <summary>
	/// The pitch curve. As the rpm goes between 0->1 it will map a pitch.
	/// </summary>
	[SerializeField]
	private AnimationCurve pitchCurve;

	/// <summary>
	/// The volume curve. As the rpm goes between 0->1 it will map an extra volume modifier. 
	/// </summary>
	[SerializeField]
	private AnimationCurve volumeCurve;

	/// <summary>
	/// The amount of rmps to add every second when throttle is on
	/// </summary>
	[SerializeField]
	private float torque = 3f;

	/// <summary>
	/// The amount of rpm to subtract every second when throttle is off
	/// </summary>
	[SerializeField]
	private float friction = 2f;

	/// <summary>
	/// The plane the sound is attached to
	/// </summary>
	private PlaneController planeController;

	/// <summary>
	/// The AudioSource which plays the engine loop
	/// </summary>
	private AudioLoop engineSource;

	/// <summary>
	/// If the plane was accelerating last frame.
	/// </summary>
	private bool wasAccelerating;

	/// <summary>
	/// If sound mute is on.
	/// </summary>
	private bool isMuted;

	/// <summary>
	/// The engine rmp between 0 and 1 'used with pitch and volume curves'
	/// </summary>
	private float rpm;
		
	/// <summary>
	/// Set the reference to the plane, so we can handle plane state such as throttle on/off, and plane being refuelled.
	/// </summary>
	/// <param name="planeController">Plane controller.</param>
	public void Initialize(PlaneController planeController) {
		// Update reads planeController even when no loop exists, so Initialize must come before
		// the first Update.
		this.planeController = planeController;
	}

	public void Start() {
		
		// Start, Update and Stop are ordinary methods on this asset, and its owner must call them.
		engineSource = Audio.PlayLoop(engineLoop, "engine_loop");

		// A mute set before Start is only stored, and it is applied here once the loop exists.
		if (isMuted) {
			engineSource.SetMute(isMuted);
		}
	}

	public void SetMute(bool mute) {

		if (isMuted == mute) {
			return;
		}
		isMuted = mute;

		if (engineSource == null) {
			return;
		}
		
		engineSource.SetMute(mute);
	}

	public void Update() {

		if (engineSource != null) {

			// Increase rpm on throttle, reduce when not
			if (planeController.IsAccelerating) {

				// First time accelerating we play the starting sound
				if (engineStart != null && engineStart.Length > 0 && !wasAccelerating) {
					// The start sound plays only on the frame when acceleration begins.
					Audio.PlaySound(engineStart[Random.Range(0, engineStart.Length)]);
				}
				// With a torque of 3, rpm goes from 0 to 1 in about 0.33 s; with a friction of 2,
				// it falls back in 0.5 s.
				rpm += torque * Time.deltaTime;
			} else {
				rpm -= friction * Time.deltaTime;
			}

			// The curves are authored for 0 to 1.
			rpm = Mathf.Clamp01(rpm);

			// Evaluate the pitch and volume curve, to reflect the new rpm
			engineSource.SetPitch(pitchCurve.Evaluate(rpm));
			// Rpm keeps changing while the plane is off, but the loop is silent.
			engineSource.SetVolumeModifier("engineVolume", planeController.Plane.IsTurnedOn ? volumeCurve.Evaluate(rpm) : 0f);
		}

		wasAccelerating = planeController.IsAccelerating;
	}

	public void Stop(float fadeOutTime = 0.0f) {

		if (engineSource == null) {
			return;
		}

		// Zero or a negative fade time stops at once.
		if (fadeOutTime <= 0f) {
			engineSource.Stop();
		} else {
			engineSource.FadeOut(fadeOutTime);
		}
	}
}

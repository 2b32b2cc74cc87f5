using UnityEngine;

/// <summary>
/// The plane body's wobble in flight: it rolls around its own forward axis, stronger with speed and
/// steep angles, calmer in water and with a heavy tank, and faster with more engine power.
/// </summary>
public class PlaneWiggler : MonoBehaviour
{
	// Wobble cycles per second for each unit of engine power.
	private const float FREQUENCY_PER_ENGINE_POWER = 0.08f;
	// Each carried bomb takes this share off the wobble, e.g. 4 bombs give 1 / 1.4.
	private const float DAMPING_PER_AMMO = 0.1f;

	private PlaneControllerSettings settings;
	private float phase;

	public void Initialize(PlaneControllerSettings settings)
	{
		this.settings = settings;
		ResetWiggle();
	}

	public void ResetWiggle()
	{
		phase = 0.0f;
		transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// Called every frame while flying. The wobble fades in over the settings' minimum fly time,
	/// and factor scales it, e.g. down to 0 while landing. Angle is in radians.
	/// </summary>
	public void UpdateWiggle(float speed, float flyTime, float waterLevel, int ammo, float enginePower, float angle, float factor = 1.0f)
	{
		if (settings == null)
		{
			return;
		}

		float speedFactor = Mathf.InverseLerp(settings.MinWiggleSpeed, settings.MaxWiggleSpeed, speed);
		float amplitude = Mathf.Lerp(settings.WiggleAmpMin, settings.WiggleAmpMax, speedFactor);
		amplitude += settings.WiggleAmpBasedOnAngle * Mathf.Abs(Mathf.Sin(angle));

		float flyTimeFactor = settings.WiggleFlyTimeMin > 0.0f ? Mathf.Clamp01(flyTime / settings.WiggleFlyTimeMin) : 1.0f;
		amplitude *= flyTimeFactor;
		amplitude *= 1.0f - Mathf.Clamp01(waterLevel);
		amplitude /= 1.0f + Mathf.Max(ammo, 0) * DAMPING_PER_AMMO;
		amplitude *= Mathf.Clamp01(factor);

		phase += Time.deltaTime * Mathf.Max(enginePower, 0.0f) * FREQUENCY_PER_ENGINE_POWER * 2.0f * Mathf.PI;
		// Kept in one turn so the phase never loses precision on long flights.
		phase = Mathf.Repeat(phase, 2.0f * Mathf.PI);

		transform.localRotation = Quaternion.Euler(Mathf.Sin(phase) * amplitude, 0.0f, 0.0f);
	}
}

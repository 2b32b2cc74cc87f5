/// <summary>
/// One change of survival's fire meter: after a delay, amount is added over duration seconds along
/// an easing curve. A flushed fire lowers the meter, a missed one raises it.
/// </summary>
public class FireMeterEffector
{
	private readonly float amount;
	private readonly float duration;
	private readonly EasingType easingType;
	private readonly float delay;

	private float time;
	private float appliedProgress;

	public FireMeterEffector(float amount, float duration, EasingType easingType, float delay)
	{
		this.amount = amount;
		this.duration = duration;
		this.easingType = easingType;
		this.delay = delay;
	}

	public bool IsDone
	{
		get { return appliedProgress >= 1.0f; }
	}

	/// <summary>
	/// Advances by deltaTime and returns the part of amount due in that time. The parts add up to
	/// exactly amount.
	/// </summary>
	public float Update(float deltaTime)
	{
		time += deltaTime;

		float linearProgress;
		if (time < delay)
		{
			linearProgress = 0.0f;
		}
		else if (duration <= 0.0f)
		{
			linearProgress = 1.0f;
		}
		else
		{
			linearProgress = System.Math.Min((time - delay) / duration, 1.0f);
		}

		float progress = linearProgress >= 1.0f ? 1.0f : EasingHelper.Ease(easingType, linearProgress);
		float change = amount * (progress - appliedProgress);
		appliedProgress = linearProgress >= 1.0f ? 1.0f : progress;
		return change;
	}
}

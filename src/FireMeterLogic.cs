using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Survival's fire meter, from 0 (calm) to 1 (full). It rises by itself and moves with the
/// effectors of flushed and missed fires. Once it has stayed full for the allowed time, OnFull is
/// raised, once until it drops below full or is reset.
/// </summary>
public class FireMeterLogic
{
	public event Action OnFull;

	private readonly List<FireMeterEffector> effectors = new List<FireMeterEffector>();
	private float fullDuration;
	private bool isFullRaised;

	public float FireValue { get; private set; }

	public void Reset()
	{
		FireValue = 0.0f;
		effectors.Clear();
		fullDuration = 0.0f;
		isFullRaised = false;
	}

	public void AddEffector(FireMeterEffector effector)
	{
		effectors.Add(effector);
	}

	/// <summary>
	/// Call once per frame. autoIncrease is the rise per second; fullDurationMax is how many seconds
	/// the meter may stay full before OnFull. Time runs scaled, so a frozen game holds the meter.
	/// </summary>
	public void Update(float autoIncrease, float fullDurationMax)
	{
		float deltaTime = Time.deltaTime;
		float value = FireValue + autoIncrease * deltaTime;

		for (int i = effectors.Count - 1; i >= 0; i--)
		{
			value += effectors[i].Update(deltaTime);
			if (effectors[i].IsDone)
			{
				effectors.RemoveAt(i);
			}
		}

		FireValue = Mathf.Clamp01(value);

		if (FireValue < 1.0f)
		{
			fullDuration = 0.0f;
			isFullRaised = false;
			return;
		}

		fullDuration += deltaTime;
		if (fullDuration >= fullDurationMax && !isFullRaised)
		{
			isFullRaised = true;
			if (OnFull != null)
			{
				OnFull();
			}
		}
	}
}

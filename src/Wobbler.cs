/*
 * A spring: speed accelerates toward TargetValue and moves CurrentValue, which is clamped to
 * ±MaxAmplitude only when MaxAmplitude is positive. Each physics step divides speed by Drag, so
 * 1.1 keeps about 91%.
 */
using UnityEngine;

public class Wobbler : MonoBehaviour
{
    public float TargetValue;
    public float CurrentValue;
    public float Speed;

    public float AccelerationFactor = 10;
    public float Drag = 1.1f;

    public float MaxAmplitude = 0.9f;

    protected virtual void Update()
    {
        Speed += (TargetValue - CurrentValue) * AccelerationFactor * Time.deltaTime;
        CurrentValue += Speed * Time.deltaTime;
        if (MaxAmplitude > 0)
            CurrentValue = Mathf.Clamp(CurrentValue, -MaxAmplitude, MaxAmplitude);
    }

    private void FixedUpdate()
    {
        Speed *= 1 / Drag;
    }
}

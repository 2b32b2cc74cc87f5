using UnityEngine;

/// <summary>
/// Easing curves mapping a progress t of 0..1 to an eased 0..1; the sine ones also work as float
/// extensions, e.g. factor.EaseInOutSine().
/// </summary>
public static class EasingHelper
{
    public static float Ease(EasingType type, float t)
    {
        switch (type)
        {
            case EasingType.EaseInSine:
                return EaseInSine(t);

            case EasingType.EaseOutSine:
                return EaseOutSine(t);

            case EasingType.EaseInOutSine:
                return EaseInOutSine(t);

            default:
                return t;
        }
    }

    /// <summary>
    /// Starts slowly and ends at full speed.
    /// </summary>
    public static float EaseInSine(this float t)
    {
        return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
    }

    /// <summary>
    /// Starts at full speed and slows down towards the end.
    /// </summary>
    public static float EaseOutSine(this float t)
    {
        return Mathf.Sin(t * Mathf.PI * 0.5f);
    }

    /// <summary>
    /// Slow at both ends, fastest halfway.
    /// </summary>
    public static float EaseInOutSine(this float t)
    {
        return 0.5f * (1f - Mathf.Cos(t * Mathf.PI));
    }

    /// <summary>
    /// Eases t along a designer-made curve; without one t is returned as it is.
    /// </summary>
    public static float EaseCustom(CustomEase ease, float t)
    {
        if (ease == null || ease.Curve == null)
        {
            return t;
        }

        return ease.Curve.Evaluate(t);
    }
}

// Needs UnityEngine.AnimationCurve from the engine stand-in.
public static partial class EasingHelper
{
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

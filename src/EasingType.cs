/// <summary>
/// The easing curves EasingHelper.Ease knows; Linear, the first, is what an unset field gives.
/// </summary>
public enum EasingType
{
    Linear,
    EaseInSine,
    EaseOutSine,
    EaseInOutSine
}

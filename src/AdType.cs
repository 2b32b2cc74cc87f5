/// <summary>
/// Kind of ad passed to Advertisement.PlayAd; its name is reported to analytics as the ad type.
/// </summary>
public enum AdType
{
  Rewarded,
  Interstitial
}

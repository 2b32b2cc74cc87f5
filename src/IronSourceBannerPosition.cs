/// <summary>
/// Banner positions TOP = 1 and BOTTOM = 2, so the default value 0 matches neither member.
/// </summary>
public enum IronSourceBannerPosition
{
  TOP = 1,
  BOTTOM = 2
}

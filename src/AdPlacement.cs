/// <summary>
/// Where in the game an ad is shown. The name is the placement sent to the ad network and to
/// analytics, alone or followed by a suffix such as the screen category, so renaming a member
/// changes the reported placement.
/// </summary>
public enum AdPlacement
{
  CHECKPOINT_START,
  DOUBLE_COINS,
  REFUEL,
  REPORT,
  REVIVE,
  SHOP_FREE_COINS,
  SHOP_FREE_REFUEL,
  SKIP_MISSION,
  UPGRADE_ACTIVATE
}

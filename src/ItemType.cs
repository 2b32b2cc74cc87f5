/// <summary>
/// Item categories valued 0 through 7, with PLANE first and PROFILE_TITLE last.
/// </summary>
public enum ItemType
{
  PLANE = 0,
  SKIN,
  BOOST,
  WORLD,
  FUEL,
  UPGRADE,
  PROFILE_AVATAR,
  PROFILE_TITLE
}

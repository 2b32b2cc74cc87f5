/// <summary>
/// Any object that inherit from this object will have some informations about the profile of the player.
/// </summary>
public interface IProfileData
{
  string Username { get; }

  /// <summary>
  /// The title and avatar are given as keys, not as display text.
  /// </summary>
  string TitleKey { get; }

  string AvatarKey { get; }

  int CompetitiveStars { get; }
}

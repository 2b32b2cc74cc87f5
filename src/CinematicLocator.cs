/// <summary>
/// Used to determine where the cinematic part of the cinematics will be transformed to. At that point the whole scene
/// will be moved out of view.
/// </summary>
public class CinematicLocator : SingletonMonoBehaviour<CinematicLocator> {}

/// <summary>
/// Three key states, Down, Up and Hold, valued 0 to 2 in that order.
/// </summary>
public enum KeyState
{
  Down,
  Up,
  Hold
}

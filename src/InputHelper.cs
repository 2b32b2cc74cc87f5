using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keyboard and touch queries.
/// </summary>
public static class InputHelper
{
    /// <summary>
    /// The touches of this frame.
    /// </summary>
    public static List<Touch> GetTouches()
    {
        return new List<Touch>(Input.touches);
    }

    /// <summary>
    /// True when any of the keys is in the given state this frame: pressed down, released, or held.
    /// </summary>
    public static bool QueryAnyKeyState(List<KeyCode> keys, KeyState state)
    {
        if (keys == null)
        {
            return false;
        }

        foreach (KeyCode key in keys)
        {
            switch (state)
            {
                case KeyState.Down:
                    if (Input.GetKeyDown(key))
                    {
                        return true;
                    }
                    break;

                case KeyState.Up:
                    if (Input.GetKeyUp(key))
                    {
                        return true;
                    }
                    break;

                case KeyState.Hold:
                    if (Input.GetKey(key))
                    {
                        return true;
                    }
                    break;
            }
        }

        return false;
    }
}

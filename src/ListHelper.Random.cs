using System.Collections.Generic;
using UnityEngine;

// Needs UnityEngine.Random from the engine stand-in.
public static partial class ListHelper
{
    /// <summary>
    /// A random item, or the default value for an empty list.
    /// </summary>
    public static T GetRandom<T>(this List<T> list)
    {
        return list.Count > 0 ? list[Random.Range(0, list.Count)] : default(T);
    }
}

using UnityEngine;

// Needs UnityEngine.Random from the engine stand-in.
public static partial class MathHelper
{
    /// <summary>
    /// 1 or -1 with even chances.
    /// </summary>
    public static float OneOrMinusOne()
    {
        return Random.value < 0.5f ? -1f : 1f;
    }
}

using UnityEngine;

/// <summary>
/// Geometry and number helpers, and the Vector3 SetX/SetY/SetZ extensions.
/// </summary>
public static class MathHelper
{
    /// <summary>
    /// Where the line through a1 and a2 crosses the line through b1 and b2; both lines run on past
    /// their points. Parallel lines have no crossing and give a1.
    /// </summary>
    public static Vector2 GetLineIntersection(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
    {
        Vector2 a = a2 - a1;
        Vector2 b = b2 - b1;
        float denominator = a.x * b.y - a.y * b.x;

        if (Mathf.Abs(denominator) < 1e-6f)
        {
            return a1;
        }

        Vector2 offset = b1 - a1;
        float t = (offset.x * b.y - offset.y * b.x) / denominator;
        return a1 + a * t;
    }

    /// <summary>
    /// Lerps between two angles in radians the short way round, e.g. from 350° to 10° through 0°.
    /// t is clamped to 0..1.
    /// </summary>
    public static float LerpRadians(float from, float to, float t)
    {
        const float fullTurn = Mathf.PI * 2f;
        float delta = Mathf.Repeat(to - from + Mathf.PI, fullTurn) - Mathf.PI;
        return from + delta * Mathf.Clamp01(t);
    }

    /// <summary>
    /// The position of value within its period, from 0 up to period: Frac(2.25, 1) is 0.25 and
    /// Frac(-0.25, 1) is 0.75.
    /// </summary>
    public static float Frac(float value, float period)
    {
        return value - Mathf.Floor(value / period) * period;
    }

    public static Vector3 SetX(this Vector3 vector, float x)
    {
        vector.x = x;
        return vector;
    }

    public static Vector3 SetY(this Vector3 vector, float y)
    {
        vector.y = y;
        return vector;
    }

    public static Vector3 SetZ(this Vector3 vector, float z)
    {
        vector.z = z;
        return vector;
    }

    /// <summary>
    /// 1 or -1 with even chances.
    /// </summary>
    public static float OneOrMinusOne()
    {
        return Random.value < 0.5f ? -1f : 1f;
    }
}

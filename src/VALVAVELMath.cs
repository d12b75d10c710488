using UnityEngine;

public static class VALVAVELMath
{
    /// <summary>
    /// Whichever value is further from zero, with its sign.
    /// </summary>
    public static float MaxMagnitude(float a, float b)
    {
        return Mathf.Abs(a) >= Mathf.Abs(b) ? a : b;
    }

    /// <summary>
    /// The step response of a damped spring: 0 at t = 0, overshooting and settling at 1.
    /// frequency is in cycles per second, damping the decay rate per second.
    /// </summary>
    public static float DampedHarmonicOscillator(float frequency, float damping, float t)
    {
        return 1f - Mathf.Exp(-damping * t) * Mathf.Cos(2f * Mathf.PI * frequency * t);
    }

    /// <summary>
    /// The point where a ray from the rect's centre in the direction of radians leaves the rect.
    /// </summary>
    public static Vector2 RadialPoint(Rect r, float radians)
    {
        Vector2 dir = new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
        float sx = dir.x == 0f ? float.PositiveInfinity : (r.width / 2f) / Mathf.Abs(dir.x);
        float sy = dir.y == 0f ? float.PositiveInfinity : (r.height / 2f) / Mathf.Abs(dir.y);
        return r.center + dir * Mathf.Min(sx, sy);
    }
}

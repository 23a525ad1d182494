// Stand-in for UnityEngine.Random: one seedable generator so runs are repeatable after EngineLoop.Reset.
using System;

namespace UnityEngine;

public static class Random
{
    private static System.Random rng = new System.Random(1);

    public static void InitState(int seed) => rng = new System.Random(seed);

    /// <summary>
    /// NextDouble never returns 1, so value and the float Range never reach their maximum, which
    /// Unity's inclusive versions can.
    /// </summary>
    public static float value => (float)rng.NextDouble();

    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

    public static int Range(int minInclusive, int maxExclusive)
        => maxExclusive > minInclusive ? rng.Next(minInclusive, maxExclusive) : minInclusive;

    public static Vector2 insideUnitCircle
    {
        get
        {
            float angle = value * 2f * Mathf.PI;
            float r = Mathf.Sqrt(value);
            return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
        }
    }
}

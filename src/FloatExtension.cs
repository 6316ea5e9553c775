/*
 * Two floats count as equal only when they differ by strictly less than diff.
 */
using UnityEngine;

public static class FloatExtension {
    public static bool AlmostEquals(this float value, float target, float diff)
    {
        return Mathf.Abs(value - target) < diff;
    }
}

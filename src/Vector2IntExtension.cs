/*
 * Signed-angle and axis-snapping helpers for integer vectors.
 */
using UnityEngine;
public static class Vector2IntExtension {
    /// <summary>
    /// Negates Vector2.Angle by the cross product's sign, so (1,0) to (0,1) gives -90; a zero cross
    /// product counts as positive.
    /// </summary>
    public static float Angle(this Vector2Int a, Vector2Int b)
    {
        var sign = Mathf.Sign(a.x * b.y - a.y * b.x);
        return -Vector2.Angle(a, b) * sign;
    }

    /// <summary>
    /// Any nonzero x snaps the vector to (±1, 0) and drops y; with x zero it is returned unchanged,
    /// so (0,5) stays (0,5).
    /// </summary>
    public static Vector2Int CoordinateNormalized(this Vector2Int vec)
    {
        if (vec.x > 0)
        {
            vec.x = 1;
            vec.y = 0;
        }
        else if (vec.x < 0)
        {
            vec.x = -1;
            vec.y = 0;
        }
        return vec;
    }
}

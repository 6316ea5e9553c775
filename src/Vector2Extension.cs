/*
 * Rotates a 2D vector counterclockwise by degrees; (1,0) rotated by 90 gives (0,1) up to float
 * error.
 */
using UnityEngine;

public static class Vector2Extension
{
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        float radians = degrees * Mathf.Deg2Rad;
        float sin = Mathf.Sin(radians);
        float cos = Mathf.Cos(radians);

        float x = v.x;
        float y = v.y;
        return new Vector2(cos * x - sin * y, sin * x + cos * y);
    }

}

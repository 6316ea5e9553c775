/*
 * Intersects two integer rectangles, returning a zero rectangle at the origin when they do not
 * overlap.
 */
using UnityEngine;

public static class RectIntExtension
{
    public static RectInt Intersected(this RectInt a, RectInt b)
    {
        // Despite the names, max holds the lower-left corner and min the upper-right: (0,0,4,4)
        // with (2,1,5,5) gives size (2,3) at (2,1).
        Vector2Int max = new Vector2Int(Mathf.Max(a.min.x, b.min.x), Mathf.Max(a.min.y, b.min.y));
        Vector2Int min = new Vector2Int(Mathf.Min(a.max.x, b.max.x), Mathf.Min(a.max.y, b.max.y));

        if(max.x > min.x || max.y > min.y)
        {
            return new RectInt(Vector2Int.zero, Vector2Int.zero);
        }

        return new RectInt(max, min - max);


    }



}

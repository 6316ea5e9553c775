using UnityEngine;

public static class MathUtil
{
    /// <summary>
    /// The rectangle spanned by two cells in any order: its position is the smaller corner and its
    /// size the distance between them, so the end cell itself is not counted (callers add one).
    /// </summary>
    public static RectInt GetRectInt(Vector2Int a, Vector2Int b)
    {
        Vector2Int min = new Vector2Int(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
        Vector2Int size = new Vector2Int(Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y));
        return new RectInt(min, size);
    }
}

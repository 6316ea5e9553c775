/*
 * Holds a grid-coordinate position, starting at (0, 0), that any code can read or set.
 */
using UnityEngine;

public class OtherOccupier : MonoBehaviour
{
    private Vector2Int m_Position = new Vector2Int(0, 0);

    public Vector2Int Position
    {
        get { return m_Position; }
        set { m_Position = value; }
    }
}

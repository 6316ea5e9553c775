using UnityEngine;

// A palette item represents a portion to be put in the game.
public class PaletteItem
{
  protected Vector2Int m_Anchor = Vector2Int.zero;
  protected Vector2Int m_Size = Vector2Int.one;

  // The offset from block's position (lower-left most corner) to our pivot.
  // We place the blocks according to our pivot.
  public Vector2Int Anchor => m_Anchor;

  /// <summary>
  /// Defaults to a single 1 by 1 cell anchored at its own corner.
  /// </summary>
  public Vector2Int Size => m_Size;
}

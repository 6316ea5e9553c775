/*
 * Drives a projector that draws a rectangular brush: size maps to orthographic half-height and
 * width/height aspect, e.g. (4, 2) gives orthographicSize 1 and aspectRatio 2, and the center maps
 * x to x and y to z at height 3.
 */
using UnityEngine;

public class BrushQuad : MonoBehaviour
{
  [SerializeField]
  private Projector m_Projector;
  private Vector2 m_Size;
  private Vector2 m_Center;

  public void SetSize(Vector2 size)
  {
    m_Size = size;
    float orthGraphicSize = size.y * 0.5f;
    float aspectRatio = size.x / size.y;
    m_Projector.orthographicSize = orthGraphicSize;
    m_Projector.aspectRatio = aspectRatio;
  }

  public void SetCenter(Vector2 center)
  {
    m_Center = center;
    m_Projector.transform.localPosition =
        new Vector3(center.x, 3f, center.y);
  }

  public void SetColor(Color color) { m_Projector.material.color = color; }

  public void Toggle(bool set) { m_Projector.enabled = set; }
}

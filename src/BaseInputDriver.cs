/*
 * Supplies a default input driver for a PlayerController: it reads no direction, and DoAction
 * forwards only non-zero directions to the controller's Move.
 */
using UnityEngine;

public class BaseInputDriver : MonoBehaviour
{
  protected PlayerController m_Controller;

  public bool IsInitialized { get; protected set; }
  public PlayerController Controller { get { return m_Controller; } }

  public virtual Vector2Int GetInputDirection()
  {
    return Vector2Int.zero;
  }

  public virtual void DoAction(Vector2Int aDirection)
  {
    if (aDirection != Vector2Int.zero)
      m_Controller.Move(aDirection);
  }
}

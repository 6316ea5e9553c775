/*
 * Shows a shadow-ghost trail while the player is sped up. A speed change above 1.005 enables the
 * ShadowGhostEffect, any other change disables it, and the effect is advanced on each controller
 * update.
 */
using UnityEngine;

public class EffectOnSpeedUp : MonoBehaviour
{
  [SerializeField] private GameObject m_ShadowGhostPrefab;

  private PlayerController m_PlayerController;
  private ShadowGhostEffect m_ShadowGhostEffect = new ShadowGhostEffect();

  void Awake()
  {
    m_PlayerController = GetComponent<PlayerController>();
  }

  void Start()
  {
    // Init runs in Start, after Awake has fetched the controller.
    m_ShadowGhostEffect.Init(m_PlayerController, m_ShadowGhostPrefab);

    m_PlayerController.OnUpdate += onUpdate;
    m_PlayerController.OnPlayerSpeedChanged += handleOnPlayerSpeedChanged;
  }

  private void handleOnPlayerSpeedChanged(float oldSpeed, float newSpeed)
  {
    if (newSpeed > 1.005f)
    {
      m_ShadowGhostEffect.Enable(0.03f, 2.5f);
    }
    else
    {
      m_ShadowGhostEffect.Disable();
    }
  }

  private void onUpdate(float timeStep)
  {
    m_ShadowGhostEffect.UpdateEffect(timeStep);
  }
}

/*
 * Makes the player's mesh flicker while invincible. Entering Invincible spawns a particle effect
 * and starts a timer that bounces between 0 and 1 on each controller update. The mesh color is
 * lerped from the player color toward white by that timer. Any other status stops the flicker and
 * restores the player color.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerController))]
public class EffectOnInvincible : MonoBehaviour
{
  [SerializeField] private InvincibleEffect m_ParticleEffect;
  private float m_FlickingSpeed = 10f;
  private Color m_FlickringColor = Color.white;
  private PlayerController m_PlayerController;
  private bool m_IsFlickring = false;
  private float m_FlickringTimer = 0f;
  private float m_FlickingSpeedMultiplier = 0f;
  private bool m_IsSpawnPlayer = false;

  void Awake()
  {
    m_PlayerController = GetComponent<PlayerController>();
  }

  void Start()
  {
    m_PlayerController.OnUpdate += onUpdate;
    m_PlayerController.OnStatusChanged += handleOnStatusChanged;
  }

  private void handleOnStatusChanged(Status oldStatus, Status newStatus)
  {
    m_IsSpawnPlayer = false;

    if (newStatus is Invincible)
    {
      m_FlickringTimer = 0f;
      m_FlickingSpeedMultiplier = m_FlickingSpeed;
      m_IsFlickring = true;

      // The effect's DestroyDelay is the controller's StatusTimer plus one second, set before the
      // effect is instantiated.
      m_ParticleEffect.DestroyDelay = m_PlayerController.StatusTimer + 1.0f;

      var particle = Instantiate(m_ParticleEffect, m_PlayerController.transform.position, Quaternion.identity);
      particle.Play(0, m_PlayerController);
    }
    else
    {
      m_IsFlickring = false;
      m_PlayerController.MeshColor = m_PlayerController.PlayerColor;
    }
  }

  private void onUpdate(float timeStep)
  {
    if (m_IsFlickring)
    {
      // At speed 10 the timer goes from 0 to 1 in about 0.1 s of time steps and back in another
      // 0.1 s, so one full flash takes about 0.2 s.
      m_FlickringTimer += (m_FlickingSpeedMultiplier * timeStep);
      if (m_FlickingSpeedMultiplier > 0)
      {
        if (m_FlickringTimer > 1f)
        {
          m_FlickingSpeedMultiplier = -m_FlickingSpeedMultiplier;
          m_FlickringTimer = 1f;
        }
      }
      else
      {
        if (m_FlickringTimer < 0f)
        {
          m_FlickingSpeedMultiplier = -m_FlickingSpeedMultiplier;
          m_FlickringTimer = 0f;

          var gameUpdater = GameUpdater.Instance;
          // After game over, flickering stops only at the bottom of a cycle, where the timer is 0
          // and the color equals the player color.
          if (gameUpdater != null && gameUpdater.GameState == InGameState.GameOver)
          {
            m_IsFlickring = false;
          }
        }
      }
      m_PlayerController.MeshColor = Color.Lerp(m_PlayerController.PlayerColor, m_FlickringColor, m_FlickringTimer);
    }
  }
}

/*
 * When the controller's status turns to Dead, hides the player's mesh and spawns a death particle
 * effect at the player's position, passing the controller to its Play call.
 */
using UnityEngine;

public class EffectOnDead : MonoBehaviour
{
    [SerializeField] private DeathEffect m_ParticleEffect;
    private PlayerController m_PlayerController;
    void Awake()
    {
        m_PlayerController = GetComponent<PlayerController>();
    }

    void Start()
    {
        m_PlayerController.OnStatusChanged += handleOnStatusChanged;
    }

    private void handleOnStatusChanged(Status oldStatus, Status newStatus)
    {
        if (newStatus is Dead)
        {
            m_PlayerController.MainMeshRenderer.enabled = false;
            Instantiate(m_ParticleEffect, m_PlayerController.transform.position, Quaternion.identity).Play(0, m_PlayerController);
        }
    }
}

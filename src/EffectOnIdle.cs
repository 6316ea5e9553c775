/*
 * Hides the player's mesh whenever the controller's status changes to Idle; other statuses leave
 * the mesh as it is.
 */
using UnityEngine;

public class EffectOnIdle : MonoBehaviour
{
   private PlayerController m_PlayerController;

   void Awake()
   {
     m_PlayerController = GetComponent<PlayerController>();
     m_PlayerController.OnStatusChanged += handleOnStatusChanged;
   }

   void handleOnStatusChanged(Status oldStatus, Status newStatus)
   {
     if (newStatus is Idle)
     {
        m_PlayerController.MainMeshRenderer.enabled = false;
     }
   }
}

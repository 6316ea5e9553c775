/*
 * Animates one password digit selector: a positive direction fires Down, a negative one fires Up,
 * and zero fires neither. A sound plays on every change.
 */
using UnityEngine;
using UnityEngine.UI;

public class PasswordUI : MonoBehaviour
{
   #region Serialized Field
   [SerializeField]
   Animator m_Animator;
   [SerializeField]
   ConfigSelector m_Selector;
#endregion

#region Public Method
   public void OnValueChange (int value)
   {
      if (m_Selector.Direction > 0)
      {
         m_Animator.SetTrigger("Down");
      }
      else if (m_Selector.Direction < 0)
      {
         m_Animator.SetTrigger("Up");
      }

      AudioManager.Play2dSound("AddPoint1");
   }
#endregion
}

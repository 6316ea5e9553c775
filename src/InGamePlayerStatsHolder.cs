/*
 * Counts one player's deaths and kills from the controller's callbacks; it subscribes in OnEnable
 * and unsubscribes in OnDisable, so events that happen while disabled are not counted.
 */
using UnityEngine;

public class InGamePlayerStatsHolder : MonoBehaviour
{
  [SerializeField] private PlayerController m_PlayerController;

  public int DeathCount { get; private set; }
  public int KillCount { get; private set; }

  void OnEnable()
  {
    m_PlayerController.OnPlayerDieCallback += handleOnPlayerDie;
    m_PlayerController.OnPlayerKillCallback += handleOnPlayerKill;
  }

  private void OnDisable()
  {
    m_PlayerController.OnPlayerDieCallback -= handleOnPlayerDie;
    m_PlayerController.OnPlayerKillCallback -= handleOnPlayerKill;
  }

  private void handleOnPlayerDie()
  {
    ++DeathCount;
  }

  private void handleOnPlayerKill(int victim ,System.Type weaponType)
  {
    // The victim and weapon arguments are ignored; every kill adds one.
    ++KillCount;
  }
}

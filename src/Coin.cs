/*
 * Coin item: using it plays a sound at a random pitch from 0.8 to 1.2, adds m_CoinValue both to
 * the player's coin count and to persistent currency, then reports to the manager. A spawned
 * instance runs two tweens at once, a 2.5 s grow from zero scale and a 1 s bounce dropping from 3
 * units above its target.
 */
using UnityEngine;

public class Coin : Item
{
  [SerializeField]
  private int m_CoinValue = 5;

  public override int Identity => 6;

  public int CoinValue { get => m_CoinValue; set => m_CoinValue = value; }

  protected override void execute(int _playerIndex)
  {
    AudioManager.Play3dSoundAtCamera("CoinEaten0",
                                     Random.Range(0.8f, 1.2f), queue: false);
    MapManager.GetPlayer(_playerIndex).CoinCount += m_CoinValue;
    // Add currency.
    PlayerPersistentData.PlayerProgress.Instance.Currency += m_CoinValue;
    m_Manager.OnItemUsed(Identity);
  }
  public override void OnInstanceSpawned(GameObject itemInstance)
  {
    AudioManager.Play3dSoundAtCameraWithRefPoint(
        "Coin0", itemInstance.transform.position,
        Random.Range(0.8f, 1.2f), queue: false);
    // The resting position sits 0.2 above the spawn point.
    Vector3 targetPos = itemInstance.transform.position + Vector3.up * 0.2f;
    TweenManager.Instance.Tween(
        EasingFunction.Ease.EaseOutSine, /*time=*/2.5f,
        onUpdate: (progress) => {
          // The instance can be destroyed before a tween ends, so each callback checks it first.
          if (itemInstance != null)
            itemInstance.transform.localScale =
                Vector3.zero * (1 - progress) + Vector3.one * progress;
        },
        onFinish: () => {
          if (itemInstance != null)
            itemInstance.transform.localScale = Vector3.one;
        });
    TweenManager.Instance.Tween(
        EasingFunction.Ease.EaseOutBounce, /*time=*/1f,
        onUpdate: (progress) => {
          if (itemInstance != null)
            itemInstance.transform.position =
                Vector3.LerpUnclamped(targetPos + Vector3.up * 3, targetPos,
                                     progress);
        },
        onFinish: () => {
          if (itemInstance != null)
            itemInstance.transform.position = targetPos;
        });
  }
}

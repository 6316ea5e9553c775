/*
 * Base for items that unlock content: Init fixes one random pitch and lets the subclass build its
 * locked pool, using the item calls unlockNewStuff and lowers the persistent count of available
 * unlockables, and a spawned instance gets the same grow-and-bounce entrance as a coin.
 */
using UnityEngine;

public abstract class UnlockableItem : Item
{
  private float m_pitch = 1f;

  // Item specific
  public abstract bool HasLockedUnlockable { get; }

  public override int Identity => 7;

  protected abstract void prepareUnlockables();
  protected abstract void unlockNewStuff();

  public override void Init(ItemManager manager)
  {
    base.Init(manager);
    // The pitch is chosen once per Init, from 0.8 to 1.2, so every spawn of this item sounds the
    // same.
    m_pitch = Random.Range(0.8f, 1.2f);
    prepareUnlockables();
  }
  protected override void execute(int _playerIndex)
  {
    unlockNewStuff();
    PlayerPersistentData.PlayerProgress.Instance.AvailableUnlockableCount -=
        1;
    m_Manager.OnItemUsed(Identity);
  }
  public override void OnInstanceSpawned(GameObject itemInstance)
  {
    AudioManager.Play3dSoundAtCameraWithRefPoint(
        "Coin0", itemInstance.transform.position,
        m_pitch, queue: false);
    // The bounce starts 3 units above and settles 0.2 above the spawn point over 1 s.
    Vector3 targetPos = itemInstance.transform.position + Vector3.up * 0.2f;
    TweenManager.Instance.Tween(
        EasingFunction.Ease.EaseOutSine, /*time=*/2.5f,
        onUpdate: (progress) => {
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

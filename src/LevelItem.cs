/*
 * Unlockable item that grants built-in levels the player has not unlocked yet, easiest first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

public class LevelItem : UnlockableItem
{
  [System.Serializable]
  public class UnlockLevelEvent : UnityEvent<string>
  {
  }
  private List<Level> m_LockedLevels;
  // Item specific
  public UnlockLevelEvent OnUnlockNewLevel;
  public override bool HasLockedUnlockable => m_LockedLevels.Count > 0;

  protected override void prepareUnlockables()
  {
    Dictionary<string, bool> unlockedLevels =
        PlayerPersistentData.PlayerProgress.Instance.GetCopyOfUnlockLevels();
    m_LockedLevels =
        LevelDataManager.AllBuiltInLevels
            .Where(lvl => !unlockedLevels.ContainsKey(lvl.Key))
            .Select(lvl => LevelDataManager.AllLevels[lvl.Value])
            .ToList();
    // Shuffling before the stable OrderBy keeps levels sorted by difficulty while randomizing the
    // order among equal difficulties.
    m_LockedLevels = m_LockedLevels.Shuffle().ToList();
    m_LockedLevels =
        m_LockedLevels.OrderBy(lvl => lvl.Settings.Difficulty).ToList();
  }

  /// <summary>
  /// Expects HasLockedUnlockable to be true; on an empty list the read at index 0 throws.
  /// </summary>
  protected override void unlockNewStuff()
  {
    // Unlock first level.
    Level lvl = m_LockedLevels[0];
    m_LockedLevels.RemoveAt(0);
    // The level is saved to persistent progress before listeners hear of it by its raw name.
    PlayerPersistentData.PlayerProgress.Instance.UnlockLevel(lvl.RawLevelName);
    OnUnlockNewLevel.Invoke(lvl.RawLevelName);
  }
}

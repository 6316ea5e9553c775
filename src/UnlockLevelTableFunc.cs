/*
 * Unlocks, in the player's persistent progress, every level named in the assigned filter asset.
 */
using UnityEngine;

public class UnlockLevelTableFunc : MonoBehaviour
{
    [SerializeField]
    private BuiltInLevelsFilter m_LevelsToUnlock;

    public void Execute()
    {
        foreach(var levelName in m_LevelsToUnlock.Table)
        {
            PlayerPersistentData.PlayerProgress.Instance.UnlockLevel(levelName);
        }
    }
}

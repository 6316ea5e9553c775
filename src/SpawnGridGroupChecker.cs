/*
 * Lazily created singleton that decides whether a grid group may be used for a spawn type. It uses
 * the per-type sets given by SetSpawnIndex.
 */
using System.Collections.Generic;

public class SpawnGridGroupChecker
{
    private bool isSpawnIndexSet;

    public HashSet<int>[] spawnIndexes;

    private static SpawnGridGroupChecker s_Instance;

    public static SpawnGridGroupChecker Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new SpawnGridGroupChecker();
            }
            return s_Instance;
        }
    }

    public bool IsSpawnable(SpawnType type, int gridGroup)
    {
        // Only types up to FFA with a set present are checked. A set containing -1 allows every
        // group; anything unchecked is allowed.
        if (type <= SpawnType.FFA && isSpawnIndexSet && (int)type < spawnIndexes.Length)
        {
            HashSet<int> list = spawnIndexes[(int)type];

            if (!list.Contains(-1) && !list.Contains(gridGroup))
            {
                return false;
            }
        }
        return true;
    }

    public void SetSpawnIndex(HashSet<int>[] indexes)
    {
        spawnIndexes = indexes;
        // A null array marks the checker as unset, so every group is allowed.
        isSpawnIndexSet = spawnIndexes != null;
    }
}

/*
 * Spawns normal items on an interval, choosing each one by weight among the manager's enabled
 * items. When the level initialises, its settings replace the default interval and caps. The
 * weight total is summed when the item manager finishes init, and the manager's update event
 * drives the timer.
 */
using UnityEngine;

public class NormalItemSpawner : MonoBehaviour
{
    [SerializeField] private ItemManager m_ItemManager = null;
    private float m_ItemSpawnInterval = 4f;
    private int m_MaxOnFieldItemCount = 4;
    private int m_NumOfItemPerSpawn = 1;
    private float m_SpawnItemTimer = 0;
    private float m_TotalProbability = 0f;
    /// <summary>
    /// -1 means no limit on the total number spawned.
    /// </summary>
    private int m_MaxSpawnedItemCount = -1;

    private void OnEnable()
    {
            MatchManager.Instance.OnInitCurrentLevel += handleOnCurrentLevelInit;
            m_ItemManager.OnInitComplete += handleOnItemManagerInitComplete;
            m_ItemManager.OnUpdate += _Update;
        
    }

    private void OnDisable()
    {
            MatchManager.Instance.OnInitCurrentLevel -= handleOnCurrentLevelInit;
            m_ItemManager.OnInitComplete -= handleOnItemManagerInitComplete;
            m_ItemManager.OnUpdate -= _Update;
        
    }
    //Callbacks
    private void handleOnCurrentLevelInit(Level lvl)
    {
        m_ItemSpawnInterval = lvl.Settings.ItemSpawnInterval;
        m_MaxOnFieldItemCount = lvl.Settings.MaxOnFieldItemCount;
        m_NumOfItemPerSpawn = lvl.Settings.NumOfItemPerSpawn;
        m_MaxSpawnedItemCount = lvl.Settings.MaxSpawnedItemCount;
    }
    private void handleOnItemManagerInitComplete()
    {
        m_TotalProbability = 0f;
        foreach (ItemType item in m_ItemManager.EnabledItems)
        {
            m_TotalProbability += item.Probability;
        }
    }

    //Methods
    private void _Update(float timeStep)
    {
        // Both caps return before the timer advances, so time spent at a cap does not count toward
        // the next spawn.
        if (m_MaxSpawnedItemCount >= 0 && (m_ItemManager.SpawnedItemCount >= m_MaxSpawnedItemCount))
        {
            return;
        }
        if (m_ItemManager.OnFieldItemTotalCount >= m_MaxOnFieldItemCount)
        {
            return;
        }
        m_SpawnItemTimer += timeStep;
        if (m_SpawnItemTimer > m_ItemSpawnInterval)
        {
            m_SpawnItemTimer = 0;
            // The on-field cap is checked only before the batch. With a cap of 4, 3 items on the
            // field and 2 per spawn, the field can reach 5.
            for (int i = 0; i < m_NumOfItemPerSpawn; i++)
            {
                spawnRandomItem();
            }
        }
    }
    private void spawnRandomItem()
    {
        // Draws from 0 to the weight total and subtracts weights until it reaches zero; weights 2
        // and 3 with a draw of 4 pick the second item.
        float randomIndex = UnityEngine.Random.Range(0f, m_TotalProbability);
        int idx = -1;
        int tempIdx = 0;
        if (m_ItemManager.EnabledItems.Count > 0)
        {
            foreach (ItemType item in m_ItemManager.EnabledItems)
            {
                randomIndex -= item.Probability;
                // idx tracks the last item visited, so a draw the loop does not use up still lands
                // on the last enabled item.
                idx = tempIdx;
                if (randomIndex <= 0f)
                {
                    break;
                }
                tempIdx++;
            }
        }
        else return;

        m_ItemManager.SpawnNormalItem(m_ItemManager.EnabledItems[idx]);
    }
}

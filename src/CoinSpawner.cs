/*
 * Spawns coins on a jittered timer that runs off the item manager's update event. When the timer
 * runs out it rolls a chance, and on success it picks a coin by weight and asks the manager to
 * spawn it. Coin weights are summed when the manager finishes init. Each spawn reported back
 * through the coin event counts toward a cap.
 */
using UnityEngine;

public class CoinSpawner : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private bool m_WillSpawnCoin = true;
    [SerializeField] private float m_SpawnCoinTime = 1f;
    [SerializeField, Range(0f, 1f)] private float m_SpawnCoinProb = 0.03f;    
    [SerializeField] private int m_MaximumSpawnCoin = 3;

    [SerializeField] private ItemManager m_ItemManager = null;

    /// <summary>
    /// With the default base of 1 second this ranges from -2 to 4, so a negative result makes the
    /// next update roll again at once.
    /// </summary>
    private float RndSpawnCoinTime { get { return m_SpawnCoinTime + Random.Range(-3.0f, 3.0f); } }
    private float m_SpawnCoinTimer = 0f;
    private float m_TotalProbability = 0f;
    private int m_SpawnedCoinCount = 0;

    #region Callbacks
    private void OnEnable()
    {
        m_ItemManager.OnInitComplete += handleOnInitComplete;
        m_ItemManager.OnCoinSpawned += handleOnCoinSpawned;
        m_ItemManager.OnUpdate += _Update;
    }

    private void OnDisable()
    {
        m_ItemManager.OnInitComplete -= handleOnInitComplete;
        m_ItemManager.OnCoinSpawned -= handleOnCoinSpawned;
        m_ItemManager.OnUpdate -= _Update;
    }

    private void handleOnInitComplete()
    {
        foreach (ItemType item in m_ItemManager.Coins)
        {
            float prob = item.Probability;
            if (prob >= 0) m_TotalProbability += item.Probability;
        }
    }

    private void handleOnCoinSpawned(ItemType type)
    {
        // This count is only ever incremented, so the cap limits coins spawned over this
        // component's life, not coins currently on the field.
        m_SpawnedCoinCount++;
    }
    #endregion

    private void _Update(float timeStep)
    {
        if (!m_WillSpawnCoin) return;
        if (m_SpawnedCoinCount >= m_MaximumSpawnCoin) return;

        if (m_SpawnCoinTimer < 0)
        {
            m_SpawnCoinTimer = RndSpawnCoinTime;
            if (Random.Range(0f, 1f) < m_SpawnCoinProb)
            {
                spawnRandomCoin();
            }
        }
        else m_SpawnCoinTimer -= timeStep;
    }

    private void spawnRandomCoin()
    {
        // Cumulative pick over the non-negative weights. With weights 1 and 2 and a draw of 1.5,
        // the running sum passes 1 and then reaches 3, so the second coin is chosen.
        float randomIndex = Random.Range(0f, m_TotalProbability - 0.01f);
        float tempIndex = 0f;

        if (m_ItemManager.Coins.Count > 0)
        {
            ItemType itemType = null;
            foreach (ItemType item in m_ItemManager.Coins)
            {
                float prob = item.Probability;
                if (prob < 0) continue;
                tempIndex += prob;
                if (tempIndex >= randomIndex)
                {
                    itemType = item;
                    break;
                }
            }

            if (itemType == null)
            {
                itemType = m_ItemManager.Coins[m_ItemManager.Coins.Count - 1];
            }

            m_ItemManager.SpawnCoin(itemType);
        }
        else return;
    }
}

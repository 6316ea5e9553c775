/*
 * Spawns at most one unlockable per item-manager init, after a random delay, and only when the
 * player still has unlockables available. Online matches skip it entirely. The weighted draw is
 * made once at init and used when the timer fires, and the manager's update event drives the
 * timer.
 */
using UnityEngine;
using System;

public class UnlockableSpawner : MonoBehaviour
{
    [SerializeField] private ItemManager m_ItemManager;

    private float m_SpawnItemTime;

    private float m_SpawnItemTimer = 0;
    private float m_TotalProbability = 0f;

    private bool m_WillSpawnUnlockable = false;
    private float m_randomIndex;

    void OnEnable()
    {
        // Online matches never subscribe. OnDisable repeats the same check before unsubscribing.
        if (MatchManager.Instance.IsOnlineMatch) return;
        m_ItemManager.OnInitComplete += handleOnInitComplete;
        m_ItemManager.OnUpdate += _Update;
    }

    void OnDisable()
    {
        if (MatchManager.Instance.IsOnlineMatch) return;
        m_ItemManager.OnInitComplete -= handleOnInitComplete;
        m_ItemManager.OnUpdate -= _Update;
    }

    //Callback
    private void handleOnInitComplete()
    {
        // The delay is between 5 and 12.5 seconds, fixed at init.
        m_SpawnItemTime = UnityEngine.Random.Range(5f, 12.5f);
        m_TotalProbability = 0f;
        foreach (ItemType item in m_ItemManager.Unlockables)
        {
            m_TotalProbability += item.Probability;
        }
        // The draw follows the sum, so it spans the weights of this match's unlockables.
        m_randomIndex = UnityEngine.Random.Range(1f, m_TotalProbability);

        if (PlayerPersistentData.PlayerProgress.Instance.AvailableUnlockableCount > 0)        
        {
            m_WillSpawnUnlockable = true;
        }
    }

    //method
    private void _Update(float timeStep)
    {
        if (m_WillSpawnUnlockable)
        {
            m_SpawnItemTimer += timeStep;
            if (m_SpawnItemTimer > m_SpawnItemTime)
            {
                m_SpawnItemTimer = 0;
                // Clearing the flag makes this the only spawn until the next init.
                m_WillSpawnUnlockable = false;
                spawnRandomItem(m_randomIndex);
            }
        }
    }
    
    private void spawnRandomItem(float randomIndex)
    {
        Debug.Log("Spawn Unlockable");

        int idx = -1;
        int tempIdx = 0;
        if (m_ItemManager.Unlockables.Count > 0)
        {
            foreach (ItemType item in m_ItemManager.Unlockables)
            {
                // Subtraction pick: with weights 1 and 4 and a draw of 3, the value drops to 2 and
                // then below zero, so the second item is chosen. A draw left over lands on the
                // last item.
                randomIndex -= item.Probability;
                idx = tempIdx;
                if (randomIndex <= 0f)
                {
                    break;
                }
                tempIdx++;
            }
        }
        else return;

        m_ItemManager.SpawnUnlockable(m_ItemManager.Unlockables[idx]);
    }
}

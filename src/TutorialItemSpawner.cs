/*
 * Spawns tutorial items on a timer, driven by ItemManager's OnUpdate callback rather than Unity's
 * Update. Each enabled item slot accumulates its own timer and, once past m_SpawnItemTime, tries
 * to spawn into a fixed grid group. A success parks the timer at -1 until OnItemUsed resets it to
 * 0. A failed spawn restarts the countdown.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialItemSpawner : MonoBehaviour
{
    [SerializeField]
    private ItemManager m_ItemManager;

    [Header("Settings")]
    [SerializeField]
    private float m_SpawnItemTime = 2f;
    /// <summary>
    /// Indexed in parallel with m_ItemManager.EnabledItems, so this list and the timers need at
    /// least as many entries as there are enabled items.
    /// </summary>
    private List<int> m_ItemSpawnGridGroup = new List<int>() { 7, 9, 10, 11, 8 };
    /// <summary>
    /// One timer per item slot; a negative value means that slot's item is on the map and the timer
    /// is paused.
    /// </summary>
    private List<float> m_SpawnItemTimers = new List<float>() { 0f, 0f, 0f, 0f, 0f };

    private int level;

    public void SetLevel(int aLevel)
    {
        level = aLevel;
    }

    private void OnEnable()
    {
        m_ItemManager.OnInitComplete += handleOnInitComplete;
        m_ItemManager.OnUpdate += _Update;
        m_ItemManager.OnItemUsedCallback += OnItemUsed;
    }

    private void OnDisable()
    {
        m_ItemManager.OnInitComplete -= handleOnInitComplete;
        m_ItemManager.OnUpdate -= _Update;
        m_ItemManager.OnItemUsedCallback -= OnItemUsed;
    }

    private void handleOnInitComplete()
    {

    }

    private void _Update(float timeStep)
    {
        // Spawning only runs from tutorial level 2 up, so SetLevel must be called before updates
        // arrive.
        if(level < 2)
        {
            return;
        }

        for (int i = 0; i < m_ItemManager.EnabledItems.Count; i++)
        {
            if (m_SpawnItemTimers[i] < 0)
            {
                continue;
            }

            m_SpawnItemTimers[i] += timeStep;

            // Example: with the default 2 s and a timeStep of 0.5, the timer reaches 2.0 on the
            // fourth tick, which is not greater than 2, so the spawn happens on the fifth tick at
            // 2.5.
            if (m_SpawnItemTimers[i] > m_SpawnItemTime)
            {
                if(m_ItemManager.SpawnTutorialItem(m_ItemManager.EnabledItems[i], m_ItemSpawnGridGroup[i]))
                {
                    // -1 pauses this slot; the negative check above skips it until OnItemUsed
                    // restarts it.
                    m_SpawnItemTimers[i] = -1;
                }
                else
                {
                    m_SpawnItemTimers[i] = 0;
                }
            }
        }
    }

    private void OnItemUsed(int identity)
    {
        // The identity is used directly as the slot index. Identity 2 never restarts its timer, so
        // once its item has spawned that slot stays paused.
        if(identity != 2)
        {
            m_SpawnItemTimers[identity] = 0;
        }
    }
}

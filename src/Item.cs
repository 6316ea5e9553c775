/*
 * Base class for pickups. Each item type keeps a pool of inactive scene instances of its prefab,
 * plays a pop-in tween and sound when told an instance spawned, and spawns an effect on the player
 * who eats it. Executing an item runs its subclass effect. Init must set the manager before
 * GetInstance is used, because new instances are parented under it.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Item : MonoBehaviour
{
    [Header("Prefab")]
    public GameObject Instance;

    [SerializeField] protected Effect m_EatenEffectPrefab = null;

    private List<GameObject> m_InstancePool = new List<GameObject>();
    protected ItemManager m_Manager = null;

    private const int c_InitialInstanceCount = 5;
    public abstract int Identity { get; }

    protected abstract void execute(int playerIndex);
    public void Execute(int playerIndex)
    {
        // The player is told about the pickup before the subclass effect runs.
        MapManager.GetPlayer(playerIndex).OnPlayerEatItem(this);
        execute(playerIndex);
    }

    //Callbacks
    public virtual void Init(ItemManager manager)
    {
        m_Manager = manager;
        // Init replaces the pool, so a second call drops references to the earlier instances
        // without destroying them.
        m_InstancePool = new List<GameObject>();

        for (int i = 0; i < c_InitialInstanceCount; i++)
        {
            GameObject instance = Instantiate(Instance, Vector3.zero, Quaternion.identity, m_Manager.transform);
            instance.SetActive(false);
            m_InstancePool.Add(instance);
        }
    }
    public virtual void _Update(float timeStep) { }

    public virtual void OnInstanceSpawned(GameObject itemInstance)
    {
        AudioManager.Play3dSoundAtCameraWithRefPoint("ItemSpawn0", itemInstance.transform.position);
        // Scales the instance from zero to one over one second. The null checks stop the callbacks
        // touching an instance destroyed mid-tween, and completion sets the scale to exactly one.
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutElastic, 1f, (progress) =>
        {
            if (itemInstance != null)
            {
                itemInstance.transform.localScale = Vector3.zero * (1 - progress) + Vector3.one * (progress);
            }            
        }, () =>
        {
            if (itemInstance != null)
            {
                itemInstance.transform.localScale = Vector3.one;
            }
        });
    }
    public virtual void OnInstanceEaten(GameObject itemInstance, int PlayerIndex) {
        PlayerController player = MapManager.GetPlayer(PlayerIndex);
        if (m_EatenEffectPrefab != null)
        {
            Effect effect = Instantiate(m_EatenEffectPrefab, player.transform.position, Quaternion.identity);
            if (effect != null)
            {
                effect.Play(0f, player);
            }
        }
    }

    //instance pool
    public GameObject GetInstance()
    {
        GameObject instance = null;
        // Scans the whole pool and keeps the last inactive entry. Only when none is free does it
        // grow the pool by one.
        for (int i = 0; i < m_InstancePool.Count; i++)
        {
            GameObject go = m_InstancePool[i];
            if (!go.activeSelf)
            {
                instance = go;
            }
        }
        if (instance == null)
        {
            instance = Instantiate(Instance, Vector3.zero, Quaternion.identity, m_Manager.transform);
            m_InstancePool.Add(instance);
        }
        instance.SetActive(true);
        return instance;
    }

    public void RecycleInstance(GameObject obj)
    {
        obj.SetActive(false);
    }
}

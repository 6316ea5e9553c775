using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps instances of one prefab for reuse: GetObject hands out an idle one, making a new one when
/// none is left, and RecycleObject takes one back.
/// </summary>
public class GameObjectPool
{
    private GameObject m_Prefab;
    private Action<GameObject> m_OnCreate;
    private List<GameObject> m_IdleObjects = new List<GameObject>();

    /// <summary>
    /// initialCount instances are made at once. onCreate runs once for every instance the pool makes,
    /// now or later.
    /// </summary>
    public GameObjectPool(GameObject prefab, int initialCount, Action<GameObject> onCreate = null)
    {
        m_Prefab = prefab;
        m_OnCreate = onCreate;

        for (int i = 0; i < initialCount; i++)
        {
            m_IdleObjects.Add(create());
        }
    }

    /// <summary>
    /// Activates an idle instance and returns its T component.
    /// </summary>
    public T GetObject<T>() where T : Component
    {
        GameObject obj = null;
        // Instances destroyed while idle (with a scene, say) compare equal to null and are dropped.
        while (obj == null && m_IdleObjects.Count > 0)
        {
            obj = m_IdleObjects[m_IdleObjects.Count - 1];
            m_IdleObjects.RemoveAt(m_IdleObjects.Count - 1);
        }

        if (obj == null)
        {
            obj = create();
        }

        obj.SetActive(true);
        return obj.GetComponent<T>();
    }

    /// <summary>
    /// Deactivates the instance and detaches it from its parent until it is handed out again.
    /// </summary>
    public void RecycleObject(GameObject obj)
    {
        obj.SetActive(false);
        obj.transform.SetParent(null);

        if (!m_IdleObjects.Contains(obj))
        {
            m_IdleObjects.Add(obj);
        }
    }

    private GameObject create()
    {
        GameObject obj = UnityEngine.Object.Instantiate(m_Prefab);
        if (m_OnCreate != null)
        {
            m_OnCreate(obj);
        }
        obj.SetActive(false);
        return obj;
    }
}

/*
 * Generic collectable catalog stored as a ScriptableObject asset through ICollectables, holding a
 * serialized list of one collectable type. The base-typed properties build a new list on every
 * read, so edits to what they return never reach the asset. All exposes the stored list itself,
 * and Equipped filters it by IsEquipped while keeping list order.
 */
using UnityEngine;
using System.Collections.Generic;

public class Collectables<T> : ICollectables where T : ICollectable
{
    // field
    [SerializeField] protected List<T> m_CollectableList = new List<T>();

    // properties
    public override List<ICollectable> CollectableList
    {
        get
        {
            var list = new List<ICollectable>();

            foreach (var collectable in m_CollectableList)
            {
                list.Add(collectable);
            }

            return list;
        }
    }

    public override List<ICollectable> EquippedCollectableList
    {
        get
        {
            var list = new List<ICollectable>();

            foreach (var collectable in m_CollectableList)
            {
                if (collectable.IsEquipped == true)
                {
                    list.Add(collectable);
                }
            }

            return list;
        }
    }

    public List<T> All
    {
        get
        {
            // Returns the live list, so changes through it alter the asset's data.
            return m_CollectableList;
        }
        set
        {
            m_CollectableList = value;
        }
    }

    public List<T> Equipped
    {
        get
        {
            var list = new List<T>();

            foreach (var collectable in m_CollectableList)
            {
                if (collectable.IsEquipped == true)
                {
                    list.Add(collectable);
                }
            }

            return list;
        }
    }
}

/*
 * Asset listing item types, with a lazily cached list of their prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemTable", menuName = "GameData/ItemTable")]
public class ItemTable : ScriptableObject
{
    [SerializeField] private List<ItemType> m_ItemTypeTable = null;

    private List<Item> m_Table = null;

    public List<ItemType> ItemTypeTable { get { return m_ItemTypeTable; } }
    public List<Item> Table
    {
        get
        {
            // Built on first access and then cached, so later changes to the type list do not show
            // up in Table.
            if (m_Table == null)
            {
                m_Table = new List<Item>();
                foreach (ItemType type in ItemTypeTable)
                {
                    m_Table.Add(type.ItemPrefab);
                }
            }
            return m_Table;
        }
    }
}

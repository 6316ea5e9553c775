using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grid tiles for level previews, kept per grid type name so a preview can be torn down and rebuilt
/// without instantiating every tile again.
/// </summary>
public class GridPool
{
    private int m_InitialCountPerType;
    private Dictionary<string, GameObjectPool> m_Pools = new Dictionary<string, GameObjectPool>();

    /// <summary>
    /// The first request for a grid type makes initialCountPerType tiles of that type.
    /// </summary>
    public GridPool(int initialCountPerType)
    {
        m_InitialCountPerType = initialCountPerType;
    }

    /// <summary>
    /// Returns an active tile of the type, a child of parent at the local position.
    /// </summary>
    public GameObject GetPooledInstance(string typeName, Vector3 localPosition, Transform parent)
    {
        GridBase grid = getPool(typeName).GetObject<GridBase>();
        grid.transform.SetParent(parent, false);
        grid.transform.localPosition = localPosition;
        grid.transform.localRotation = Quaternion.identity;
        return grid.gameObject;
    }

    /// <summary>
    /// Deactivates the tile and detaches it from its parent, so a loop emptying a root ends.
    /// </summary>
    public void BackToPool(Transform grid)
    {
        getPool(grid.GetComponent<GridBase>().TypeName).RecycleObject(grid.gameObject);
    }

    private GameObjectPool getPool(string typeName)
    {
        GameObjectPool pool;
        if (!m_Pools.TryGetValue(typeName, out pool))
        {
            // The type name is not part of the prefab, so each new tile is told its own.
            GameObject prefab = GridTypeManager.GridTable.GetGridTypeByName(typeName).GridBase.gameObject;
            pool = new GameObjectPool(prefab, m_InitialCountPerType, obj => obj.GetComponent<GridBase>().SetTypeName(typeName));
            m_Pools.Add(typeName, pool);
        }
        return pool;
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grid tiles for level previews, kept per grid type name so a preview can be torn down and rebuilt
/// without instantiating every tile again.
/// </summary>
public class GridPool
{
    private int m_InitialCountPerType;
    private Dictionary<string, List<GameObject>> m_IdleGrids = new Dictionary<string, List<GameObject>>();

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
        List<GameObject> idle = getIdleList(typeName);

        GameObject instance = null;
        // Tiles destroyed while idle compare equal to null and are dropped.
        while (instance == null && idle.Count > 0)
        {
            instance = idle[idle.Count - 1];
            idle.RemoveAt(idle.Count - 1);
        }

        if (instance == null)
        {
            instance = create(typeName);
        }

        instance.transform.SetParent(parent, false);
        instance.transform.localPosition = localPosition;
        instance.transform.localRotation = Quaternion.identity;
        instance.SetActive(true);

        return instance;
    }

    /// <summary>
    /// Deactivates the tile and detaches it from its parent, so a loop emptying a root ends.
    /// </summary>
    public void BackToPool(Transform grid)
    {
        grid.gameObject.SetActive(false);
        grid.SetParent(null);

        List<GameObject> idle = getIdleList(grid.GetComponent<GridBase>().TypeName);
        if (!idle.Contains(grid.gameObject))
        {
            idle.Add(grid.gameObject);
        }
    }

    private List<GameObject> getIdleList(string typeName)
    {
        List<GameObject> idle;
        if (!m_IdleGrids.TryGetValue(typeName, out idle))
        {
            idle = new List<GameObject>();
            m_IdleGrids.Add(typeName, idle);

            for (int i = 0; i < m_InitialCountPerType; i++)
            {
                idle.Add(create(typeName));
            }
        }
        return idle;
    }

    private GameObject create(string typeName)
    {
        GridBase grid = Object.Instantiate(GridTypeManager.GridTable.GetGridTypeByName(typeName).GridBase);
        grid.SetTypeName(typeName);
        grid.gameObject.SetActive(false);
        return grid.gameObject;
    }
}

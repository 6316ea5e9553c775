/*
 * Process-wide holder for the skin list, created lazily on first access through Instance. Skins
 * must be assigned before GetSkin is used.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameCollectables
{
    // singleton
    private static GameCollectables s_Instance;

    // static member
    private List<SkinCollectable> m_SkinList;

    // properties
    public static GameCollectables Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new GameCollectables();
            }

            return s_Instance;
        }
    }

    public static List<SkinCollectable> Skins
    {
        get { return Instance.m_SkinList; }
        set { Instance.m_SkinList = value; }
    }

    // methods
    public static SkinCollectable GetSkin(int skinIndex)
    {
        // Out-of-range indexes log an error and fall back to index 0; for example, -1 or Count
        // both return the first skin.
        if (skinIndex >= Instance.m_SkinList.Count || skinIndex < 0)
        {
            Debug.LogError("Trying to access invalid skin id - " + skinIndex + ", use the first skin instead.");
            skinIndex = 0;
        }

        return Instance.m_SkinList[skinIndex];
    }
}

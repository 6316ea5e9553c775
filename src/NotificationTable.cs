/*
 * Defines notification entries, each naming a localization key, a sound and an icon, kept in an
 * editor-created asset that NotificationSystem turns into a lookup by name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class NotificationData
{
    public string Name;
    public string MessageKey = "";
    [SoundTable] public string AudioClipName = "ShowPanel";
    public float AudioClipPitch = 1.5f;
    public Sprite MessageIconSprite;
}

[CreateAssetMenu(fileName = "NotificationTable", menuName = "GameData/NotificationTable")]
public class NotificationTable : ScriptableObject
{
    [SerializeField] private List<NotificationData> m_NotificationDataTable;

    public Dictionary<string, NotificationData> GetTable()
    {
        // ToDictionary throws on a duplicate or null Name, so every entry needs a unique Name.
        return m_NotificationDataTable.ToDictionary(data => data.Name, data => data);
    }
}

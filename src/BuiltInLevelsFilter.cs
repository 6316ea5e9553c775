/*
 * Asset holding a list of level names, editable in the inspector and read through Table.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BuiltInLevelsFilter", menuName = "GameData/BuiltInLevelsFilter")]
public class BuiltInLevelsFilter : ScriptableObject
{
    [SerializeField]
    private List<string> m_Table;
    public List<string> Table { get { return m_Table; } }
}

/*
 * Asset that holds the parameter definitions shared by every grid type and the list of grid types,
 * with lookups by name. Both lookups scan linearly and return the first match or null.
 * CommonParameters returns a new read-only copy on each read, while Table wraps the live list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

[CreateAssetMenu(fileName = "GridTable", menuName = "GameData/GridTable")]
public class GridTypeTable : ScriptableObject {
	[SerializeField]
	private GridType.GridParameterData[] m_CommonParameters;

	[SerializeField]
	private List<GridType> m_Table;

	public ReadOnlyCollection<GridType.GridParameterData> CommonParameters {
		get { return new List<GridType.GridParameterData>(m_CommonParameters).AsReadOnly(); }
	}

	public ReadOnlyCollection<GridType> Table {
		get {
			return m_Table.AsReadOnly();
		}
	}

	public GridType GetGridTypeByName(string name) {
		foreach (var gridType in Table) {
			if (gridType.Name == name) {
				return gridType;
			}
		}
		return null;
	}

	public GridType.GridParameterData GetCommonParameterData(string paramName) {
		// Loops over the raw array instead of CommonParameters, so no copy is made.
		foreach (var paramData in m_CommonParameters) {
			if (paramName == paramData.ParamName) {
				return paramData;
			}
		}

		return null;
	}
}

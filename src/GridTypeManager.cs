/*
 * Gives static access to the grid type table and to a shared "empty" GridData built on first use,
 * both through the one instance registered by Init. Init must run before any static member is
 * read, since they all go through s_Instance.
 */
using UnityEngine;

public class GridTypeManager : MonoBehaviour 
{
	private static GridTypeManager s_Instance;

	[Header("Data Reference")]
	[SerializeField]
	private GridTypeTable m_GridTypeTable;

	private GridData m_SharedEmptyGrid;

	public static GridTypeManager Instance {
		get { return s_Instance; }
	}

	public static GridTypeTable GridTable {
		get { return s_Instance.m_GridTypeTable; }
	}

	public static GridData SharedEmptyGrid { 
		get {
			if (Instance.m_SharedEmptyGrid == null) {
				// Built once on first read and then returned as the same object to every caller,
				// so a change to it affects all of them.
				Instance.m_SharedEmptyGrid = GridData.GetGridData("empty");
			}
			return Instance.m_SharedEmptyGrid;
		}
	}

	public void Init() {
		s_Instance = this;
	}
}

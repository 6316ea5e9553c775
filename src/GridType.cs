/*
 * Describes one kind of grid as serialized settings: its name, ownership and entry flags, editor
 * availability, default probability, prefab, and the parameter definitions that GridData fills
 * with values. The nested GridParameterData defines one integer parameter by its name and default,
 * a range that starts at MinValue and spans Total values, whether it may be randomized, and how
 * the editor shows it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

[System.Serializable]
public class GridType {
	public enum ParameterUIType {
		ValueSlider = 0,
		TabButton
	}

	[System.Serializable]
	public class GridParameterData {
		[SerializeField]
		private string m_ParamName;
		[SerializeField]
		private int m_DefaultValue;
		[SerializeField]
		private int m_MinValue;
		[SerializeField]
		private int m_Total;
		[SerializeField]
		private bool m_IsRandomizable = true;
		[SerializeField]
		private ParameterUIType m_UIType;
		[Header("Editor UI Settings")]
		[SerializeField]
		private bool m_IsEditable = true;
		[SerializeField]
		private List<string> m_TabButtonEntries = new List<string>();

		public string ParamName {
			get { return m_ParamName; }
		}

		public int DefaultValue {
			get { return m_DefaultValue; }
		}

		public int MinValue {
			get { return m_MinValue; }
		}

		public int Total {
			get { return m_Total; }
		}

		public int MaxValue {
			// The range holds Total values starting at MinValue, so MinValue 1 with Total 4 gives
			// MaxValue 4.
			get { return m_MinValue + Total - 1; }
		}

		public bool IsRandomizable {
			get { return m_IsRandomizable; }
		}

		public bool IsEditable {
			get { return m_IsEditable; }
		}

		public ParameterUIType UIType {
			get { return m_UIType; }
		}

		public List<string> TabButtonEntries {
			get { return m_TabButtonEntries; }
		}

		public int ClampValue(int value) {
			return Mathf.Clamp(value, MinValue, MaxValue);
		}
	}

	[Header("Settings")]
	[SerializeField]
	private string m_Name;
	[SerializeField]
	private bool m_IsOwnable = true;
	[SerializeField]
	private bool m_IsEnterableByDefault = true;
	[SerializeField]
	private bool m_IsUsableInEditor = true;
	[SerializeField]
	private int m_DefaultProbability;
	[SerializeField]
	private GridType.GridParameterData[] m_Parameters;
	[Header("Prefab")]
	[SerializeField]
	private GridBase m_GridBase;

	public string Name {
		get { return m_Name; }
	}

	public bool IsOwnable {
		get { return m_IsOwnable; }
	}

	public bool IsEnterableByDefault {
		get { return m_IsEnterableByDefault; }
	}

	public bool IsUsableInEditor {
		get { return m_IsUsableInEditor; }
	}

	public int DefaultProbability {
		get { return m_DefaultProbability; }
	}

	public ReadOnlyCollection<GridParameterData> Parameters {
		get {
			// Each read copies the array into a new list, so callers cannot change the serialized
			// definitions. It also means code that loops over it, such as GetParameterData,
			// allocates on every call.
			return new List<GridParameterData>(m_Parameters).AsReadOnly();
		}
	}

	public GridBase GridBase {
		get { return m_GridBase; }
	}

	/// <summary>
	/// Searches linearly by exact name; the first match wins, and null means the type defines no
	/// such parameter.
	/// </summary>
	public GridParameterData GetParameterData(string name) {
		foreach (var parameterDetail in Parameters) {
			if (parameterDetail.ParamName == name) {
				return parameterDetail;
			}
		}
		return null;
	}
}

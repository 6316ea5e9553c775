/*
 * Holds one grid cell's type name and its named integer parameters, and serialises only those two
 * members as JSON. GetGridData fills the table with defaults for the common parameters, then for
 * the type's own. RandomizeParameter instead draws values for randomizable ones. Data loaded from
 * JSON is patched with defaults for any parameter the table defines but the saved data lacks.
 * Reads and writes of an absent name fall back to the type's or the common definition and add the
 * name, throwing if neither defines it. Equality and hashing compare the text from ToString.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class GridData {
	[JsonProperty]
	public string TypeName { get; private set; }
	[JsonProperty]
	public Dictionary<string, int> Parameters = new Dictionary<string, int>();

	[JsonConstructor]
	private GridData(string typeName, Dictionary<string, int> parameters) {
		TypeName = typeName;
		Parameters = parameters;
		patchMissingParameters();
	}

	public GridType GridType {
		get { return GridTypeManager.GridTable.GetGridTypeByName(TypeName); }
	}

	public int GridGroup {
		// The dictionary indexer throws KeyNotFoundException if there is no "GridGroup" entry.
		get { return Parameters["GridGroup"]; }
	}

	public static GridData GetGridData(string key)
	{
		GridData newGridData = new GridData(key);
		newGridData.InitParameter();

		return newGridData;
	}

    private GridData(string typeName) {
        TypeName = typeName;
    }
	public GridData Clone() {
		// The parameter dictionary is copied, so editing the clone leaves this instance unchanged.
		return new GridData(TypeName) {
			Parameters = new Dictionary<string, int>(Parameters)
		};
	}

	public void InitParameter() {
		// Setup parameters 
		Parameters = new Dictionary<string, int>();

		GridType gridType = GridTypeManager.GridTable.GetGridTypeByName(TypeName);

		// An unknown type name leaves Parameters empty instead of throwing.
		if (gridType == null) { return; }

		// Common parameters
		foreach (var paraDetail in GridTypeManager.GridTable.CommonParameters) {
			// Dictionary.Add throws ArgumentException if a name comes up twice, including a type
			// parameter that repeats a common one.
			Parameters.Add(paraDetail.ParamName, paraDetail.DefaultValue);
		}

		// Grid type parameters
		foreach (var paraDetail in gridType.Parameters) {
			Parameters.Add(paraDetail.ParamName, paraDetail.DefaultValue);
		}
	}

	public void RandomizeParameter() {
		// Setup parameters 
		Parameters = new Dictionary<string, int>();

		GridType gridType = GridTypeManager.GridTable.GetGridTypeByName(TypeName);

		if (gridType == null) { return; }

		// Common parameters
		foreach (var paraDetail in GridTypeManager.GridTable.CommonParameters) {
			int paramValue = 0;
			if (paraDetail.IsRandomizable) {
				// The int overload of Random.Range excludes its upper bound, so values span
				// MinValue to MinValue + Total - 1, the same as MaxValue. For example, MinValue 2
				// and Total 3 gives 2, 3 or 4.
				int rand = Random.Range(0, paraDetail.Total);
				paramValue = paraDetail.MinValue + rand;
			}
			else {
				paramValue = paraDetail.DefaultValue;
			}
			Parameters.Add(paraDetail.ParamName, paramValue);
		}

		// Grid type parameters
		foreach (var paraDetail in gridType.Parameters) {
			int paramValue = 0;
			if (paraDetail.IsRandomizable) {
				int rand = Random.Range(0, paraDetail.Total);
				paramValue = paraDetail.MinValue + rand;
			}
			else {
				paramValue = paraDetail.DefaultValue;
			}
			Parameters.Add(paraDetail.ParamName, paramValue);
		}
	}

	/// <summary>
	/// Names in the dictionary are overwritten. An absent name that the type or the common table
	/// defines is added first and then set. A name found in neither throws.
	/// </summary>
	public void ChangeParameterValue(string paramName, int value) {
		if (Parameters.ContainsKey(paramName)) {
			Parameters[paramName] = value;
		}
		else {
			// For modding
			var gridType = this.GridType;
			var detailData = gridType.GetParameterData(paramName);
			if (detailData == null) {
				detailData = GridTypeManager.GridTable.GetCommonParameterData(paramName);
			}

			if (detailData != null) {
				Debug.Log("Missing param - " + paramName);
				Parameters.Add(paramName, detailData.DefaultValue);
				// Overwrites the default that was just added.
				Parameters[paramName] = value;
			}
			else {
				throw new KeyNotFoundException(TypeName + " grid has no parameter with the name of " + paramName);
			}
		}
	}

    public int GetParameterValue(string paramName)
    {
        if (Parameters.ContainsKey(paramName))
        {
            return Parameters[paramName];
        }
        else
        {
            // For modding
            var gridType = this.GridType;
            // The type's own definition is checked before the common ones.
            var detailData = gridType.GetParameterData(paramName);
            if (detailData == null)
            {
                detailData = GridTypeManager.GridTable.GetCommonParameterData(paramName);
            }

            if (detailData != null)
            {
                Debug.Log("Missing param - " + paramName);
                // Storing the default means later reads of this name hit the dictionary directly.
                Parameters.Add(paramName, detailData.DefaultValue);
                return detailData.DefaultValue;
            }
            else
            {
                throw new KeyNotFoundException(TypeName + " grid has no parameter with the name of " + paramName);
            }
        }
    }

	private void patchMissingParameters() {
		GridType gridType = GridTypeManager.GridTable.GetGridTypeByName(TypeName);

		// Common parameters
		foreach (var paraDetail in GridTypeManager.GridTable.CommonParameters) {
			if (!Parameters.ContainsKey(paraDetail.ParamName)) {
				Parameters.Add(paraDetail.ParamName, paraDetail.DefaultValue);
			}
		}

		// Grid type parameters
		foreach (var paraDetail in gridType.Parameters) {
			if (!Parameters.ContainsKey(paraDetail.ParamName)) {
				Parameters.Add(paraDetail.ParamName, paraDetail.DefaultValue);
			}
		}
	}

	/// <summary>
	/// The text lists the type name, then each entry in enumeration order. For example, type A with
	/// entries X=1 and Y=2 gives "(A,X:1,Y:2)".
	/// </summary>
	public override string ToString() {
		string str = "(" + TypeName;
		foreach (var p in Parameters) {
			str += "," + p.Key + ":" + p.Value;
		}
		str += ")";
		return str;
	}

	/// <summary>
	/// Two instances are equal when their text forms match, which also depends on the order the
	/// entries are enumerated in.
	/// </summary>
	public override bool Equals(object obj) {
		GridData other = obj as GridData;
		return (other != null && other.ToString() == this.ToString());
	}

	public override int GetHashCode() {
		return this.ToString().GetHashCode();
	}
}

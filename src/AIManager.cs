using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

public class AIManager : MonoBehaviour
{
	[System.Serializable]
	public class AISetting
	{
		/// <summary>
		/// Group the AI spawns in. It is copied to both InitSpawnGroup and CurrentLocationGridGroup
		/// of its player.
		/// </summary>
		public int InitSpawnGroup;
		public int ExistedGroup;
	}

	/// <summary>
	/// Gets the list of AI input drivers in this match.
	/// </summary>
	public ReadOnlyCollection<AIInputDriver> AIDrivers
	{
		get
		{
			// A read-only view of the live list, so detaching a driver changes it as well.
			return m_AIDrivers.AsReadOnly();
		}
	}

	/// <summary>
	/// Gets the list of AI settings in this match.
	/// ***Note that in the setting file, the ExistedGroup for each AI
	/// is embedded in InitSpawnGroup in order to account for the backward
	/// compatibility issue.
	/// </summary>
	public ReadOnlyCollection<AISetting> AISettings
	{
		get
		{
			return m_AISettings.AsReadOnly();
		}
	}

	/// <summary>
	/// The list of AI input driver objects of this match.
	/// </summary>
	private List<AIInputDriver> m_AIDrivers = new List<AIInputDriver>();

	[SerializeField]
	private List<AISetting> m_AISettings = new List<AISetting>();

    public void SetupAISettings(List<AISetting> settings)
    {
        // Stores the given list itself, so later changes made by the caller show through.
        m_AISettings = settings;
    }

	/// <summary>
	/// Initialize this instance of AIManager.
	/// </summary>
	public void Init()
	{

		List<int> aiPlayerIDList = MatchManager.Instance.GetAllAIPlayerMatchSettingsList().Select(x => x.Identity).ToList();

		for (int i = 0; i < aiPlayerIDList.Count; ++i)
		{
			PlayerController pc = MapManager.GetPlayer(aiPlayerIDList[i]);
			// i keeps counting over skipped players, so settings match positions in the AI player
			// list, not driver indices.
			if (pc == null)
				continue;

			AIInputDriver driver = pc.GetComponent<AIInputDriver>();
			
			m_AIDrivers.Add(driver);
			driver.Init(this);

            // When any settings exist, there must be one for every AI in the list or the indexing
            // fails.
            if (AISettings.Count > 0)
            {
				pc.InitSpawnGroup = AISettings[i].InitSpawnGroup;
				pc.CurrentLocationGridGroup = AISettings[i].InitSpawnGroup;
                driver.ExistedGroup = AISettings[i].ExistedGroup;
            }
		}
	}

	/// <summary>
	/// Decides all AI inputs of thie match.
	/// </summary>
	/// <param name="timestep">The time interval for calling this method.</param>
	public void _Decide(float timestep)
	{
		for (int i = 0; i < AIDrivers.Count; ++i)
		{
			// Decide first so that _Update sends the move chosen in this same step.
			AIDrivers[i].DecideMove(timestep);
			AIDrivers[i]._Update(timestep);
		}
	}

	/// <summary>
	/// Decides a certain AI inputs of thie match.
	/// </summary>
	/// <param name="timestep">The time interval for calling this method.</param>
	/// <param name="aiIndex">The index of the AI in the AI driver list of this instance.</param>
	public void _Decide(float timestep, int aiIndex)
	{
		// aiIndex is a position in AIDrivers, and positions shift down after DetachAIInputDriver.
		AIDrivers[aiIndex].DecideMove(timestep);
		AIDrivers[aiIndex]._Update(timestep);
	}

	/// <summary>
	/// Removes the AI driver from this instance.
	/// </summary>
	/// <param name="aiDriver">The AI driver to be removed.</param>
	public void DetachAIInputDriver(AIInputDriver aiDriver)
	{
		m_AIDrivers.Remove(aiDriver);
	}
}

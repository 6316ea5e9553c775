/*
 * Asset that lists music clips per scene and effect clips per string ID. UpdateSoundDictionary
 * copies both lists into dictionaries that the lookup methods read, so it must run before any
 * lookup. Lookups log an error and return null when the key is missing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[CreateAssetMenu(fileName = "SoundTable", menuName = "GameData/SoundTable")]
public class SoundTable : ScriptableObject
{
	[System.Serializable]
	public class BgmGroup
	{
		public SceneLoadingManager.SceneID SceneID;
		public AudioClip[] Group;
	}

	[System.Serializable]
	public class SoundGroup
	{
		public string GroupID;
		public AudioClip[] Group;
	}

	[SerializeField]
	private List<BgmGroup> m_BgmGroups;
	[SerializeField]
	private List<SoundGroup> m_SfxGroups;

	/// <summary>
	/// These dictionaries start empty for each loaded instance of the asset and are filled only by
	/// UpdateSoundDictionary.
	/// </summary>
	private Dictionary<SceneLoadingManager.SceneID, AudioClip[]> m_BgmGroupDictionary = new Dictionary<SceneLoadingManager.SceneID, AudioClip[]>();
	private Dictionary<string, AudioClip[]> m_SfxGroupDictionary = new Dictionary<string, AudioClip[]>();

	public ReadOnlyCollection<SoundGroup> SfxGroups => m_SfxGroups.AsReadOnly();

	public AudioClip GetBgmClipFromScene(SceneLoadingManager.SceneID sceneId, int index = -1)
	{
		if (m_BgmGroupDictionary.ContainsKey(sceneId))
		{
			var clips = m_BgmGroupDictionary[sceneId];
			// -1 picks a random clip. Random.Range with int bounds excludes its upper bound, so
			// for 3 clips it returns 0, 1 or 2.
			if (index == -1)
			{
				return clips[Random.Range(0, clips.Length)];
			}
			return clips[index];
		}

		Debug.LogError("AudioClip not found!: " + name);
		return null;
	}

	public AudioClip GetRandomSfxClipFromName(string name)
	{
		if (m_SfxGroupDictionary.ContainsKey(name))
		{
			AudioClip[] sounds = m_SfxGroupDictionary[name];
			// A single-clip group skips the random call. An empty group would throw on sounds[0].
			if (sounds.Length > 1)
			{
				return sounds[Random.Range(0, sounds.Length)];
			}
			return sounds[0];
		}

		Debug.LogError("AudioClip not found!: " + name);
		return null;
	}

	public void UpdateSoundDictionary()
	{
		foreach (BgmGroup soundGroup in m_BgmGroups)
		{
			// Add throws if two groups share a SceneID or a GroupID, so each key may appear only
			// once in the asset.
			m_BgmGroupDictionary.Add(soundGroup.SceneID, soundGroup.Group);
		}

		foreach (SoundGroup soundGroup in m_SfxGroups)
		{
			m_SfxGroupDictionary.Add(soundGroup.GroupID, soundGroup.Group);
		}
	}

	public List<AudioClip> GetAllBgmAudioClips()
	{
		List<AudioClip> clipList = new List<AudioClip>();

		// A clip listed in several groups appears once for each group, so a preload task built
		// from this list visits it more than once.
		foreach (BgmGroup soundGroup in m_BgmGroups)
		{
			foreach (AudioClip clip in soundGroup.Group)
			{
				clipList.Add(clip);
			}
		}

		return clipList;
	}

	public List<AudioClip> GetAllSfxAudioClips()
	{
		List<AudioClip> clipList = new List<AudioClip>();

		foreach (SoundGroup soundGroup in m_SfxGroups)
		{
			foreach (AudioClip clip in soundGroup.Group)
			{
				clipList.Add(clip);
			}
		}

		return clipList;
	}
}

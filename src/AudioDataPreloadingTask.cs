/*
 * Loads the audio data of a fixed set of clips one at a time as a coroutine, exposing a Progress
 * fraction that turns IsComplete true after the last clip.
 */
using System.Collections;
using UnityEngine;

public class AudioDataPreloadingTask : ILoadingTask
{
	private System.Action m_OnComplete = () => { };

	public bool IsComplete => Progress >= 1f;

	public System.Action OnComplete
	{
		get
		{
			return m_OnComplete;
		}

		set
		{
			m_OnComplete = value;
		}
	}

	public float Progress { get; private set; }

	private AudioClip[] m_AudioClips;

	public AudioDataPreloadingTask(AudioClip[] audioClips)
	{
		m_AudioClips = audioClips;
	}

	public IEnumerator Work()
	{
		for (int i = 0; i < m_AudioClips.Length; i++)
		{
			// Progress counts clips finished before this one, so with 4 clips it reads 0, 0.25,
			// 0.5, 0.75, then 1 below.
			Progress = (float)i / (float)m_AudioClips.Length;

			var audioClip = m_AudioClips[i];
			if (audioClip.loadState != AudioDataLoadState.Loaded)
			{
				audioClip.LoadAudioData();
				while (audioClip.loadState != AudioDataLoadState.Loaded)
				{
					yield return null;
				}
			}
		}
		Progress = 1f;

		yield return null;
	}
}

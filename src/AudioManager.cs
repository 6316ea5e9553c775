/*
 * Singleton that plays music and sound effects taken from a SoundTable by scene or by name. Init
 * must run before anything else: it sets the static instance, builds the table's dictionaries,
 * creates two looping music sources and one 2D effect source, and reads the volume levels from
 * Configuration. Music alternates between the two sources: each new track starts on the idle one
 * and a coroutine crossfades the pair. Queued camera sounds collect in a list with duplicates
 * dropped, and are played at the listener and cleared in LateUpdate. Every playback volume is the
 * master fraction times the channel fraction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
	public enum AudioChannel { Master, Sfx, Music };

	/// <summary>
	/// A deferred camera sound whose volume is fixed when it is queued, so a volume change made
	/// later in the frame does not affect it.
	/// </summary>
	private class SfxRequest
	{
		public string Name;
		public float Volume;
		public float Pitch;

		public SfxRequest(string name, float volume, float pitch)
		{
			Name = name;
			Volume = volume;
			Pitch = pitch;
		}
	}

	public static AudioManager Instance { get { return s_Instance; } }
	public float MasterVolumePercent { get; private set; }
	public float SfxVolumePercent { get; private set; }
	public float MusicVolumePercent { get; private set; }

	private static AudioManager s_Instance;

	[Space]
	[SerializeField]
	private SoundTable m_SoundTable;

	private AudioSource m_Sfx2DSource;
	private AudioSource[] m_MusicSources;

	/// <summary>
	/// Filled by addRequestToQueue, which keeps at most one request per name and pitch pair, and
	/// emptied by updateQueue every LateUpdate.
	/// </summary>
	private List<SfxRequest> m_SfxQueue = new List<SfxRequest>();

	/// <summary>
	/// Always 0 or 1. playMusic flips it, so a new track goes to the source that was idle or fading
	/// out.
	/// </summary>
	private int m_ActiveMusicSourceIndex;
	/// <summary>
	/// Set only by PlayContinuousGameSceneMusic and cleared by every playMusic call.
	/// </summary>
	private bool m_IsContinuousMode;

	/// <summary>
	/// Both this and m_MainCamera are filled lazily from Camera.main by QueryForListnerAndCamera
	/// and stay null until a sound method calls it.
	/// </summary>
	private AudioListener m_Listener;
	private Camera m_MainCamera;

	public void Init()
	{
		DontDestroyOnLoad(gameObject);

		s_Instance = this;

		// The SoundTable lookups read only the dictionaries this fills. A second Init on the same
		// table would throw, because Dictionary.Add rejects keys that are already present.
		m_SoundTable.UpdateSoundDictionary();

		m_MusicSources = new AudioSource[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject go = new GameObject("Music source " + (i + 1));
			m_MusicSources[i] = go.AddComponent<AudioSource>();

			go.transform.parent = transform;
			m_MusicSources[i].loop = true;
		}

		var go2D = new GameObject("2D sfx source");
		m_Sfx2DSource = go2D.AddComponent<AudioSource>();
		go2D.transform.parent = transform;

		// Stored levels are integers out of 10: the default of 5 becomes 0.5, and the music
		// default of 2 becomes 0.2.
		MasterVolumePercent = Configuration.GetInt("Audio", "MainVolume", 5) / 10f;
		MusicVolumePercent = Configuration.GetInt("Audio", "MusicVolume", 2) / 10f;
		SfxVolumePercent = Configuration.GetInt("Audio", "SoundVolume", 5) / 10f;
	}

	private void updateQueue()
	{
		for (int i = m_SfxQueue.Count - 1; i >= 0; i--)
		{
			// With no listener the loop stops, but the Clear below still runs, so the pending
			// requests are dropped rather than kept for a later frame.
			if (m_Listener == null)
			{
				break;
			}

			var req = m_SfxQueue[i];

			var clip = Instance.m_SoundTable.GetRandomSfxClipFromName(req.Name);
			if (clip == null)
			{
				continue;
			}
			var position = m_Listener.transform.position;
			var source = PlayClipAtPointWithPitch(clip, position, req.Volume, req.Pitch);
			// Parenting to the listener keeps the sound on the camera as it moves.
			source.transform.SetParent(m_Listener.transform);
		}

		m_SfxQueue.Clear();
	}

	/// <summary>
	/// Draining here, after every Update of the frame, lets all requests made during the frame be
	/// merged before any of them plays.
	/// </summary>
	private void LateUpdate()
	{
		updateQueue();
	}

	public static AudioDataPreloadingTask GetBgmDataPreloadingTask()
	{
		var clipList = new List<AudioClip>();
		clipList.AddRange(Instance.m_SoundTable.GetAllBgmAudioClips());

		return new AudioDataPreloadingTask(clipList.ToArray());
	}

	public static AudioDataPreloadingTask GetSfxDataPreloadingTask()
	{
		var clipList = new List<AudioClip>();
		clipList.AddRange(Instance.m_SoundTable.GetAllSfxAudioClips());

		return new AudioDataPreloadingTask(clipList.ToArray());
	}

	public static bool IsMusicPlaying()
	{
		// Counts as playing whenever the active source has a clip assigned, whatever
		// AudioSource.isPlaying says. After StopMusic the active clip is null, so this returns
		// false.
		if (Instance.m_MusicSources[Instance.m_ActiveMusicSourceIndex].clip == null) {
			return false;
		}
		return true;
	}

	public static bool IsContinuousMode()
	{
		return Instance.m_IsContinuousMode;
	}

	public static void SetVolume(int volume, AudioChannel channel)
	{
		// volume is a level out of 10. Only the active music source changes right away; effect
		// volumes are read when each sound starts or is queued.
		switch (channel)
		{
			case AudioChannel.Master:
				Instance.MasterVolumePercent = volume / 10f;
				break;
			case AudioChannel.Sfx:
				Instance.SfxVolumePercent = volume / 10f;
				break;
			case AudioChannel.Music:
				Instance.MusicVolumePercent = volume / 10f;
				break;
		}

		Instance.m_MusicSources[Instance.m_ActiveMusicSourceIndex].volume = Instance.MusicVolumePercent * Instance.MasterVolumePercent;
	}

	public static void PlayTitleSceneMusic(int index = -1)
	{
		var clip = Instance.m_SoundTable.GetBgmClipFromScene(SceneLoadingManager.SceneID.Title);
		// Fades in over 0.5 s. With the check flag set, it does nothing if the active source is
		// already playing this clip.
		playMusic(clip, 0.5f, true, true);
	}

	public static void PlayLevelEditorSceneMusic(int index = -1)
	{
		var clip = Instance.m_SoundTable.GetBgmClipFromScene(SceneLoadingManager.SceneID.Tutorial);
		playMusic(clip, 0f, true, false);
	}

	public static void PlayTutorialMusic(int index)
	{
		var clip = Instance.m_SoundTable.GetBgmClipFromScene(SceneLoadingManager.SceneID.Tutorial);
		playMusic(clip, 0f, true, false);
	}

	public static void PlayGameSceneMusic(int index)
	{
		var clip = Instance.m_SoundTable.GetBgmClipFromScene(SceneLoadingManager.SceneID.InGame);
		playMusic(clip, 0f, true, false);
	}

	public static void PlayContinuousGameSceneMusic(int index, float fadeDuration = 0f)
	{
		// Unlike the other scene methods, this picks a specific InGame track by index instead of a
		// random one.
		var clip = Instance.m_SoundTable.GetBgmClipFromScene(SceneLoadingManager.SceneID.InGame, index);
		playMusic(clip, fadeDuration, true, false);
		// Must come after playMusic, which clears this flag.
		Instance.m_IsContinuousMode = true;
	}

	private static void playMusic(AudioClip clip, float fadeDuration = 1, bool resetPitch = true, bool isChkPlaying = false)
	{
		if(isChkPlaying && (clip != null) && Instance.m_MusicSources[Instance.m_ActiveMusicSourceIndex].clip == clip && Instance.m_MusicSources[Instance.m_ActiveMusicSourceIndex].isPlaying == true) {
			return;
		}

		// The pitch is read from the outgoing source before the index flips, so that a call with
		// resetPitch false carries it over to the new track.
		var currPitch = Instance.m_MusicSources[Instance.m_ActiveMusicSourceIndex].pitch;

		Instance.m_ActiveMusicSourceIndex = 1 - Instance.m_ActiveMusicSourceIndex;
		Instance.m_MusicSources[Instance.m_ActiveMusicSourceIndex].clip = clip;
		Instance.m_MusicSources[Instance.m_ActiveMusicSourceIndex].pitch = resetPitch ? 1 : currPitch;
		Instance.m_MusicSources[Instance.m_ActiveMusicSourceIndex].Play();

		// The new source starts at whatever volume it was left at and is driven by the crossfade
		// from its first frame.
		Instance.startAnimateMusicCrossfade(fadeDuration);

		Instance.m_IsContinuousMode = false;
	}

	public static void ChangeMusicPitch(float pitch = 1, float duration = 1)
	{
		Instance.startAnimationMusicPitchFade(pitch, duration);
	}

	public static void ChangeMusicInGameVolume(float volume = 1, float duration = 1)
	{
		Instance.startAnimationMusicVolumeFade(volume, duration);
	}

	public static void StopMusic(float fadeDuration = 1)
	{
		// Stopping is a crossfade to a null clip, so the old track fades out over fadeDuration.
		playMusic(null, fadeDuration);
	}

	public static void PlaySound(AudioClip clip, Vector3 pos)
	{
		if (clip != null)
		{
			// AudioSource.PlayClipAtPoint creates and disposes of its own temporary source, so no
			// pitch can be set here.
			AudioSource.PlayClipAtPoint(clip, pos, Instance.SfxVolumePercent * Instance.MasterVolumePercent);
		}
	}

	public static AudioSource PlayClipAtPointWithPitch(AudioClip clip, Vector3 position, float volume, float pitch)
	{
		var go = new GameObject("clip audio");
		go.transform.position = position;

		var source = go.AddComponent<AudioSource>();
		source.pitch = pitch;
		source.clip = clip;
		source.volume = volume;
		source.Play();

		// The temporary object is destroyed after clip.length seconds.
		GameObject.Destroy(go, clip.length);

		return source;
	}

    public static void Play3dSoundAt(string soundName, Vector3 pos, bool occludeOutsideCamera = false)
	{
		QueryForListnerAndCamera();

		// Sounds at points the main camera cannot see are skipped only when the caller asks for
		// it.
		if (occludeOutsideCamera && !CameraExtension.CanSeePoint(Instance.m_MainCamera, pos))
		{
			return;
		}

		var clip = Instance.m_SoundTable.GetRandomSfxClipFromName(soundName);
		PlaySound(clip, pos);
	}

	public static void Play3dSoundAtCameraWithRefRenderer(string soundName, Renderer renderer, float pitch = 1, bool queue = false)
	{
		QueryForListnerAndCamera();

		// Tests the renderer's world bounds against the main camera's frustum, so the sound plays
		// if any part of the box is in view.
		var planes = GeometryUtility.CalculateFrustumPlanes(Instance.m_MainCamera);

		if (!GeometryUtility.TestPlanesAABB(planes, renderer.bounds))
		{
			return;
		}

		Play3dSoundAtCamera(soundName, pitch, queue);
	}

	public static void Play3dSoundAtCameraWithRefPoint(string soundName, Vector3 refPoint, float pitch = 1, bool queue = false)
	{
		QueryForListnerAndCamera();

		if (!CameraExtension.CanSeePoint(Instance.m_MainCamera, refPoint))
		{
			return;
		}

		Play3dSoundAtCamera(soundName, pitch, queue);
	}

	public static void Play3dSoundAtCamera(string soundName, float pitch = 1, bool queue = false)
	{
		QueryForListnerAndCamera();

		if (queue == true) {
			// Plays at the end of this frame from updateQueue, at the volume captured here.
			var req = new SfxRequest(soundName, Instance.SfxVolumePercent * Instance.MasterVolumePercent, pitch);
			Instance.addRequestToQueue(req);
			return;
		}

		// Without a listener, an unqueued sound is skipped without any message.
		if (Instance.m_Listener != null)
		{
			var clip = Instance.m_SoundTable.GetRandomSfxClipFromName(soundName);
			if (clip == null)
			{
				return;
			}
			var position = Instance.m_Listener.transform.position;
			var source = PlayClipAtPointWithPitch(clip, position, Instance.SfxVolumePercent * Instance.MasterVolumePercent, pitch);
			source.transform.SetParent(Instance.m_Listener.transform);
		}
	}

	public static void Play2dSound(string soundName)
	{
		Instance.m_Sfx2DSource.PlayOneShot(Instance.m_SoundTable.GetRandomSfxClipFromName(soundName), Instance.SfxVolumePercent * Instance.MasterVolumePercent);
	}

    private static void QueryForListnerAndCamera()
	{
		// Unity's null check treats destroyed objects as null, so this query runs again after the
		// cached camera has been destroyed by a scene change.
		if (Instance.m_Listener == null || Instance.m_MainCamera == null)
		{
			Instance.m_MainCamera = Camera.main;
			Instance.m_Listener = Camera.main.GetComponent<AudioListener>();
		}
	}

	private void startAnimateMusicCrossfade(float duration)
	{
		StartCoroutine(animateMusicCrossfade(duration));
	}

	private IEnumerator animateMusicCrossfade(float duration)
	{
		float percent = 0;
		// This is the outgoing source's volume when the fade starts, so a fade that was
		// interrupted halfway continues down from where it stopped.
		var currVolume = m_MusicSources[1 - m_ActiveMusicSourceIndex].volume;
		while (percent < 1)
		{
			// With duration 2 at 60 fps, percent grows by about 0.0083 per frame and the fade
			// takes about 120 frames. With a duration of 0 the first step makes percent infinite
			// and the switch is instant, since Lerp clamps its factor.
			percent += Time.deltaTime * 1 / duration;
			m_MusicSources[m_ActiveMusicSourceIndex].volume = Mathf.Lerp(0, MusicVolumePercent * MasterVolumePercent, percent);
			m_MusicSources[1 - m_ActiveMusicSourceIndex].volume = Mathf.Lerp(currVolume, 0, percent);

			yield return null;
		}

		// Sets the exact end volumes, because the last step of percent usually passes 1.
		m_MusicSources[m_ActiveMusicSourceIndex].volume = MusicVolumePercent * MasterVolumePercent;
		m_MusicSources[1 - m_ActiveMusicSourceIndex].volume = 0;
	}

	private void startAnimationMusicPitchFade(float pitch, float duration)
	{
		StartCoroutine(animateMusicPitchFade(pitch, duration));
	}

	private IEnumerator animateMusicPitchFade(float pitch, float duration)
	{
		float percent = 0;
		// The fade starts from the active source's current pitch, so a pitch set earlier is the
		// starting point.
		var originalPitch = m_MusicSources[m_ActiveMusicSourceIndex].pitch;
		while (percent < 1)
		{
			percent += Time.deltaTime * 1 / duration;
			m_MusicSources[m_ActiveMusicSourceIndex].pitch = Mathf.Lerp(originalPitch, pitch, percent);

			yield return null;
		}

		m_MusicSources[m_ActiveMusicSourceIndex].pitch = pitch;
	}

	private void startAnimationMusicVolumeFade(float volume, float duration)
	{
		StartCoroutine(animateMusicVolumeFade(volume, duration));
	}

	private IEnumerator animateMusicVolumeFade(float volume, float duration)
	{
		float percent = 0;
		var originalVolume = m_MusicSources[m_ActiveMusicSourceIndex].volume;
		while (percent < 1)
		{
			percent += Time.deltaTime * 1 / duration;
			// volume multiplies master times music: with master 0.5, music 0.2 and volume 0.5 the
			// target is 0.05.
			m_MusicSources[m_ActiveMusicSourceIndex].volume = Mathf.Lerp(originalVolume, volume * MusicVolumePercent * MasterVolumePercent, percent);

			yield return null;
		}

		m_MusicSources[m_ActiveMusicSourceIndex].volume = volume * MusicVolumePercent * MasterVolumePercent;
	}

	private void addRequestToQueue(SfxRequest newRequest)
	{
		// A request is merged only when both the name and the exact pitch match. A second request
		// at another pitch is queued separately.
		var instances = m_SfxQueue.Where(req => req.Name == newRequest.Name && req.Pitch == newRequest.Pitch).ToList();

		if (instances.Count == 0)
		{
			m_SfxQueue.Add(newRequest);
		}
	}
}

// Stand-in for Steamworks.NET's SteamManager sample script (Steam client not available here): tells
// whether Steam is running (SteamHost.Start, the host's part) and pumps Steam callbacks every frame. Like the
// script, it creates its own object the first time it is asked.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    private static SteamManager s_Instance;

    private static SteamManager Instance
    {
        get { return s_Instance != null ? s_Instance : new GameObject("SteamManager").AddComponent<SteamManager>(); }
    }

    /// <summary>
    /// True once the host started the Steam client with SteamHost.Start; false by default.
    /// </summary>
    public static bool Initialized
    {
        get { return Instance != null && SteamHost.IsRunning; }
    }

    private void Awake()
    {
        // Only one SteamManager pumps callbacks; it survives scene loads.
        if (s_Instance != null && s_Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        s_Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if (s_Instance == this)
        {
            s_Instance = null;
        }
    }

    private void Update()
    {
        if (Initialized)
        {
            SteamAPI.RunCallbacks();
        }
    }
}

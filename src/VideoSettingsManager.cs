/*
 * Builds the lists of windowed and fullscreen resolutions the game offers, tracks the selected
 * index in each list, and applies a selection through Screen.SetResolution while writing it to
 * Configuration. Init stores the instance and starts startRoutine, which measures
 * DisplayResolution, on desktops other than macOS after applying the stored Fullscreen setting,
 * and then calls initResolutions, which sets IsInitialized. Update reruns this when the fullscreen
 * window size drifts from the measured display size. The Current properties pick the list and
 * index by Screen.fullScreen.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public class VideoSettingsManager : MonoBehaviour
{
    public static VideoSettingsManager Instance { get { return s_Instance; } }

    public bool IsInitialized { get; private set; }
    public Resolution DisplayResolution { get; private set; }  // store the highest resolution, which is basically the resolution of native monitor. 
    /// <summary>
    /// Indexes the list for the current mode, so it throws while the lists are still empty before
    /// initResolutions.
    /// </summary>
    public Vector2Int CurrentResolution { get { return CurrentResolutions[CurrentResolutionId]; } }
    public ReadOnlyCollection<Vector2Int> CurrentResolutions
    {
        get
        {
            if (!Screen.fullScreen)
                return m_WindowedResolutions.AsReadOnly();
            else
                return m_FullscreenResolutions.AsReadOnly();
        }
    }
    public int CurrentResolutionId
    {
        get
        {
            if (!Screen.fullScreen)
                return m_CurrWindowRes;
            else
                return m_CurrFullscreenRes;
        }
    }

    private static VideoSettingsManager s_Instance = null;

    /// <summary>
    /// Candidate widths; a width is offered only if it is no larger than
    /// Screen.currentResolution.width.
    /// </summary>
    private readonly int[] c_Resolutions = new int[] { 768, 960, 1024, 1280, 1366, 1600, 1920 };
    private List<Vector2Int> m_WindowedResolutions = new List<Vector2Int>();
    private List<Vector2Int> m_FullscreenResolutions = new List<Vector2Int>();

    /// <summary>
    /// Index into m_WindowedResolutions; m_CurrFullscreenRes is the matching index into
    /// m_FullscreenResolutions.
    /// </summary>
    private int m_CurrWindowRes;
    private int m_CurrFullscreenRes;

    // targeting aspect ratio
    public static bool s_FixedAspectRatio = true;
    /// <summary>
    /// Windowed heights divide by this ratio when s_FixedAspectRatio is true, otherwise by
    /// s_WindowedAspectRatio.
    /// </summary>
    public static float s_TargetAspectRatio = 16 / 9f;                // we want 16:9
    public static float s_WindowedAspectRatio = 16 / 9f;

    public void Init()
    {
        s_Instance = this;
        StartCoroutine(startRoutine());
    }

    private void Update()
    {
        if (!IsInitialized)
            return;
        // In fullscreen, a screen size that no longer matches the stored display size rebuilds the
        // resolution lists from scratch.
        if (Screen.fullScreen && (DisplayResolution.width != Screen.width || DisplayResolution.height != Screen.height))
        {
            // something weird is happening in fullscreen mode, the screen resolution got screwed
            IsInitialized = false;
            // IsInitialized was cleared just above, so Update does not start another routine until
            // initResolutions finishes.
            StartCoroutine(startRoutine());
            Debug.Log("Resolution: " + DisplayResolution.width + " " + Screen.width);
        }

    }

    private void printResolution()
    {
        Debug.Log("Current res: " + Screen.currentResolution.width + "x" + Screen.currentResolution.height);
    }

    private Resolution GetCurrentResolution()
    {
        var resolution = new Resolution();
        // Uses the window size, not Screen.currentResolution, and leaves the refresh rate at its
        // default.
        resolution.width = Screen.width;
        resolution.height = Screen.height;

        return resolution;
    }

    private IEnumerator startRoutine()
    {
        if(Application.platform == RuntimePlatform.OSXPlayer)
        {
            // On macOS the current window size is taken as is and the stored Fullscreen value is
            // not applied.
            DisplayResolution = GetCurrentResolution();
        }
        else
        {
            Screen.fullScreen = Configuration.GetBool("Video", "Fullscreen", Screen.fullScreen);
            
            
            if (Screen.fullScreen)
            {
                // workaround to get correct resolution information 
                Resolution currResolution = GetCurrentResolution();
                // The size is measured two frames after leaving fullscreen, then fullscreen is
                // restored at the size recorded before.
                Screen.fullScreen = false;

                yield return null;
                yield return null;

                DisplayResolution = GetCurrentResolution();

                // return fullscreen mode again
                Screen.SetResolution(currResolution.width, currResolution.height, true);
                yield return null;
            }
            
            else
            {
                DisplayResolution = GetCurrentResolution();
            }

        }
        // Runs after the waits above, so the lists use the measured DisplayResolution.
        initResolutions();


    }

    /// <summary>
    /// Get all proper resolution pairs
    /// Based on hardware resolution capbility and referenced resolution set
    /// </summary>
    private void initResolutions()
    {
        // note that possible resolutions are limited to window size (in porpotion), and monitor size (passing in),
        float displayAspectRatio = DisplayResolution.width / (float)DisplayResolution.height;

        // Example with a 1920x1200 display: 1280 gives windowed 1280x720 (1280 / 1.778) and
        // fullscreen 1280x800 (1280 / 1.6), and 1366 gives windowed 768 after rounding 768.375.
        m_WindowedResolutions = new List<Vector2Int>();
        m_FullscreenResolutions = new List<Vector2Int>();

        int maxWidth = Screen.currentResolution.width;

        foreach (var res in c_Resolutions)
        {
            if (res <= maxWidth)
            {
                var windowRes = new Vector2Int(res, Mathf.RoundToInt(res / (s_FixedAspectRatio? s_TargetAspectRatio : s_WindowedAspectRatio)));
                m_WindowedResolutions.Add(windowRes);

                m_FullscreenResolutions.Add(new Vector2Int(res, Mathf.RoundToInt(res / displayAspectRatio)));
            }

        }

        // In that example windowed gains 1920x1200 next to 1920x1080, while fullscreen already
        // contains it.
        Vector2Int nativeResolution = new Vector2Int(DisplayResolution.width, DisplayResolution.height);

        // add native resolution to resolution table
        if(!m_WindowedResolutions.Contains(nativeResolution))
            m_WindowedResolutions.Add(nativeResolution);

        if (!m_FullscreenResolutions.Contains(nativeResolution))
            m_FullscreenResolutions.Add(nativeResolution);

        Vector2Int halfNativeResolution = new Vector2Int(DisplayResolution.width / 2, DisplayResolution.height / 2);

        // In that example 960x600 is already in the fullscreen list, so it is not added twice.
        if(halfNativeResolution.x > c_Resolutions[0] && m_FullscreenResolutions.IndexOf(halfNativeResolution) == -1)
        {
            m_FullscreenResolutions.Add(halfNativeResolution);
        }

        // Only the fullscreen list is sorted by width; the windowed list keeps insertion order
        // with the native size appended last.
        m_FullscreenResolutions = m_FullscreenResolutions.OrderBy(resolution => resolution.x).ToList();


        bool initResolutionFound = false;

        if (Screen.fullScreen)
        {
            // In fullscreen mode, the resolution will be strictly unchanged as its desktop resolution
            m_CurrWindowRes = m_WindowedResolutions.Count - 1;

            for (int i = 0; i < m_FullscreenResolutions.Count; i++)
            {
                // A match needs both width and height; otherwise SetResolution below picks the
                // last entry and also writes it to Configuration.
                if (m_FullscreenResolutions[i].x == Screen.width)
                {
                    if (m_FullscreenResolutions[i].y == Screen.height)
                    {
                        m_CurrFullscreenRes = i;
                        initResolutionFound = true;
                        break;
                    }
                }
            }

            // the resolution is arbitrarily set, the initial resolution will be set to fullscreen largest size
            if (!initResolutionFound)
                SetResolution(m_FullscreenResolutions.Count - 1, true);
        }
        else
        {
            // In windowed mode, the resolution will be resized by the number set above

            m_CurrFullscreenRes = m_FullscreenResolutions.Count - 1;

            for (int i = 0; i < m_WindowedResolutions.Count; i++)
            {
                if (m_WindowedResolutions[i].x == Screen.width)
                {
                    if (m_WindowedResolutions[i].y == Screen.height)
                    {
                        initResolutionFound = true;
                        m_CurrWindowRes = i;
                        break;
                    }
                }
            }

            if (!initResolutionFound)
                SetResolution(m_WindowedResolutions.Count - 1, false);
        }

        IsInitialized = true;
    }

    private IEnumerator setResolutionAfterResize(Vector2 r)
    {
        // Waits two frames, then polls each frame for up to 5 seconds of Time.time and reapplies r
        // once at the first size change.
        int maxTime = 5;
        var time = Time.time;
        yield return null;
        yield return null;

        // wait until the resizing operation finish

        int lastW = Screen.width;
        int lastH = Screen.height;

        while (Time.time - time < maxTime)
        {
            if (lastW != Screen.width || lastH != Screen.height)
            {
                Debug.Log("Resize! " + Screen.width + "x" + Screen.height);
                Screen.SetResolution((int)r.x, (int)r.y, Screen.fullScreen);
                yield break;
            }
            yield return null;
        }

        Debug.Log("End waiting");
    }

    public void ToggleFullscreen()
    {
        // Switches mode and reuses the index stored for the target mode, so going from fullscreen
        // with m_CurrWindowRes 3 calls SetResolution(3, false).
        SetResolution(Screen.fullScreen ? m_CurrWindowRes : m_CurrFullscreenRes, !Screen.fullScreen);
    }

    /// <param name="index"> index of the resolution to be set, -1 means to set the max resolution size allowed</param>
    /// <param name="fullscreen"></param>
    public void SetResolution(int index, bool fullscreen)
    {
        Vector2 r = new Vector2();
        if (fullscreen)
        {
            // An index below Count other than -1 is kept; -1 or an index at or past Count selects
            // the last entry.
            if (index < m_FullscreenResolutions.Count && index != -1)
                m_CurrFullscreenRes = index;
            else
                m_CurrFullscreenRes = m_FullscreenResolutions.Count - 1;
            r = m_FullscreenResolutions[m_CurrFullscreenRes];
        }
        else
        {
            if (index < m_WindowedResolutions.Count && index != -1)
                m_CurrWindowRes = index;
            else
                m_CurrWindowRes = m_WindowedResolutions.Count - 1;

            r = m_WindowedResolutions[m_CurrWindowRes];
        }

        // True only when leaving fullscreen for windowed mode.
        var s = (Screen.fullScreen & !fullscreen) ? true : false; // will resize, will wait after the setresolution...

        Debug.Log("Setting resolution to " + (int)r.x + "x" + (int)r.y + ", Fullscreen=" + fullscreen);
        Screen.SetResolution((int)r.x, (int)r.y, fullscreen);

        // The values are only written into the parser; Configuration.Save is needed for them to
        // reach disk.
        Configuration.SetBool("Video", "Fullscreen", fullscreen);
        Configuration.SetInt("Video", "Resolution", fullscreen? m_CurrFullscreenRes : m_CurrWindowRes);

        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Stops any running routine, including startRoutine or an earlier wait, before a new
            // wait starts for a window that leaves fullscreen.
            StopAllCoroutines();
            if(s)
                StartCoroutine(setResolutionAfterResize(r));
        }
    }
}

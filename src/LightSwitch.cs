/*
 * Runs a blackout mode that switches between lit and dark periods. It fades the main and listed
 * lights, the camera background, ambient intensity and music volume, while a spot light above each
 * player widens as light fades and narrows as it returns. _Update advances any fade in progress,
 * keeps the spot lights over their players, and counts LightCounter against randomized periods,
 * calling LightOff and LightOn, which only start fades and fire the mode callbacks. Init must run
 * first, since it creates one spot light per player and records the original intensities and the
 * lit background colour.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The "Electricity Failure" special environment
/// </summary>
public class LightSwitch : ModeParent
{
    /// <summary>
    /// The field starts at the default Day, so the map begins lit. Brightening and Darkening are
    /// fades driven by m_LightChangeTimer.
    /// </summary>
    public enum LightState
    {
        Day,
        Brightening,
        Darkening,
        Night
    }

    [Header("Gameplay settings")]
    [SerializeField]
    private float switchOnTime = 1;
    [SerializeField]
    private float switchOffTime = 1;
    [SerializeField]
    private float m_LightOnPeriod = 10;
    [SerializeField]
    private float m_LightOffPeriod = 6;

    [Header("Effect settings")]
    [SerializeField]
    private Light m_MainLight;
    [SerializeField]
    private List<Light> m_LightsToBeTurnedOff;

    [Header("Reference")]
    [SerializeField]
    private AudioReverbFilter soundEffectFilter;
    [SerializeField]
    private float maxAngle = 30;
    [SerializeField]
    private float lightHeight = 6;
    [SerializeField]
    private Color lightOffBack;
    [SerializeField]
    private float lightOffMusicVolume = 0.1f;

    [Header("Prefab Reference")]
    [SerializeField]
    private GameObject lightPrefab;

    /// <summary>
    /// The lit background colour, captured from the main camera in Init and used as the endpoint of
    /// both fades.
    /// </summary>
    private Color lightOnBack;
    private List<PlayerController> players = new List<PlayerController>();
    private GameObject[] playerSpotLights;
    private int numLight;
    private LightState m_LightState;
    /// <summary>
    /// The player list is fetched once, on the first _Update. Spot light i follows players[i], so
    /// the list needs at least numLight entries.
    /// </summary>
    private bool playerGot = false;
    private float m_LightChangeTimer;
    /// <summary>
    /// LightOnPeriod and LightOffPeriod hold the randomized length of the current cycle;
    /// LightCounter is the time spent in it.
    /// </summary>
    private float LightOffPeriod;
    private float LightOnPeriod;
    private float LightCounter;
    /// <summary>
    /// A fade toward light counts as on and a fade toward dark as off, so the period logic switches
    /// as soon as a fade starts.
    /// </summary>
    private bool IsLightOn => m_LightState == LightState.Day || m_LightState == LightState.Brightening;

    private List<float> m_LightOriginalIntensities = new List<float>();
    private float m_MainLightOriginalIntensity;

    #region Environmental Effect Override
    public override LevelSettings.GameEnvironment Environment { get { return LevelSettings.GameEnvironment.BlackOut; } }

    public override void _EndGameUpdate(float deltaTime)
    {
        _Update(deltaTime);
    }
    public override void _Update(float timeStep)
    {
        if (m_LightState == LightState.Brightening)
        {
            m_LightChangeTimer += timeStep;
            // t is not clamped here, but Mathf.Lerp and Color.Lerp clamp it, so angles and colours
            // stop at their end values.
            float t = m_LightChangeTimer / switchOnTime;
            float angle = Mathf.Lerp(maxAngle, 0, t);

            for (int i = 0; i < numLight; ++i)
            {
                playerSpotLights[i].GetComponent<Light>().spotAngle = angle;
            }

            changeLightIntensity(t);

            // The background is only written while the interpolated alpha is below the value
            // CheckMinCameraBack returns for this environment.
            if (Color.Lerp(lightOffBack, lightOnBack, t).a < BackgroundEnvironmnet.GetInstance().CheckMinCameraBack(Environment))
            {
                Camera.main.backgroundColor = Color.Lerp(lightOffBack, lightOnBack, t);
            }

            if (t < BackgroundEnvironmnet.GetInstance().CheckMinAmbient(Environment))
            {
                BackgroundEnvironmnet.LightSwitch(t);
                RenderSettings.ambientIntensity = t;
                // At full light the player spot lights are switched off; this only happens inside
                // the ambient check above.
                if (t >= 1.0f)
                {
                    for (int i = 0; i < numLight; ++i)
                    {
                        playerSpotLights[i].GetComponent<Light>().enabled = false;
                    }
                    BackgroundEnvironmnet.LightSwitch(true);
                }
            }

            if (t >= 1.0f)
            {
                m_LightState = LightState.Day;
            }
            // Publishes this environment's current ambient level and background alpha to the
            // shared BackgroundEnvironmnet dictionaries.
            BackgroundEnvironmnet.GetInstance().ambientDict[Environment] = t;
            BackgroundEnvironmnet.GetInstance().cameraBackDict[Environment] = Color.Lerp(lightOffBack, lightOnBack, t).a;
        }

        else if (m_LightState == LightState.Darkening)
        {
            m_LightChangeTimer += timeStep;
            float t = m_LightChangeTimer / switchOffTime;
            float angle = Mathf.Lerp(0, maxAngle, t);

            for (int i = 0; i < numLight; ++i)
            {
                playerSpotLights[i].GetComponent<Light>().spotAngle = angle;
            }

            changeLightIntensity(1 - t);

            if (Color.Lerp(lightOnBack, lightOffBack, t).a < BackgroundEnvironmnet.GetInstance().CheckMinCameraBack(Environment))
            {
                Camera.main.backgroundColor = Color.Lerp(lightOnBack, lightOffBack, t);
            }

            if (1 - t < BackgroundEnvironmnet.GetInstance().CheckMinAmbient(Environment))
            {
                BackgroundEnvironmnet.LightSwitch(1 - t);
                RenderSettings.ambientIntensity = 1 - t;
                if (t >= 1.0f)
                {
                    BackgroundEnvironmnet.LightSwitch(false);
                }
            }

            if (t >= 1.0f)
            {
                m_LightState = LightState.Night;
            }
            BackgroundEnvironmnet.GetInstance().ambientDict[Environment] = 1 - t;
            BackgroundEnvironmnet.GetInstance().cameraBackDict[Environment] = Color.Lerp(lightOnBack, lightOffBack, t).a;
        }

        if (!playerGot)
        {
            players = MapManager.GetPlayers();
            playerGot = true;
        }

        // Each spot light hovers lightHeight above its player, pointing down from the 90-degree
        // rotation set in Init.
        for (int i = 0; i < numLight; ++i)
        {
            playerSpotLights[i].transform.position = new Vector3(players[i].transform.position.x,
                players[i].transform.position.y + lightHeight,
                players[i].transform.position.z);
        }

        LightCounter += timeStep;

        if (IsLightOn)
        {
            // Darkening needs the on period to have passed. In countdown games it also needs more
            // time left than the stored off period. Subtracting rather than zeroing keeps any
            // overshoot: a counter of 12.03 against a 12 s period carries 0.03 s. If LightOff
            // declines outside Play, the counter has still been reset, so the next attempt comes a
            // full period later.
            if (LightCounter >= LightOnPeriod &&
                (m_GameManager.GameObjective != LevelSettings.GameObjective.Countdown ||
                 m_GameManager.CountdownTimer > LightOffPeriod))
            {
                LightCounter -= LightOnPeriod;
                LightOffPeriod = randomLightOffPeriod();
                LightOff();
            }
        }
        else
        {
            if (LightCounter >= LightOffPeriod)
            {
                LightCounter -= LightOffPeriod;
                LightOnPeriod = randomLightOnPeriod();
                LightOn();
            }
        }

    }

    /// <summary>
    /// LightOn only acts from Night, so this restores light only if the map is fully dark.
    /// </summary>
    public override void Terminate()
    {
        LightOn();
    }

    /// <summary>
    /// Sets the timer to the full fade time and ticks with zero time, so every light effect jumps
    /// to fully lit at once.
    /// </summary>
    public override void Exit()
    {
        m_LightState = LightState.Brightening;
        m_LightChangeTimer = switchOnTime;
        _Update(0);
    }

    public override void Init(GameManager gameManager, ModeManager modeManager)
    {
        m_GameManager = gameManager;
        m_ModeManager = modeManager;

        numLight = MapManager.GetPlayers().Count;
        playerSpotLights = new GameObject[numLight];
        for (int i = 0; i < numLight; ++i)
        {
            // One spot light per player, created disabled and facing straight down.
            playerSpotLights[i] = Instantiate(lightPrefab, Vector3.zero, Quaternion.identity);
            playerSpotLights[i].transform.rotation = Quaternion.Euler(90, 0, 0);
            playerSpotLights[i].GetComponent<Light>().enabled = false;
        }

        m_LightOriginalIntensities = new List<float>();
        foreach(var light in m_LightsToBeTurnedOff)
        {
            m_LightOriginalIntensities.Add(light.intensity);
        }

        lightOnBack = Camera.main.backgroundColor;

        m_MainLightOriginalIntensity = m_MainLight.intensity;

        LightCounter = 0;
        LightOnPeriod = randomLightOnPeriod();
        LightOffPeriod = randomLightOffPeriod();
    }
    #endregion


    /// <summary>
    /// Ignored unless fully dark, so a fade to dark that is still running can't be reversed
    /// halfway. It turns off the reverb and brings music back to full volume over the fade time.
    /// </summary>
    public void LightOn()
    {
        if (m_LightState != LightState.Night) return;

        m_LightChangeTimer = 0;

        soundEffectFilter.enabled = false;

        AudioManager.ChangeMusicInGameVolume(1.0f, switchOnTime);
        m_LightState = LightState.Brightening;
        if (OnModeDeactivate != null)
        {
            OnModeDeactivate(this);
        }
    }

    public void LightOff()
    {
        // Only starts while the game is in Play, and does not check the current light state. Spot
        // lights are switched on here at angle 0 and widen as the dark fade runs.
        if (GameUpdater.Instance.GameState != InGameState.Play) return;

        for (int i = 0; i < numLight; ++i)
        {
            playerSpotLights[i].GetComponent<Light>().enabled = true;
        }

        m_LightChangeTimer = 0;

        soundEffectFilter.enabled = true;

        // Music fades down over twice the light fade time.
        AudioManager.ChangeMusicInGameVolume(lightOffMusicVolume, switchOffTime * 2);
        m_LightState = LightState.Darkening;
        if (OnModeActivate != null)
        {
            OnModeActivate(this);
        }
    }

    /// <summary>
    /// A progress of 0 is dark and 1 is the original brightness; 0.5 on a light that started at 2
    /// gives 1. Listed lights pair by index with the intensities recorded in Init.
    /// </summary>
    private void changeLightIntensity(float progress)
    {
        m_MainLight.intensity = Mathf.Lerp(0.0f, m_MainLightOriginalIntensity, progress);

        int count = 0;
        foreach(var light in m_LightsToBeTurnedOff)
        {
            light.intensity = Mathf.Lerp(0.0f, m_LightOriginalIntensities[count], progress);
            ++count;
        }
    }


    private float randomLightOnPeriod()
    {
        // Gives a period between the base and 1.5 times the base, which is 10 to 15 s lit and 6 to
        // 9 s dark with the default values.
        return m_LightOnPeriod + (m_LightOnPeriod / 2) * Random.Range(0.0f, 1.0f);
    }

    private float randomLightOffPeriod()
    {
        return m_LightOffPeriod + (m_LightOffPeriod / 2) * Random.Range(0.0f, 1.0f);
    }


}

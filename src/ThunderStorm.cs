/*
 * Runs a thunderstorm game mode as a cycle of DISABLE, STARTING, RAINING and FINISHING, advanced
 * by _Update with one shared stateCounter. STARTING darkens the camera background and ambient
 * light while the rain particles play. RAINING places umbrellas near the players, and when it ends
 * every player lacking UmbrellaAttribute is set Dead. FINISHING then brightens the scene back.
 * Init must run first, because it reads the players and map, captures the camera colour and
 * instantiates the RainManager. Terminate clears the umbrellas and turns the current brightness
 * into a counter, so _EndGameUpdate can finish the fade from where it stopped.
 */
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;

public class ThunderStorm : ModeParent
{

    public override LevelSettings.GameEnvironment Environment
    {
        get
        {
            return LevelSettings.GameEnvironment.ThunderStorm;
        }
    }

    /// <summary>
    /// Camera background captured in Init; the finish fade returns to this colour.
    /// </summary>
    private Color lightOnBack;

    [Header("Prefab")]
    [SerializeField]
    GameObject UmbrellaObject;
    /********** Prefab **********/
    [SerializeField]
    private RainManager m_RainPrefab;

    /********* Settings *********/
    [Header("Reference")]
    [Header("Settings")]
    [SerializeField]
    private float rainLightRatio = 0.5f;
    /// <summary>
    /// Background colour at full storm; the start fade moves toward it and the finish fade moves
    /// away from it.
    /// </summary>
    [SerializeField]
    private Color lightOffBack;

    /// <summary>
    /// Seconds of calm before each storm; Init replaces this value according to the game objective.
    /// </summary>
    private float averageRainInterval = 8;
    private float nowInterval;
    /// <summary>
    /// While intervalRandomRange is at its default 0, Random.Range(-0, 0) returns 0, so nowInterval
    /// equals averageRainInterval.
    /// </summary>
    private float intervalRandomRange;
    private float startDuration = 1.5f;
    private float endDuration = 1.5f;
    private float averageRainDuration = 6;  // rainDuration = averageRainDuration + Random.Range(-rainRandomRange, rainRandomRange)
    /// <summary>
    /// Drawn again each round by SetRoundTime, so 6 ± 1 gives 5 to 7 seconds; this value also sets
    /// how long the umbrella effect lasts.
    /// </summary>
    private float rainDuration = 6;
    private float rainRandomRange = 1;
    /// <summary>
    /// Time spent in the current state; every transition resets it to 0, and Terminate reuses it
    /// for the end-game fade.
    /// </summary>
    private float stateCounter;
    private int[] mapSize = new int[2];
    /// <summary>
    /// Candidate umbrella cells must lie from spawnMinDis to spawnMaxDis HDis from their nearest
    /// player. On the first pass, chosen cells must also be at least minMutualDis apart.
    /// </summary>
    private int spawnMinDis = 4;
    private int spawnMaxDis = 15;
    private int minMutualDis = 5;


    /*********  debug   *********/
    [Header("Debug")]
    [SerializeField]
    UnityEngine.UI.Text testText;
    /// <summary>
    /// Umbrella objects spawned during this storm, destroyed when the rain ends or the mode
    /// terminates.
    /// </summary>
    private List<GameObject> currentUmbrellas = new List<GameObject>();

    private RainManager m_Rain;
    private StormState currentState;

    private ReadOnlyCollection<GridBase> m_Grids;
    private List<PlayerController> players;

    /// <summary>
    /// Holds 1 minus the start progress during STARTING and the finish progress during FINISHING;
    /// it stays 0 through RAINING and 1 after a finish.
    /// </summary>
    private float lightRatio = 0.0f;

    public enum StormState
    {
        DISABLE,
        STARTING,
        RAINING,
        FINISHING
    }


    /// <summary>
    /// Called in Init and after each finish, so every round gets fresh timing.
    /// </summary>
    private void SetRoundTime()
    {
        nowInterval = averageRainInterval + UnityEngine.Random.Range(-intervalRandomRange, intervalRandomRange);
        rainDuration = averageRainDuration + UnityEngine.Random.Range(-rainRandomRange, rainRandomRange);
    }

    /// <summary>
    /// Lists the positions of all map grids whose GridGroup SpawnGridGroupChecker allows for
    /// umbrellas, without regard to where the players are.
    /// </summary>
    public List<Vector2Int> GetAvailablePositions()
    {
        List<Vector2Int> availablePositions = new List<Vector2Int>();
        ReadOnlyCollection<GridBase> grids = MapManager.Instance.Grids;
        int mapX = MapManager.GetMapX();
        int mapY = MapManager.GetMapY();
        foreach (GridBase grid in grids)
        {
            if(SpawnGridGroupChecker.Instance.IsSpawnable(SpawnType.Umbrella , grid.GridGroup))
            {
                availablePositions.Add(grid.Position);
            }
        }
        return availablePositions;
    }

    public override void Init(GameManager gameManager, ModeManager modeManager)
    {
        this.m_GameManager = gameManager;
        this.m_ModeManager = modeManager;
        currentState = StormState.DISABLE;

        // Countdown games space storms at a sixth of the countdown, clamped to 6..15: 60 gives 10,
        // 120 gives 15 and 24 gives 6. Other objectives use 8.
        switch (m_GameManager.GameObjective)
        {
            case LevelSettings.GameObjective.Countdown:
                averageRainInterval = m_GameManager.CountdownTime / 6.0f;
                if (averageRainInterval > 15)
                    averageRainInterval = 15;
                if (averageRainInterval < 6)
                    averageRainInterval = 6;
                break;

            default:
                averageRainInterval = 8;
                break;
        }
        players = MapManager.GetPlayers();
        mapSize[0] = MapManager.GetMapX();
        mapSize[1] = MapManager.GetMapY();
        // Read before any fade has run, so the camera colour at Init is the one restored after
        // each storm.
        lightOnBack = Camera.main.backgroundColor;

        // Must come before any _Update call, because DISABLE compares against nowInterval.
        SetRoundTime();
        initRain();

    }

    private void initRain()
    {
        float gridOffset = MapManager.GetGridWorldOffset();
        // Uses the larger map side. For example, a 12x8 map with grid offset 1 gives 12 world
        // units, so ripples cover 12 and rain covers 36. The rain rate then becomes (36/20)^2 =
        // 3.24 times its base, halved by the default 0.5 multiplier.
        int map_size = (MapManager.GetMapX() > MapManager.GetMapY()) ? MapManager.GetMapX() : MapManager.GetMapY();
        float map_size_world = gridOffset * map_size;
        m_Rain = Instantiate(m_RainPrefab, Vector3.zero, Quaternion.identity, this.transform);
        m_Rain.RipplePlaneScale = map_size_world;
        m_Rain.RainPlaneScale = 3.0f * map_size_world;
    }

    private void UpdateStartEffect(float deltaTime)
    {
        // The clamped start progress p becomes lightRatio 1 - p and stormRatio p, so the scene
        // darkens as p rises.
        lightRatio = (stateCounter / startDuration) > 1 ? 1 : stateCounter / startDuration;
        lightRatio = 1 - lightRatio;
        float stormRatio = 1 - lightRatio;

        var currentLight = RenderSettings.ambientIntensity;
        // The background is written only when its interpolated alpha is below the value
        // CheckMinCameraBack returns for this environment.
        if (Color.Lerp(lightOnBack, lightOffBack, stormRatio).a < BackgroundEnvironmnet.GetInstance().CheckMinCameraBack(Environment))
        {
            Camera.main.backgroundColor = Color.Lerp(lightOnBack, lightOffBack, stormRatio);
        }

        // Ambient falls from 1 to rainLightRatio, giving 0.75 halfway with the default 0.5. It is
        // applied only when below the CheckMinAmbient value.
        if ((1 - (1 - rainLightRatio) * stormRatio) < BackgroundEnvironmnet.GetInstance().CheckMinAmbient(Environment))
        {
            BackgroundEnvironmnet.LightSwitch(1 - (1 - rainLightRatio) * stormRatio);
            RenderSettings.ambientIntensity = 1 - (1 - rainLightRatio) * stormRatio;
            if (lightRatio >= 1)
                BackgroundEnvironmnet.LightSwitch(rainLightRatio);
        }
        // Both dictionaries receive the computed values every frame, even when the camera and
        // ambient were left unchanged.
        BackgroundEnvironmnet.GetInstance().ambientDict[Environment] = 1 - (1 - rainLightRatio) * stormRatio;
        BackgroundEnvironmnet.GetInstance().cameraBackDict[Environment] = Color.Lerp(lightOnBack, lightOffBack, stormRatio).a;
    }

    private void UpdateFinishEffect(float deltaTime)
    {
        // Finish progress rises from 0 to 1 over endDuration and is also published as
        // lightSwitchRatio.
        lightRatio = (stateCounter / endDuration) > 1 ? 1 : stateCounter / endDuration;
        BackgroundEnvironmnet.GetInstance().lightSwitchRatio = lightRatio;

        if (Color.Lerp(lightOffBack, lightOnBack, lightRatio).a < BackgroundEnvironmnet.GetInstance().CheckMinCameraBack(Environment))
        {
            Camera.main.backgroundColor = Color.Lerp(lightOffBack, lightOnBack, lightRatio);
        }

        // Ambient climbs from rainLightRatio back to 1, reversing the start curve, under the same
        // CheckMinAmbient gate.
        if ((rainLightRatio + (1 - rainLightRatio) * lightRatio) < BackgroundEnvironmnet.GetInstance().CheckMinAmbient(Environment))
        {
            BackgroundEnvironmnet.LightSwitch(rainLightRatio + (1 - rainLightRatio) * lightRatio);
            RenderSettings.ambientIntensity = rainLightRatio + (1 - rainLightRatio) * lightRatio;
            // At the end of the fade the light switch is set fully on.
            if (lightRatio >= 1)
                BackgroundEnvironmnet.LightSwitch(1);
        }

        BackgroundEnvironmnet.GetInstance().ambientDict[Environment] = rainLightRatio + (1 - rainLightRatio) * lightRatio;
        BackgroundEnvironmnet.GetInstance().cameraBackDict[Environment] = Color.Lerp(lightOffBack, lightOnBack, lightRatio).a;

    }

    private void UpdateRainEffect(float deltaTime)
    {

    }

    private bool StrikePlayer(int identity)
    {
        return MapManager.GetPlayer(identity).ChangeStatus(StatusManager.StatusIdentity.Dead);
    }

    private void SpawnUmbrella()
    {
        List<Vector2Int> availablePositions = GetAvailablePositions();
        List<Vector2Int> copyPos = new List<Vector2Int>(availablePositions);
        List<Vector2Int> spawnPoint = new List<Vector2Int>();
        // Two players get 1 umbrella, and four players get 3.
        int spawnNumber = players.Count < 3 ? 1 : players.Count - 1;

        // Iterates backwards so RemoveAt does not skip the element that shifts into the freed
        // slot. With no players, minDis stays int.MaxValue and every candidate is dropped.
        for (int x = copyPos.Count - 1; x >= 0; x--)
        {
            Vector2Int v = copyPos[x];
            int minDis = int.MaxValue;
            foreach (PlayerController p in players)
            {
                if (HDis(p.Position, v) < minDis)
                    minDis = HDis(p.Position, v);
            }
            if (minDis < spawnMinDis || minDis > spawnMaxDis)
                copyPos.RemoveAt(x);
        }

        bool dis_qualify;
        // Each of the spawnNumber attempts draws one candidate. A draw too close to an already
        // chosen point is discarded without a retry and stays in copyPos.
        for (int i = 0; i < spawnNumber; i++)
        {

            if (copyPos.Count <= 0)
                break;
            int idx = UnityEngine.Random.Range(0, copyPos.Count);
            Vector2Int pos = copyPos[idx];
            dis_qualify = true;
            for (int j = 0; j < spawnPoint.Count; j++)
            {
                if (HDis(pos, spawnPoint[j]) < minMutualDis)
                {
                    dis_qualify = false;
                    break;
                }
            }
            if (dis_qualify)
            {
                spawnPoint.Add(pos);
                copyPos.Remove(pos);
                availablePositions.Remove(pos);
            }
        }
        // Fills any shortfall from the distance-filtered candidates, this time without the spacing
        // check.
        for (int i = spawnPoint.Count; i < spawnNumber; i++)
        {
            if (copyPos.Count <= 0)
                break;
            int idx = UnityEngine.Random.Range(0, copyPos.Count);
            spawnPoint.Add(copyPos[idx]);
        }
        // Fills whatever is still missing from every spawnable position, ignoring distance to
        // players.
        for (int i = spawnPoint.Count; i < spawnNumber; i++)
        {
            if (availablePositions.Count <= 0)
                break;
            int idx = UnityEngine.Random.Range(0, availablePositions.Count);
            spawnPoint.Add(availablePositions[idx]);
        }



        for (int i = 0; i < spawnPoint.Count; i++)
        {
            GridEffectHolder gridEffect = MapManager.GetGrid(spawnPoint[i]).GridEffectHolder;
            // The effect lasts rainDuration + 0.1, slightly longer than the RAINING phase that
            // begins in the same frame.
            UmbrellaEffect umbrellaEffect = new UmbrellaEffect(rainDuration + 0.1f);
            // The umbrella object sits 0.5 above the grid effect holder and is tracked so it can
            // be destroyed later.
            GameObject umbrela = Instantiate(UmbrellaObject, gridEffect.transform.position + new Vector3(0, 0.5f, 0), Quaternion.identity);
            umbrellaEffect.SetUmbrellaPrefab(umbrela);
            gridEffect.AddEffect(umbrellaEffect);
            currentUmbrellas.Add(umbrela);
        }
    }

    public override void _Update(float deltaTime)
    {
        switch (currentState)
        {
            case StormState.DISABLE:
                testText.text = "Disable";
                stateCounter += deltaTime;
                if (stateCounter >= nowInterval)
                {
                    // In a countdown game, no storm starts once less than start plus rain time
                    // remains, for example under 7.5 s with durations 1.5 and 6. The counter keeps
                    // running, so this check repeats every frame.
                    if (m_GameManager.GameObjective == LevelSettings.GameObjective.Countdown && m_GameManager.CountdownTimer < rainDuration + startDuration)
                        break;
                    currentState = StormState.STARTING;
                    stateCounter = 0;
                    // Rain particles start together with the darkening fade, before any umbrellas
                    // appear.
                    m_Rain.State = RainManager.RainState.Raining;
                    if (OnModeActivate != null)
                        OnModeActivate(this);
                }
                break;
            case StormState.STARTING:
                {   
                    testText.text = "Starting";
                    stateCounter += deltaTime;
                    UpdateStartEffect(deltaTime);
                    if (stateCounter >= startDuration)
                    {
                        currentState = StormState.RAINING;
                        stateCounter = 0;
                        // Umbrellas appear only once the scene is fully dark.
                        SpawnUmbrella();
                        /*  Spawn Umbrella  */
                    }
                    break;
                }
            case StormState.RAINING:
                {   
                    testText.text = "Raining";
                    stateCounter += deltaTime;
                    UpdateRainEffect(deltaTime);
                    if (stateCounter >= rainDuration)
                    {
                        // Umbrellas are removed and unsheltered players are struck in the same
                        // frame the rain phase ends; a player counts as sheltered only while
                        // holding UmbrellaAttribute.
                        currentState = StormState.FINISHING;
                        stateCounter = 0;
                        if (OnModeDeactivate != null)
                            OnModeDeactivate(this);

                        /********** Destroy Umbrella GameObject  *************/
                        if (currentUmbrellas != null)
                        {
                            foreach (GameObject item in currentUmbrellas)
                            {
                                Destroy(item);
                            }
                        }
                        currentUmbrellas.Clear();

                        foreach (PlayerController pc in players)
                        {
                            if (!pc.HasAttribute(typeof(UmbrellaAttribute)))
                            {
                                StrikePlayer(pc.Identity);
                            }
                        }
                    }
                    break;
                }

            case StormState.FINISHING:
                testText.text = "Finishing";
                stateCounter += deltaTime;
                UpdateFinishEffect(deltaTime);
                if (stateCounter >= endDuration)
                {
                    currentState = StormState.DISABLE;
                    stateCounter = 0;
                    // Particles stop only after the brightening fade, and SetRoundTime then draws
                    // the next round's timing.
                    m_Rain.State = RainManager.RainState.None;
                    SetRoundTime();
                }
                break;
            default:
                break;

        }

    }

    public override void _EndGameUpdate(float deltaTime)
    {
        // Resumes the finish fade from the counter Terminate derived; here the counter advances
        // after the update, unlike in _Update.
        if (stateCounter < endDuration)
        {
            UpdateFinishEffect(deltaTime);
            stateCounter += deltaTime;
        }
    }

    public override void Terminate()
    {
        /*  Destory All Umbrella Items  */
        if (currentUmbrellas != null)
        {
            foreach (GameObject item in currentUmbrellas)
            {
                Destroy(item);
            }
        }
        currentUmbrellas.Clear();

        if (currentState != StormState.DISABLE)
        {
            currentState = StormState.DISABLE;
        }
        // Maps the current brightness onto the finish fade. Terminating 0.6 s into a 1.5 s start
        // gives lightRatio 0.6 and a counter of 0.9, so ambient resumes at 0.8 on both curves.
        // During RAINING the counter becomes 0, a full fade; after a finish it becomes
        // endDuration, so no fade runs.
        stateCounter = lightRatio * endDuration;
    }

    public override void Exit()
    {
        base.Exit();
    }
}

/*
 * Tracks which joysticks are connected and which are unclaimed, keeps one PlayerInputSet for each
 * of four players, and rebroadcasts device and allocation changes as static events. Init must run
 * first, because it sets the static instance that the static Rewired and scene handlers reach
 * through. Init also sorts existing joysticks into player-owned or idle, loads the glyph table
 * from m_PC_ActionGlyphData and writes the configured default keys. Allocation hands an idle
 * joystick to a player, while release, disconnect and connect move ids between the idle pool and
 * the players.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine.SceneManagement;

public class InputControlManager : MonoBehaviour
{
    private static InputControlManager s_Instance = null;
    public static InputControlManager Instance { get { return s_Instance; } }

    private const string c_DefaultJoystickLayoutName = "Default";
    private const string c_JapanJoystickLayoutName = "JPN-Layout";

    #region events
    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public static event Action<int, InputDevice, JoystickType> OnLastActiveInputDeviceChanged = (a, b, c) => { };
    public static event Action OnMainPlayerPressCancel = () => { };
    public static event Action OnJoystickConnected = () => { };
    public static event Action OnJoystickDisconnected = () => { };
    public static event Action OnAllocateJoystickFailed = () => { };
    public static event Action OnAllocateJoystickSuccess = () => { };
    public static event Action OnReleaseJoystickFailed = () => { };
    public static event Action OnReleaseJoystickSuccess = () => { };
    #endregion

    [Header("Data")]
    [SerializeField] private ActionGlyphTable m_PC_ActionGlyphData = null;
    [SerializeField] private ActionGlyphTable m_NX_ActionGlyphData = null;

    [Header("Reference")]
    [SerializeField] private InputManager m_InputManager;

    private RewiredStandaloneInputModule m_InputModule = null;
    private Dictionary<int, ActionGlyphData> m_ActionGlyphTable = null;
    public InputManager RewiredInputManager { get { return m_InputManager; } }

    /// <summary>
    /// Fixed at four slots to match the loops in Init and SetDefaultKey. Ids outside 0 to 3 make
    /// GetPlayerInputSet throw.
    /// </summary>
    private PlayerInputSet[] m_InputSets = new PlayerInputSet[4];
    private List<int> m_JoystickIds = new List<int>();
    /// <summary>
    /// Holds connected joysticks that no Rewired player owns. Allocation takes ids from the end of
    /// this list.
    /// </summary>
    private List<int> m_IdleJoystickIds = new List<int>();

    //Properties
    public int NumOfJoysticks { get { return m_JoystickIds.Count; } }
    public IEnumerable<int> JoystickIds { get { return m_JoystickIds; } }
    public System.Collections.ObjectModel.ReadOnlyCollection<int> IdleJoystickIds { get { return m_IdleJoystickIds.AsReadOnly(); } }
    public InputDevice MainPlayerLastActiveInputDevice { get { return GetPlayerInputSet(0).LastActiveInputDevice; } }

    public void Init()
    {
        s_Instance = this;

        ReInput.ControllerConnectedEvent += handleOnJoystickConnected;
        ReInput.ControllerDisconnectedEvent += handleOnJoystickDisconnected;
        SceneLoadingManager.OnActiveSceneChanged += handleOnActiveSceneChanged;

        for (int i = 0; i < 4; i++)
        {
            m_InputSets[i] = new PlayerInputSet(i);
            // Copying the loop counter gives each handler its own player index. Capturing i
            // directly would share one variable that ends at 4.
            int id = i;
            m_InputSets[i].OnLastActiveInputDeviceChanged += (InputDevice device, JoystickType joystickType) => { OnLastActiveInputDeviceChanged(id, device, joystickType); };
        }

        foreach (Joystick joystick in ReInput.controllers.Joysticks)
        {
            int joystickId = joystick.id;
            m_JoystickIds.Add(joystickId);
            bool addToPlayer = false;
            foreach (Player player in ReInput.players.Players)
            {
                if (player.controllers.ContainsController(ControllerType.Joystick, joystickId))
                {
                    // Assumes every Rewired player id is in 0 to 3, so it can index the four input
                    // sets.
                    m_InputSets[player.id].AutoUseJoystick(joystickId);
                    addToPlayer = true;
                }
            }
            if (!addToPlayer) m_IdleJoystickIds.Add(joystickId);
        }

        m_InputModule = FindObjectOfType<RewiredStandaloneInputModule>();
        m_ActionGlyphTable = m_PC_ActionGlyphData.GetTable();

        SetDefaultKey();
        ReInput.userDataStore.Load();
    }

    public bool SetDefaultKey()
    {
        bool set = false;
        for (int i = 0; i < 4; i++)
        {
            // Uses keyboard map category 0 in the Default layout. Only its first four button maps
            // are compared with row i of the configured key table.
            KeyboardMap defaultMap = ReInput.players.GetPlayer(i).controllers.maps.GetMap<KeyboardMap>(0, c_DefaultJoystickLayoutName, c_DefaultJoystickLayoutName);
            for (int j = 0; j < 4; j++) if (defaultMap.ButtonMaps[j].keyCode != Configuration.s_Control_KeyboardKey[i, j])
                {
                    defaultMap.ButtonMaps[j].keyCode = Configuration.s_Control_KeyboardKey[i, j];
                    set = true;
                }
        }
        // True when at least one key was overwritten, false if every map already matched.
        return set;
    }

    public void _Update(float timeStep)
    {
        if (m_InputSets[0].RewiredPlayer.GetButtonDown("UIBack") || m_InputSets[0].RewiredPlayer.GetButtonDown("UICancel"))
        {
            OnMainPlayerPressCancel();
        }
    }

    public PlayerInputSet GetPlayerInputSet(int id) { return m_InputSets[id]; }
    public IList<Joystick> GetPlayerJoysticks(int id) { return ReInput.players.GetPlayer(id).controllers.Joysticks; }

    public ActionGlyphData GetActionGlyphData(int actionId)
    {
        ActionGlyphData glyph = null;
        // On a miss it logs the action's name and returns null, so callers must handle a missing
        // glyph.
        if (!m_ActionGlyphTable.TryGetValue(actionId, out glyph))
        {
            Debug.LogWarning("The corresponding action glyph is not found - " + ReInput.mapping.GetAction(actionId).name);
        }
        return glyph;
    }

    public bool AllocateJoystickForPlayer(int playerId, out int o_Id)
    {
        if (m_IdleJoystickIds.Count > 0)
        {
            // Takes the most recently added idle id, so the joystick released or connected last is
            // the first handed out.
            o_Id = m_IdleJoystickIds[m_IdleJoystickIds.Count-1];
            m_IdleJoystickIds.RemoveAt(m_IdleJoystickIds.Count - 1);
            ReInput.players.GetPlayer(playerId).controllers.AddController(ControllerType.Joystick, o_Id, true);
            OnAllocateJoystickSuccess();
            return true;
        }

        // With no idle joystick the out id is -1 and the failure event fires.
        o_Id = -1;
        OnAllocateJoystickFailed();
        return false;
    }

    public bool ReleaseJoystickFromPlayer(int playerId, int joystickId)
    {
        // Only a connected joystick that this player currently owns can go back to the idle pool.
        // Anything else fires the failure event.
        if (m_JoystickIds.Contains(joystickId) && ReInput.players.GetPlayer(playerId).controllers.ContainsController(ControllerType.Joystick, joystickId))
        {
            m_IdleJoystickIds.Add(joystickId);
            ReInput.players.GetPlayer(playerId).controllers.RemoveController(ControllerType.Joystick, joystickId);
            OnReleaseJoystickSuccess();
            return true;
        }

        OnReleaseJoystickFailed();
        return false;
    }

    private static void handleOnActiveSceneChanged(Scene from, Scene to)
    {
        // In each new scene the input module is found again and pointed at this manager's Rewired
        // InputManager. A scene without one is left alone.
        Instance.m_InputModule = FindObjectOfType<RewiredStandaloneInputModule>();
        if (Instance.m_InputModule != null)
        {
            Instance.m_InputModule.RewiredInputManager = Instance.RewiredInputManager;
        }
    }
    private static void handleOnJoystickConnected(ControllerStatusChangedEventArgs controllerArgs)
    {
        if (controllerArgs.controllerType != ControllerType.Joystick) return;

        int id = controllerArgs.controllerId;

        // Works the same way as Init: a joystick Rewired already gave a player is adopted by that
        // player's input set, and otherwise it joins the idle pool.
        Instance.m_JoystickIds.Add(id);

        bool addToPlayer = false;
        foreach (Player player in ReInput.players.Players)
        {
            if (player.controllers.ContainsController(ControllerType.Joystick, id))
            {
                Instance.GetPlayerInputSet(player.id).AutoUseJoystick(id);
                addToPlayer = true;
            }
        }

        if (!addToPlayer)
        {
            Instance.m_IdleJoystickIds.Add(id);
        }

        OnJoystickConnected();
    }
    private static void handleOnJoystickDisconnected(ControllerStatusChangedEventArgs controllerStatus)
    {
        if (controllerStatus.controllerType != ControllerType.Joystick) return;

        int id = controllerStatus.controllerId;
        Instance.m_JoystickIds.Remove(id);

        if (Instance.m_IdleJoystickIds.Contains(id)) Instance.m_IdleJoystickIds.Remove(id);

        // Only the first input set using this joystick falls back to keyboard, because the loop
        // breaks after one match.
        foreach (PlayerInputSet inputSet in Instance.m_InputSets)
        {
            if (inputSet.JoystickId == id)
            {
                inputSet.AutoUseKeyboard();
                break;
            }
        }

        OnJoystickDisconnected();
    }
}

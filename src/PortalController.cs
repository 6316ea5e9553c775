/*
 * Implements a teleport tile. When a player enters an available entrance or bi-directional portal,
 * it picks a random free exit in the same teleport group, moves the player there and locks both
 * portals. A locked portal counts its recharge timer up each update and unlocks once it passes the
 * recharge time. The candidate exit list is built once on first query and cached, while the
 * free/occupied table is recomputed on every call. The availability and timer setters raise events
 * only when the value changes. Filtering reads other portals' Type and group, so all portals must
 * be set up before the first query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class PortalController : GridComponent
{
    /// <summary>
    /// Control whether the teleport is bi-directional, entrance-only or exit-only
    /// </summary>
    public enum TeleportType
    {
        BI_DIRECT,
        ENTRANCE,
        EXIT,
    }

    #region Events
    /// <summary>
    /// param1 = start progress (0f, 1f), param2 = end progress (0f, 1f)
    /// </summary>
    public event Action<float, float> OnPortalRechargeProgressChanged = (a, b) => {};
    /// <summary>
    /// Raised with the new value only when availability actually flips; the empty default handlers
    /// let Invoke run without a null check.
    /// </summary>
    public event Action<bool> OnPortalAvailabilityChanged = (a) => {};
    /// <summary>
    /// Carries the teleported player's identity and the destination grid position.
    /// </summary>
    public event Action<int, Vector2Int> OnTeleportPlayerTo = (a, b) => {};
    #endregion

    #region Public Properties
    public TeleportType Type { get; private set; }

    /// <summary>
    /// Seconds since the portal became unavailable. The setter reports previous and new clamped
    /// fractions; for example, with a recharge time of 5, going 2→2.5 raises (0.4, 0.5).
    /// </summary>
    public float RechargeTimer
    {
        get
        {
            return m_RechargeTimer;
        }
        private set
        {
            var prev = m_RechargeTimer;
            m_RechargeTimer = value;

            if (prev != value)
                OnPortalRechargeProgressChanged.Invoke(
                    Mathf.Clamp01(prev  / m_RechargeTime),
                    Mathf.Clamp01(value / m_RechargeTime));
        }
    }
    /// <summary>
    /// Fraction 0..1 of the recharge. onInit sets the timer to the full time, so a fresh portal
    /// reads 1.
    /// </summary>
    public float RechargeProgress => Mathf.Clamp01(RechargeTimer / m_RechargeTime);
    /// <summary>
    /// On a change to false, the timer resets to 0 before the event, so listeners see progress 0
    /// when they handle it.
    /// </summary>
    public bool IsAvailable
    {
        get { return m_IsAvailable; }
        private set
        {
            var prev = m_IsAvailable;
            m_IsAvailable = value;

            if (prev != value)
            {
                if (value == false)
                    RechargeTimer = 0f;

                OnPortalAvailabilityChanged.Invoke(value);
            }
        }
    }
    #endregion

    #region Private Properties
    #endregion

    #region References
    #endregion

    #region Settings
    #endregion

    #region Private Member
    private float m_RechargeTime = 5f;
    private int m_TeleportGroup;
    private bool m_IsAvailable = true;
    private float m_RechargeTimer = 0f;

    /// <summary>
    /// Cached lazily by GetAllPossibleExits and never rebuilt; m_AvailableExitsTable is indexed in
    /// parallel with it.
    /// </summary>
    private List<PortalController> m_AllPossibleExits;
    private List<bool> m_AvailableExitsTable;
    #endregion

    #region Getters & Setters
    #endregion

    #region MonoBehaviour Functions
    #endregion

    #region GridComponent Interface Methods
    protected override void onAwake()
    {

    }
    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnSetupParameters += onInit;
        gridBase.OnUpdate += onUpdate;
        gridBase.OnPlayerEnter += handleOnPlayerEnter;
    }
    #endregion

    #region Other Methods

    /// <summary>
    /// An unmatched Type value leaves Type at its default, BI_DIRECT. The recharge time is fixed at
    /// 5 s whatever the parameters say.
    /// </summary>
    private void onInit(Dictionary<string, int> parameters)
    {
        m_RechargeTime = 5f;
        m_TeleportGroup = parameters["TeleportGroup"];

        var type = parameters["Type"];
        switch (type)
        {
            case (int)TeleportType.BI_DIRECT:
                Type = TeleportType.BI_DIRECT;
                break;

            case (int)TeleportType.ENTRANCE:
                Type = TeleportType.ENTRANCE;
                break;

            case (int)TeleportType.EXIT:
                Type = TeleportType.EXIT;
                break;
        }

        RechargeTimer = m_RechargeTime;
    }
    /// <summary>
    /// The timer only advances while locked. Unlocking needs the timer strictly above 5 s, and the
    /// timer is not reset then, so progress stays at 1 until the next lock.
    /// </summary>
    private void onUpdate(float timeStep)
    {
        if (!IsAvailable)
        {
            RechargeTimer += timeStep;
            if (RechargeTimer > m_RechargeTime)
            {
                UnlockPortal();
            }
        }
    }

    /// <summary>
    /// identity is the entering player. EXIT portals match no case, so entering one does nothing.
    /// </summary>
    private void handleOnPlayerEnter(int identity)
    {
        if (IsAvailable == false)
            return;

        switch (Type)
        {
            case TeleportType.BI_DIRECT:
            case TeleportType.ENTRANCE:
                {
                    var availableExits = GetAllAvailableExits();
                    var count = availableExits.Count;

                    if (count >= 1)
                    {
                        var randomIndex = UnityEngine.Random.Range(0, count);
                        var exit = availableExits[randomIndex];

                        // Locks the exit first so it cannot be chosen again; this portal locks
                        // last, after the player has left the grid.
                        exit.IsAvailable = false;
                        MapManager.GetPlayer(identity).TeleportTo(exit.Grid.Position);

                        OnTeleportPlayerTo.Invoke(identity, exit.Grid.Position);

                        Grid.Leave(identity);

                        IsAvailable = false;
                    }
                    else
                    {
                        // With no free exit the portal stays available; the value is already true
                        // here, so no event fires.
                        IsAvailable = true;
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// Keeps portals of the same teleport group that are EXIT type, or BI_DIRECT when this portal
    /// is BI_DIRECT too. Iterating backwards lets RemoveAt run without skipping entries.
    /// </summary>
    public ReadOnlyCollection<PortalController> GetAllPossibleExits()
    {        
        if (m_AllPossibleExits == null)
        {
            m_AllPossibleExits = new List<PortalController>(MapManager.GetTeleportGrids());
            for (int i = m_AllPossibleExits.Count - 1; i >= 0 ; i--)
            {
                var exitPortalController = m_AllPossibleExits[i];
                var exitType = exitPortalController.Type;
                bool isSameTeleportGroup = exitPortalController.m_TeleportGroup == m_TeleportGroup;
                bool isValidTeleport =
                    (Type == TeleportType.BI_DIRECT && exitType == TeleportType.BI_DIRECT) ||
                    (exitType == TeleportType.EXIT);
                if (!isSameTeleportGroup || !isValidTeleport)
                    m_AllPossibleExits.RemoveAt(i);
            }

            // Sized to match the filtered list; GetAvailableExitsTable overwrites the values.
            m_AvailableExitsTable = new List<bool>();
            for (int i = 0; i < m_AllPossibleExits.Count; i++)
            {
                m_AvailableExitsTable.Add(true);
            }
        }

        return m_AllPossibleExits.AsReadOnly();
    }

    /// <summary>
    /// Requires GetAllPossibleExits to have run first, since it reads the cached list. An exit is
    /// enterable when it is available, its grid has no occupier (negative value), and no player
    /// stands on its position. The same list is reused, so earlier returned views show later
    /// values.
    /// </summary>
    public ReadOnlyCollection<bool> GetAvailableExitsTable()
    {
        for (int i = 0; i < m_AllPossibleExits.Count; i++)
        {
            var exitPortalController = m_AllPossibleExits[i];
            bool isEnterable = exitPortalController.IsAvailable && exitPortalController.Grid.PlayerOccupier < 0;
            
            foreach (var player in MapManager.GetPlayers())
            {
                isEnterable &= player.Position != exitPortalController.Grid.Position;
            }

            m_AvailableExitsTable[i] = isEnterable;
        }

        return m_AvailableExitsTable.AsReadOnly();
    }

    /// <summary>
    /// Copies the possible exits and removes backwards, so table index i still lines up with entry
    /// i during removal.
    /// </summary>
    public List<PortalController> GetAllAvailableExits()
    {        
        var availableExits = new List<PortalController>(GetAllPossibleExits());
        var avaliabilityTable = GetAvailableExitsTable();

        for (int i = availableExits.Count - 1; i >= 0; --i)
        {
            if (!avaliabilityTable[i])
                availableExits.RemoveAt(i);
        }

        return availableExits;
    }

    /// <summary>
    /// Also called from onUpdate; it re-opens the grid for entry alongside the availability flag.
    /// </summary>
    public void UnlockPortal()
    {
        IsAvailable = true;
        Grid.IsEnterable = true;
    }
    #endregion
}

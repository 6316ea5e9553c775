using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One player's cube on the board. It rolls from tile to tile (MapManager.Depart claims the next
/// tile, MapManager.Arrive enters it when the roll ends), holds the player's status, timed tile
/// buffs, speed and priority, and counts its tiles, coins and ranking.
/// PlayerManager and AIManager step it by hand through _Update and _EndGameUpdate.
/// </summary>
public class PlayerController : MonoBehaviour
{
    #region Events
    // Effects, drivers and UI subscribe in their own Awake, OnEnable or Start, which run before
    // Init, so every event starts with an empty handler and is never reset.
    public event Action<int, int> OnGridCountChanged = (prev, curr) => { };
    public event Action<int, int> OnGameRankingChanged = (prev, curr) => { };
    public event Action<int, int> OnCurrentLocationGridGroupChanged = (prev, curr) => { };
    /// <summary>
    /// Old status (null on the first change), then the new one; raised after the new one's Enter.
    /// </summary>
    public event Action<Status, Status> OnStatusChanged = (oldStatus, newStatus) => { };
    /// <summary>
    /// Old and new combined speed multiplier (status times tile buffs).
    /// </summary>
    public event Action<float, float> OnPlayerSpeedChanged = (oldMultiplier, newMultiplier) => { };
    public event Action<float> OnUpdate = timeStep => { };
    /// <summary>
    /// Whether the spawn was an initial one, and the tile spawned on.
    /// </summary>
    public event Action<bool, Vector2Int> OnPlayerSpawn = (isInitialSpawn, pos) => { };
    public event Action OnPlayerDieCallback = () => { };
    /// <summary>
    /// Victim's identity and the type of what killed it.
    /// </summary>
    public event Action<int, Type> OnPlayerKillCallback = (victim, weaponType) => { };
    public event Action<Item> OnPlayerEatItemCallback = item => { };
    public event Action<int> OnShowEmoji = index => { };
    #endregion

    #region Settings
    /// <summary>
    /// Tiles rolled per second at multiplier 1.
    /// </summary>
    [SerializeField]
    private float m_Speed = 4f;
    #endregion

    /// <summary>
    /// (-1, -1): not on the board.
    /// </summary>
    private static readonly Vector2Int s_OffBoard = new Vector2Int(-1, -1);
    /// <summary>
    /// A player hit while rolling onto an occupied tile rolls this much longer before dying.
    /// </summary>
    private const float c_DelayedDeathTime = 0.1f;
    /// <summary>
    /// Counts moves over all players; see Priority.
    /// </summary>
    private static int s_MoveCount = 0;

    private PlayerManager m_PlayerManager;
    private Skin m_Skin;
    private IMovementModule m_MovementModule;

    private int m_GridCount = 0;
    private int m_GameRanking = 1;
    private int m_CurrentLocationGridGroup = -1;
    private float m_StatusSpeedMultiplier = 1f;
    private float m_GridAttributeSpeedMultiplier = 1f;
    private int m_MovePriority = 0;
    private Color m_MeshColor = Color.white;

    private List<IGridAttribute> m_GridAttributes = new List<IGridAttribute>();

    // Current roll: fraction done, and the edge the cube turns about.
    private float m_MovingProgress;
    private Vector3 m_MovingPivot;
    private Vector3 m_MovingAxis;
    private Vector3 m_MovingTarget;

    private float m_DelayedDeathTimer = 0f;
    private PlayerController m_DelayedKiller;

    // A spawn that found no free spawn tile is tried again on every update.
    private bool m_IsWaitingForSpawn = false;
    private int m_WaitingSpawnGroup = -1;
    private bool m_WaitingSpawnIsRespawn = false;

    #region Identity
    public int Identity { get; set; }
    public int OrderInGame { get; set; }
    public int OrderInMatch { get; set; }
    public string PlayerName { get; set; }
    public int TeamIdentity { get; set; }
    #endregion

    #region Board
    /// <summary>
    /// The tile the player stands on, or, while rolling, the tile it is rolling onto (Depart claims
    /// it before the roll). (-1, -1) while off the board.
    /// </summary>
    public Vector2Int Position { get; set; } = s_OffBoard;

    /// <summary>
    /// The tile being rolled onto, (-1, -1) otherwise; spawns avoid it.
    /// </summary>
    public Vector2Int ExpectedPosition { get; set; } = s_OffBoard;

    public bool IsMoving { get; private set; }

    /// <summary>
    /// Spawn group of the first spawn; -1 means any.
    /// </summary>
    public int InitSpawnGroup { get; set; } = -1;

    /// <summary>
    /// Grid group of the tile last arrived on; the player respawns in this group.
    /// </summary>
    public int CurrentLocationGridGroup
    {
        get { return m_CurrentLocationGridGroup; }
        set
        {
            int prev = m_CurrentLocationGridGroup;
            m_CurrentLocationGridGroup = value;
            if (prev != value)
                OnCurrentLocationGridGroupChanged(prev, value);
        }
    }
    #endregion

    #region Score
    /// <summary>
    /// Tiles owned; MapManager counts it up and down as tiles change owner.
    /// </summary>
    public int GridCount
    {
        get { return m_GridCount; }
        set
        {
            int prev = m_GridCount;
            m_GridCount = value;
            if (prev != value)
                OnGridCountChanged(prev, value);
        }
    }

    /// <summary>
    /// 1 is the lead. Everybody is 1 until PlayerManager ranks the players on the first take-over.
    /// </summary>
    public int GameRanking
    {
        get { return m_GameRanking; }
        set
        {
            int prev = m_GameRanking;
            m_GameRanking = value;
            if (prev != value)
                OnGameRankingChanged(prev, value);
        }
    }

    public int CoinCount { get; set; }
    #endregion

    #region Status
    public Status CurrStatus { get; private set; }

    /// <summary>
    /// Time left of a timed status; the statuses set and count it.
    /// </summary>
    public float StatusTimer { get; private set; }

    public bool IsImmuneToItem { get; set; }

    /// <summary>
    /// -1 reverses every move (Confused).
    /// </summary>
    public int DirectionMultiplier { get; set; } = 1;

    /// <summary>
    /// Added to Priority; Invincible lowers it far below everybody.
    /// </summary>
    public int AdditionalPriority { get; set; }

    /// <summary>
    /// Lower wins: a player rolling onto an occupied tile kills the occupant only if its Priority
    /// is lower. Each move takes a new, lower value than every earlier move, so the player who
    /// moved last wins unless AdditionalPriority says otherwise.
    /// </summary>
    public int Priority
    {
        get { return m_MovePriority + AdditionalPriority; }
    }
    #endregion

    #region Speed
    public float StatusSpeedMultiplier
    {
        get { return m_StatusSpeedMultiplier; }
        set
        {
            float old = SpeedMultiplier;
            m_StatusSpeedMultiplier = value;
            onSpeedMultiplierChanged(old);
        }
    }

    public float GridAttributeSpeedMultiplier
    {
        get { return m_GridAttributeSpeedMultiplier; }
        set
        {
            float old = SpeedMultiplier;
            m_GridAttributeSpeedMultiplier = value;
            onSpeedMultiplierChanged(old);
        }
    }

    private float SpeedMultiplier
    {
        get { return m_StatusSpeedMultiplier * m_GridAttributeSpeedMultiplier; }
    }

    /// <summary>
    /// Tiles rolled per second now.
    /// </summary>
    public float PhysicalSpeed
    {
        get { return m_Speed * SpeedMultiplier; }
    }
    #endregion

    #region Appearance
    public MeshRenderer MainMeshRenderer { get; private set; }
    public List<MeshFilter> MeshFilters { get; private set; }
    public Color PlayerColor { get; set; }

    /// <summary>
    /// The tint of the main mesh; effects change it and set it back to PlayerColor.
    /// </summary>
    public Color MeshColor
    {
        get { return m_MeshColor; }
        set
        {
            m_MeshColor = value;
            if (MainMeshRenderer != null)
                MainMeshRenderer.material.color = value;
        }
    }
    #endregion

    void Awake()
    {
        // The skin's meshes replace these in ChangeAppearance.
        MainMeshRenderer = GetComponentInChildren<MeshRenderer>();
        MeshFilters = new List<MeshFilter>(GetComponentsInChildren<MeshFilter>());
    }

    /// <summary>
    /// Starts a round's state; the manager sets Identity, the orders and the name right after.
    /// </summary>
    public void Init(PlayerManager playerManager)
    {
        m_PlayerManager = playerManager;

        CurrStatus = null;
        StatusTimer = 0f;
        Position = s_OffBoard;
        stopRoll();
        CancelDelayedDeath();
        m_IsWaitingForSpawn = false;
        m_GridAttributes.Clear();

        m_GridCount = 0;
        m_GameRanking = 1;
        m_CurrentLocationGridGroup = -1;
        CoinCount = 0;
        m_StatusSpeedMultiplier = 1f;
        m_GridAttributeSpeedMultiplier = 1f;
        DirectionMultiplier = 1;
        AdditionalPriority = 0;
        IsImmuneToItem = false;
        m_MovePriority = 0;
    }

    /// <summary>
    /// Puts a copy of the skin under the player and tints it.
    /// </summary>
    public void ChangeAppearance(Skin skinPrefab, Color color)
    {
        if (m_Skin != null)
            Destroy(m_Skin.gameObject);

        m_Skin = Instantiate(skinPrefab, transform);
        m_Skin.transform.localPosition = Vector3.zero;
        m_Skin.transform.localRotation = Quaternion.identity;

        MainMeshRenderer = m_Skin.MainMeshRenderer;
        MeshFilters = m_Skin.MeshFilters;
        m_MovementModule = m_Skin.MovementModule;

        PlayerColor = color;
        MeshColor = color;
    }

    #region Status Methods
    public int GetCurrentStatusID()
    {
        return CurrStatus != null ? CurrStatus.Identity : -1;
    }

    public bool IsDead()
    {
        return CurrStatus is Dead;
    }

    public void ResetTimer(float duration)
    {
        StatusTimer = duration;
    }

    public void UpdateTimer(float delta)
    {
        StatusTimer += delta;
    }

    public bool ChangeStatus(StatusManager.StatusIdentity id)
    {
        return ChangeStatus((int)id);
    }

    /// <summary>
    /// Asks for the status with this StatusManager index; returns whether it took effect.
    /// Dead and Idle players are off the board and refuse every status: only Spawn brings them
    /// back. The same status again is entered anew (its timer restarts) only if it IsRefreshable.
    /// Another status replaces the current one unless its Prioirty is higher (lower is stronger, as
    /// with Priority).
    /// </summary>
    public bool ChangeStatus(int id)
    {
        Status next = m_PlayerManager.GetStatus(id);
        Status curr = CurrStatus;

        if (curr != null)
        {
            if (curr is Dead || curr is Idle)
                return false;

            if (curr == next && !next.IsRefreshable)
                return false;

            if (curr != next && next.Prioirty > curr.Prioirty)
                return false;
        }

        setStatus(next);
        return true;
    }

    /// <summary>
    /// Leave the old status, Enter the new one, then tell the listeners.
    /// </summary>
    private void setStatus(Status next)
    {
        Status prev = CurrStatus;
        if (prev != null)
            prev.Leave(this);

        CurrStatus = next;
        next.Enter(this);

        // Dead.Enter took the player off the board, so the roll ends without arriving.
        if (next is Dead)
            stopRoll();

        OnStatusChanged(prev, next);
    }

    private void setStatus(StatusManager.StatusIdentity id)
    {
        setStatus(m_PlayerManager.GetStatus(id));
    }
    #endregion

    #region Update
    public void _Update(float timeStep)
    {
        if (IsMoving && updateRoll(timeStep))
        {
            MapManager.Arrive(Position, this);
        }

        if (m_DelayedDeathTimer > 0f)
        {
            m_DelayedDeathTimer -= timeStep;
            if (m_DelayedDeathTimer <= 0f)
            {
                PlayerController killer = m_DelayedKiller;
                CancelDelayedDeath();
                if (ChangeStatus(StatusManager.StatusIdentity.Dead) && killer != null)
                {
                    killer.OnPlayerKill(Identity, typeof(PlayerController));
                }
            }
        }

        if (m_IsWaitingForSpawn && CurrStatus is Idle)
        {
            Spawn(m_WaitingSpawnGroup, m_WaitingSpawnIsRespawn, false);
        }

        if (CurrStatus != null)
        {
            CurrStatus.Stay(this, timeStep);

            // Alive and Idle last until something else replaces them.
            if (StatusTimer <= 0f)
            {
                if (CurrStatus is Dead)
                    Spawn(CurrentLocationGridGroup, true, false);
                else if (!(CurrStatus is Alive) && !(CurrStatus is Idle))
                    setStatus(StatusManager.StatusIdentity.Alive);
            }
        }

        for (int i = 0; i < m_GridAttributes.Count;)
        {
            IGridAttribute attribute = m_GridAttributes[i];
            attribute._Update(timeStep);
            if (attribute.IsFinished())
            {
                m_GridAttributes.RemoveAt(i);
                attribute.Leave(this);
            }
            else
            {
                i++;
            }
        }

        OnUpdate(timeStep);
    }

    /// <summary>
    /// After the round: a roll under way finishes on screen, but the tile is no longer entered.
    /// </summary>
    public void _EndGameUpdate(float timeStep)
    {
        if (IsMoving)
            updateRoll(timeStep);

        OnUpdate(timeStep);
    }
    #endregion

    #region Movement
    /// <summary>
    /// Rolls one tile in the direction (x first if both are set), reversed while Confused. Ignored
    /// while rolling, off the board, Dead or Idle, or too slow to move.
    /// </summary>
    public void Move(Vector2Int direction)
    {
        if (IsMoving || CurrStatus == null || CurrStatus is Dead || CurrStatus is Idle || PhysicalSpeed <= 0.1f)
            return;

        direction = direction.CoordinateNormalized() * DirectionMultiplier;
        if (direction == Vector2Int.zero || MapManager.GetGrid(Position) == null)
            return;

        // The mover takes the newest priority before Depart compares it with an occupant.
        int previousPriority = m_MovePriority;
        m_MovePriority = -(++s_MoveCount);

        if (!MapManager.Depart(Position + direction, this))
        {
            m_MovePriority = previousPriority;
            return;
        }

        // Depart has set Position to the new tile.
        Vector3 dir = new Vector3(direction.x, 0f, direction.y);
        IsMoving = true;
        m_MovingProgress = 0f;
        // The cube tips over its bottom leading edge, like a rolling die.
        m_MovingPivot = transform.position + 0.5f * dir - Vector3.up * 0.5f;
        m_MovingAxis = Vector3.Cross(-dir, Vector3.up);
        m_MovingTarget = MapManager.GetGrid(Position).transform.position + Vector3.up * 0.5f;
    }

    /// <summary>
    /// Turns the cube by PhysicalSpeed tiles' worth of 90 degrees; returns true when the roll ended.
    /// </summary>
    private bool updateRoll(float timeStep)
    {
        float remaining = 1f - m_MovingProgress;
        float step = timeStep * PhysicalSpeed;

        if (step < remaining)
        {
            rotate(90f * step);
            m_MovingProgress += step;
            return false;
        }

        rotate(90f * remaining);
        transform.position = m_MovingTarget;
        stopRoll();
        return true;
    }

    private void rotate(float degrees)
    {
        if (m_MovementModule != null)
            m_MovementModule.Roll(transform, m_MovingPivot, m_MovingAxis, degrees);
        else
            transform.RotateAround(m_MovingPivot, m_MovingAxis, degrees);
    }

    private void stopRoll()
    {
        IsMoving = false;
        m_MovingProgress = 0f;
        ExpectedPosition = s_OffBoard;
    }

    /// <summary>
    /// Called by a portal the player entered: puts the player on the exit tile and enters it.
    /// </summary>
    public void TeleportTo(Vector2Int pos)
    {
        Position = pos;
        transform.position = MapManager.GetGrid(pos).transform.position + Vector3.up * 0.5f;
        MapManager.Arrive(pos, this);
    }

    /// <summary>
    /// Puts the player on a spawn tile of the group (-1: any) and makes it Alive. When every spawn
    /// tile is taken, the player waits off the board as Idle and tries again on every update;
    /// isForced places it on a taken spawn tile instead (without entering it). isRespawn is false
    /// only for the round's first spawn, which OnPlayerSpawn reports as initial.
    /// </summary>
    public void Spawn(int targetGroup, bool isRespawn, bool isForced)
    {
        CancelDelayedDeath();
        stopRoll();

        GridBase current = MapManager.GetGrid(Position);
        if (current != null && current.PlayerOccupier == Identity)
            current.Leave(Identity);
        Position = s_OffBoard;

        // GridBase.Enter ignores dead players, so a dead one waits as Idle while it is placed.
        if (CurrStatus == null || CurrStatus is Dead)
            setStatus(StatusManager.StatusIdentity.Idle);

        // The spawn tile is entered in there when it is free.
        RespawnController spawn = MapManager.GetSpawnPositionForPlayer(Identity, targetGroup);
        bool isEntered = spawn != null && spawn.Grid.PlayerOccupier == Identity;

        if (spawn == null || (!isEntered && !isForced))
        {
            m_IsWaitingForSpawn = true;
            m_WaitingSpawnGroup = targetGroup;
            m_WaitingSpawnIsRespawn = isRespawn;
            return;
        }
        m_IsWaitingForSpawn = false;

        GridBase grid = spawn.Grid;
        Position = grid.Position;
        transform.position = grid.transform.position + Vector3.up * 0.5f;
        transform.rotation = Quaternion.identity;
        CurrentLocationGridGroup = grid.GridGroup;

        if (CurrStatus is Idle)
            setStatus(StatusManager.StatusIdentity.Alive);

        OnPlayerSpawn(!isRespawn, Position);
    }

    /// <summary>
    /// The player was rolling onto a tile that a player of lower Priority also entered: it dies
    /// 0.1 s later, and killer is credited if the death takes.
    /// </summary>
    public void SetDelayedDeath(PlayerController killer)
    {
        if (m_DelayedDeathTimer > 0f)
            return;

        m_DelayedDeathTimer = c_DelayedDeathTime;
        m_DelayedKiller = killer;
    }

    public void CancelDelayedDeath()
    {
        m_DelayedDeathTimer = 0f;
        m_DelayedKiller = null;
    }
    #endregion

    #region Grid Attributes
    /// <summary>
    /// Adds the buff and Enters it; replaceSameType first removes (and Leaves) buffs of its type.
    /// </summary>
    public void AddGridAttribute(IGridAttribute attribute, bool replaceSameType)
    {
        if (replaceSameType)
        {
            for (int i = m_GridAttributes.Count - 1; i >= 0; i--)
            {
                IGridAttribute old = m_GridAttributes[i];
                if (old.GetType() == attribute.GetType())
                {
                    m_GridAttributes.RemoveAt(i);
                    old.Leave(this);
                }
            }
        }

        m_GridAttributes.Add(attribute);
        attribute.Enter(this);
    }

    /// <summary>
    /// Whether a buff of exactly this type is held.
    /// </summary>
    public bool HasAttribute(Type type)
    {
        foreach (IGridAttribute attribute in m_GridAttributes)
        {
            if (attribute.GetType() == type)
                return true;
        }
        return false;
    }

    public void CleanGridAttribute()
    {
        List<IGridAttribute> attributes = new List<IGridAttribute>(m_GridAttributes);
        m_GridAttributes.Clear();
        foreach (IGridAttribute attribute in attributes)
        {
            attribute.Leave(this);
        }
    }
    #endregion

    #region Notifications
    public void OnPlayerDie()
    {
        OnPlayerDieCallback();
    }

    public void OnPlayerKill(int victim, Type weaponType)
    {
        OnPlayerKillCallback(victim, weaponType);
    }

    /// <summary>
    /// Item.Execute calls this before the item's effect runs.
    /// </summary>
    public void OnPlayerEatItem(Item item)
    {
        OnPlayerEatItemCallback(item);
    }

    public void ShowEmoji(int index)
    {
        OnShowEmoji(index);
    }
    #endregion

    private void onSpeedMultiplierChanged(float oldMultiplier)
    {
        float newMultiplier = SpeedMultiplier;
        if (newMultiplier != oldMultiplier)
            OnPlayerSpeedChanged(oldMultiplier, newMultiplier);
    }
}

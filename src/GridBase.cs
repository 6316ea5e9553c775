/*
 * Holds the state of one map cell: type name, position, owner, occupying player and ghost,
 * enterable and ownable flags, group and trigger id. It raises events that attached components
 * subscribe to. Every event starts with an empty handler, so raising one needs no null check.
 * Owner, player occupier and the two flags raise their change events only when the value actually
 * changes. _Update fires pre-update, update, a stay event for any occupant, then post-update,
 * while _EndGameUpdate and Terminate cover the end of the game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using System.Security.Cryptography;

public class GridBase : MonoBehaviour
{
    /// <summary>
    /// Handlers receive (previous, new) identities; -1 means no player, which is also the starting
    /// value.
    /// </summary>
    public event Action<int, int> OnPlayerOwnerChanged = ((a, b) => { });
    public event Action<int, int> OnPlayerOccupierChanged = ((a, b) => { });

    public event Action<int> OnPlayerEnter = (a => { });
    public event Action<int> OnPlayerLeave = (a => { });

    public event Action<int> OnPlayerStay = (a => { });

    public event Action<int> OnPrePlayerEnter = (a => { });
    public event Action<int> OnPrePlayerLeave = (a => { });

    public event Action<int> OnPostPlayerEnter = (a => { });
    public event Action<int> OnPostPlayerLeave = (a => { });

    public event Action<bool> OnIsEnterableChanged = (a => { });
    public event Action<bool> OnIsOwnableChanged = (a => { });

    public event Action<int> OnGhostEnter = (a => { });
    public event Action<int> OnGhostLeave = (a => { });

    public event Action<Dictionary<string, int>> OnSetupParameters = (a => { });

    public event Action<float> OnPreUpdate = (a => { });
    public event Action<float> OnUpdate = (a => { });
    public event Action<float> OnPostUpdate = (a => { });

    public event Action<float> OnEndGameUpdate = (a => { });
    public event Action OnGameOver = (() => { });

    [SerializeField]
    Transform m_Child;
    public Transform Child
    {
        get => m_Child;
    }

    public string TypeName
    {
        get;
        private set;
    }

    public void SetTypeName(string name)
    {
        TypeName = name;
    }

    public Vector2Int Position
    {
        get;
        private set;
    }

    private int m_Owner = -1;
    public int Owner
    {
        get
        {
            return m_Owner;
        }
        private set
        {
            var tmp = m_Owner;
            m_Owner = value;
            if (tmp != value)
                OnPlayerOwnerChanged(tmp, value);
        }
    }

    private int m_PlayerOccupier = -1;
    public int PlayerOccupier
    {
        get
        {
            return m_PlayerOccupier;
        }
        private set
        {
            var tmp = m_PlayerOccupier;
            m_PlayerOccupier = value;
            if (tmp != value)
                OnPlayerOccupierChanged(tmp, value);
        }
    }

    private int m_GhostOccupier = -1;
    public int GhostOccupier
    {
        get
        {
            return m_GhostOccupier;
        }
        // Unlike PlayerOccupier this raises no event; GhostEnter and GhostLeave raise their own
        // after setting it.
        private set
        {
            m_GhostOccupier = value;
        }
    }

    private bool m_IsEnterable = false;
    public bool IsEnterable
    {
        get
        {
            return m_IsEnterable;
        }
        set
        {
            var tmp = m_IsEnterable;
            m_IsEnterable = value;
            if (tmp != value)
                OnIsEnterableChanged(value);
        }
    }

    private bool m_IsOwnable = false;
    public bool IsOwnable
    {
        get
        {
            return m_IsOwnable;
        }
        set
        {
            var tmp = m_IsOwnable;
            m_IsOwnable = value;
            if (tmp != value)
                OnIsOwnableChanged(value);
        }
    }

    public ItemHolder ItemHolder
    {
        get;
        private set;
    }

    public bool HasItem
    {
        get
        {
            // False when Awake found no ItemHolder component, or when the holder has no item on
            // it.
            return ItemHolder != null && ItemHolder.OnGridItem != null;
        }
    }

    public GridEffectHolder GridEffectHolder
    {
        get;
        private set;
    }

    public int GridGroup
    {
        get;
        private set;
    }

    public int TriggerId
    {
        get;
        private set;
    }

    private void Awake()
    {
        // Both are optional sibling components and stay null if absent.
        ItemHolder = GetComponent<ItemHolder>();
        GridEffectHolder = GetComponent<GridEffectHolder>();
    }

    public void Init(string typeName, Dictionary<string,int> parameters, Vector2Int pos, int occupier = -1, int owner = -1)
    {
        TypeName = typeName;
        Position = pos;
        // Owner and occupier are set before the parameters, so their change events fire first.
        // They fire only when the passed values differ from the current ones, so a new grid given
        // -1 raises nothing.
        Owner = owner;
        PlayerOccupier = occupier;

        SetUpParameters(parameters);
    }

    public void SetUpParameters(Dictionary<string, int> parameters)
    {
        int i = 0;
        // A missing key leaves GridGroup or TriggerId at its current value.
        if (parameters.TryGetValue("GridGroup", out i))
            GridGroup = i;

        int j = -1;
        if (parameters.TryGetValue("TriggerId", out j))
            TriggerId = j;

        // Raised after GridGroup and TriggerId are stored; handlers that index the dictionary
        // directly need their keys to be present.
        OnSetupParameters(parameters);
    }

    public void _Update(float timeStep)
    {
        OnPreUpdate(timeStep);
        OnUpdate(timeStep);
        // The stay event fires once per update while a player occupies the grid, between the
        // update and post-update phases.
        if(PlayerOccupier >= 0)
        {
            Stay(PlayerOccupier);
        }
        OnPostUpdate(timeStep);
    }

    public void _EndGameUpdate(float timeStep)
    {
        OnEndGameUpdate(timeStep);
    }

    public void Enter(int identity, bool isLoading = false)
    {
        // The pre-enter event fires even when the entry is then refused.
        OnPrePlayerEnter(identity);
        // A dead player is refused, skipping the occupier change and the enter events, unless the
        // grid is being loaded or no MapManager exists.
        if (!isLoading && MapManager.Instance != null && MapManager.GetPlayer(identity).IsDead())
            return;

        PlayerOccupier = identity;
        OnPlayerEnter(identity);
        OnPostPlayerEnter(identity);
    }

    public void Stay(int identity)
    {
        OnPlayerStay(identity);
    }

    public void Leave(int identity)
    {
        OnPrePlayerLeave(identity);
        // Clears the occupier whatever identity is passed in.
        PlayerOccupier = -1;
        OnPlayerLeave(identity);
        OnPostPlayerLeave(identity);
    }

    public void TakeOver(int identity)
    {
        Owner = identity;
    }

    public void Terminate()
    {
        OnGameOver();
    }

    public void GhostEnter(int identity)
    {
        GhostOccupier = identity;
        OnGhostEnter(identity);
    }

    public void GhostLeave(int identity)
    {
        GhostOccupier = -1;
        OnGhostLeave(identity);
    }

    public bool IsEnterableForGhost(int ghostIndex)
    {
        // Example: with ghost 2 inside, ghost 2 may enter again but ghost 1 may not; a grid that
        // is not enterable refuses every ghost.
        if (!IsEnterable || (GhostOccupier >= 0 && GhostOccupier != ghostIndex))
            return false;
        return true;
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lock-step input for one game. Each player gets a queue of directions; a game step runs only
/// when every human queue still being waited on holds at least one direction, and then takes one
/// direction from each. Offline, the local players fill their queues once per tick. Online, this
/// client fills its own seat's queue and sends each direction, and the other seats' queues are
/// filled by RevDirection as their messages arrive. AI directions are worked out at each step on
/// every client alike and are never sent.
/// </summary>
public class InputBufferMgr
{
    static InputBufferMgr _ins;
    public static InputBufferMgr Ins
    {
        // Created on first use, like NetworkMgr.
        get { if (_ins == null) _ins = new InputBufferMgr(); return _ins; }
    }

    private class PlayerInputBuff
    {
        public int Identity;
        public BaseInputDriver Driver;
        /// <summary>
        /// False for a remote human, whose directions arrive by network.
        /// </summary>
        public bool IsActive;
        public bool IsAI;
        /// <summary>
        /// A dropped player: no longer waited on, it uses up what is queued and then stands still.
        /// </summary>
        public bool IsDisconnected;
    }

    private List<PlayerInputBuff> m_InputBuffs = new List<PlayerInputBuff>();
    /// <summary>
    /// One queue per identity, kept even before that identity's buffer is added, because a remote
    /// peer may start sending first.
    /// </summary>
    private Dictionary<int, Queue<Vector2Int>> m_DirectionLists = new Dictionary<int, Queue<Vector2Int>>();

    /// <summary>
    /// Called with Clear when a scene or the tutorial's play starts; resets the network input
    /// counters.
    /// </summary>
    public void Init()
    {
        SendRevMessage.SendInputNum = 0;
        SendRevMessage.RevInputNum = 0;
    }

    /// <summary>
    /// Forgets every registered player and every queued direction.
    /// </summary>
    public void Clear()
    {
        m_InputBuffs.Clear();
        m_DirectionLists.Clear();
    }

    /// <summary>
    /// Registers a player's driver. Adding an identity again replaces its old entry, since games
    /// follow each other without Init and a showdown has fewer players; its queued directions are
    /// kept.
    /// </summary>
    public void AddPlayerInputBuff(int identity, BaseInputDriver driver, bool isActive, bool isAI)
    {
        m_InputBuffs.RemoveAll(x => x.Identity == identity);
        m_InputBuffs.Add(new PlayerInputBuff
        {
            Identity = identity,
            Driver = driver,
            IsActive = isActive,
            IsAI = isAI,
            IsDisconnected = false,
        });
        getDirectionList(identity);
    }

    /// <summary>
    /// Reads one direction from every local human (spelled as its callers spell it). Online, each
    /// one is also sent, standing still included, so the other peers can keep in step.
    /// </summary>
    public void DoGetDirecction()
    {
        foreach (var buff in m_InputBuffs)
        {
            if (!buff.IsActive || buff.IsAI || buff.Driver == null)
            {
                continue;
            }
            Vector2Int dir = buff.Driver.GetInputDirection();
            getDirectionList(buff.Identity).Enqueue(dir);
            if (NetworkMgr.Ins.InRoom)
            {
                SendRevMessage.SendInputMsg(-1, dir);
                SendRevMessage.SendInputNum++;
            }
        }
    }

    /// <summary>
    /// A remote player's direction; playerNum is its seat, which is also its identity.
    /// </summary>
    public void RevDirection(int playerNum, Vector2Int dir)
    {
        getDirectionList(playerNum).Enqueue(dir);
        SendRevMessage.RevInputNum++;
    }

    /// <summary>
    /// How many steps can run now: the shortest queue among the humans still waited on. With no
    /// such human (only AI or dropped players) one step can always run.
    /// </summary>
    public int GetActionCount()
    {
        int count = -1;
        foreach (var buff in m_InputBuffs)
        {
            if (buff.IsAI || buff.IsDisconnected || buff.Driver == null)
            {
                continue;
            }
            int queued = getDirectionList(buff.Identity).Count;
            if (count == -1 || queued < count)
            {
                count = queued;
            }
        }
        return count == -1 ? 1 : count;
    }

    /// <summary>
    /// Runs one step of input: each human takes its next direction (standing still when none is
    /// queued), each AI decides now, and every driver acts on its direction.
    /// </summary>
    public void DoOneAction()
    {
        foreach (var buff in m_InputBuffs)
        {
            // A destroyed driver (Unity null) is skipped.
            if (buff.Driver == null)
            {
                continue;
            }
            Vector2Int dir = Vector2Int.zero;
            if (buff.IsAI)
            {
                // Deciding once per step keeps every client's AI in step.
                if (buff.Driver.IsInitialized)
                {
                    dir = buff.Driver.GetInputDirection();
                }
            }
            else
            {
                var list = getDirectionList(buff.Identity);
                if (list.Count > 0)
                {
                    dir = list.Dequeue();
                }
            }
            buff.Driver.DoAction(dir);
        }
    }

    /// <summary>
    /// Drops every queued direction, for example when a game ends.
    /// </summary>
    public void ClearDirecctionList()
    {
        foreach (var list in m_DirectionLists.Values)
        {
            list.Clear();
        }
    }

    /// <summary>
    /// Stops waiting for a dropped player's input.
    /// </summary>
    public void OnPlayerDisconnected(int playerNum)
    {
        foreach (var buff in m_InputBuffs)
        {
            if (buff.Identity == playerNum)
            {
                buff.IsDisconnected = true;
            }
        }
    }

    private Queue<Vector2Int> getDirectionList(int identity)
    {
        Queue<Vector2Int> list;
        if (!m_DirectionLists.TryGetValue(identity, out list))
        {
            list = new Queue<Vector2Int>();
            m_DirectionLists.Add(identity, list);
        }
        return list;
    }
}

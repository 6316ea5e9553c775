/*
 * Holds the status objects in a list whose positions match the StatusIdentity values, numbers
 * them, and looks them up by index, by identity or in reverse.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StatusManager : MonoBehaviour
{
    [Header("Alive     : 0")]
    [Header("Dead      : 1")]
    [Header("Slow      : 2")]
    [Header("Fast      : 3")]
    [Header("Confused  : 4")]
    [Header("Invincible: 5")]
    [Header("Idle: 6")]
    [Space]
    public List<Status> StatusTable;

    /// <summary>
    /// Gives each status its list position as Identity, so the first entry gets 0, the second 1,
    /// and so on.
    /// </summary>
    public void Init()
    {
        int idx = 0;

        foreach (Status status in StatusTable)
        {
            status.Identity = idx++;
        }
    }

    public Status GetStatus(int index)
    {
        return StatusTable[index];
    }
    /// <summary>
    /// Casts the enum straight to a list index, so the order of StatusTable must match
    /// StatusIdentity. For example, Invincible is 5 and must be the sixth entry.
    /// </summary>
    public Status GetStatus(StatusIdentity id)
    {
        return StatusTable[(int)id];
    }

    /// <summary>
    /// A linear search that returns the position of the first entry equal to status, or -1 when the
    /// status is not in the table.
    /// </summary>
    public int GetIndex(Status status)
    {
        int idx = 0;

        foreach (Status it in StatusTable)
        {
            if (it == status)
                return idx;

            ++idx;
        }

        return -1;
    }

    public enum StatusIdentity
    {
        Alive = 0,
        Dead,
        Slow,
        Fast,
        Confused,
        Invincible,
        Idle,

        /// <summary>
        /// Counts the real statuses, 7 here, because it follows Idle = 6.
        /// </summary>
        NumOfStatus
    }
}

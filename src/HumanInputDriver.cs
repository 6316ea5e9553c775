using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Input driver of a human player: the "Horizontal" and "Vertical" actions of the player's input set
/// give the direction, and the emoji buttons show emojis over the player.
/// </summary>
[RequireComponent(typeof(PlayerController))]
public class HumanInputDriver : BaseInputDriver
{
    /// <summary>
    /// An axis must be pushed at least this far to count.
    /// </summary>
    [SerializeField]
    private float m_AxisThreshold = 0.5f;

    /// <summary>
    /// Rewired actions of the emoji buttons; the position in this list is the emoji's index.
    /// </summary>
    [SerializeField]
    private List<string> m_EmojiActions = new List<string>();

    void Awake()
    {
        m_Controller = GetComponent<PlayerController>();
        IsInitialized = true;
    }

    void Update()
    {
        if (m_EmojiActions.Count == 0)
            return;

        PlayerInputSet inputSet = getInputSet();
        for (int i = 0; i < m_EmojiActions.Count; i++)
        {
            if (inputSet.GetButtonDown(m_EmojiActions[i]))
            {
                m_Controller.ShowEmoji(i);
            }
        }
    }

    /// <summary>
    /// One step on the axis pushed (horizontal first): x is horizontal, y is vertical.
    /// </summary>
    public override Vector2Int GetInputDirection()
    {
        PlayerInputSet inputSet = getInputSet();
        float horizontal = inputSet.GetAxis("Horizontal");
        float vertical = inputSet.GetAxis("Vertical");

        if (Mathf.Abs(horizontal) >= m_AxisThreshold)
            return new Vector2Int(horizontal > 0f ? 1 : -1, 0);
        if (Mathf.Abs(vertical) >= m_AxisThreshold)
            return new Vector2Int(0, vertical > 0f ? 1 : -1);
        return Vector2Int.zero;
    }

    /// <summary>
    /// Online the one local player plays with the first input set, whatever its seat.
    /// </summary>
    private PlayerInputSet getInputSet()
    {
        int id = NetworkMgr.Ins.InRoom ? 0 : m_Controller.Identity;
        return InputControlManager.Instance.GetPlayerInputSet(id);
    }
}

using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;

/// <summary>
/// Input module of one player's event system: that player's Horizontal/Vertical presses move the
/// selection of its own event system. PlayerIdentity -1 takes no input (moves can still be given
/// with DoExecuteEvents, e.g. from the network).
/// </summary>
public class PlayerInputModule : BaseInputModule
{
    /// <summary>
    /// The module that processed or executed events last.
    /// </summary>
    public static PlayerInputModule current { get; private set; }

    [SerializeField] private int m_PlayerIdentity = -1;
    public int PlayerIdentity { get { return m_PlayerIdentity; } set { m_PlayerIdentity = value; } }

    public EventSystem GetEventSystem()
    {
        return eventSystem;
    }

    public override void Process()
    {
        current = this;
        if (m_PlayerIdentity < 0) return;

        Player player = ReInput.players.GetPlayer(m_PlayerIdentity);
        Vector2 move = Vector2.zero;
        if (player.GetButtonDown("Horizontal")) move.x = 1;
        else if (player.GetNegativeButtonDown("Horizontal")) move.x = -1;
        else if (player.GetButtonDown("Vertical")) move.y = 1;
        else if (player.GetNegativeButtonDown("Vertical")) move.y = -1;

        if (move != Vector2.zero) DoExecuteEvents(move);
    }

    /// <summary>
    /// Sends a move event to this event system's selected object.
    /// </summary>
    public void DoExecuteEvents(Vector2 move)
    {
        current = this;
        GameObject selected = eventSystem.currentSelectedGameObject;
        if (selected == null) return;

        var data = new AxisEventData(eventSystem);
        data.moveVector = move;
        if (Mathf.Abs(move.x) >= Mathf.Abs(move.y))
            data.moveDir = move.x > 0 ? MoveDirection.Right : MoveDirection.Left;
        else
            data.moveDir = move.y > 0 ? MoveDirection.Up : MoveDirection.Down;
        ExecuteEvents.Execute(selected, data, ExecuteEvents.moveHandler);
    }
}

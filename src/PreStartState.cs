/*
 * Base for the pre-start pages driven by PreStartStateMachine: OnUpdate forwards each tick to the
 * subclass's doAction, and OnEnter and OnExit are the hooks called on page changes.
 * DoChkMoveDirection turns confirm and cancel presses into down and up navigation on a lobby
 * panel.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

[SerializeField]
public abstract class PreStartState : MonoBehaviour
{
    [SerializeField]
    protected PreStartStateMachine m_StateMachine;



    public abstract void OnExit(PreStartState nextState);

    protected abstract void doAction(float timeStep);

    public static void DoChkMoveDirection(bool isToSend = true, int aIdentity = 0)
    {
        MoveDirection moveDirection = MoveDirection.None;
        if (ReInput.players.GetPlayer(aIdentity).GetButtonDown("UIConfirm"))
        {
            moveDirection = MoveDirection.Down;
        }

        // Checked after confirm, so cancel wins when both are pressed.
        if (ReInput.players.GetPlayer(aIdentity).GetButtonDown("UICancel"))
        {
            moveDirection = MoveDirection.Up;
        }

        if (moveDirection != MoveDirection.None)
        {
            int useID = aIdentity;
            // In a room, the local PlayerNum's panel is driven instead, and the direction is also
            // passed to NetworkMgr.
            if (isToSend && NetworkMgr.Ins.InRoom)
            {
                useID = NetworkMgr.Ins.PlayerNum;
                NetworkMgr.Ins.DoEventSytemInputMoveDir((int)moveDirection);
            }

            Vector2 moveVector = new Vector2(0, moveDirection == MoveDirection.Up ? 1 : -1);
            PlayerSettingsState.Ins.PlayerSettingsUIs[useID].EventSystem.GetComponent<PlayerInputModule>().DoExecuteEvents(moveVector);
        }
    }

    public virtual void OnUpdate(float timeStep)
    {
        doAction(timeStep);
    }

    public virtual void OnEnter(PreStartStateMachine fsm, PreStartState prevState)
    {

    }
}

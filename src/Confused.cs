/*
 * Reverses the player's input direction while active, with DirectionMultiplier -1 on enter and 1
 * on leave.
 */
using UnityEngine;

public class Confused : Status
{
    public override void Enter(PlayerController controller)
    {
        base.Enter(controller);
        controller.DirectionMultiplier = -1;
    }

    public override void Leave(PlayerController controller)
    {
        base.Leave(controller);
        controller.DirectionMultiplier = 1;
    }
}

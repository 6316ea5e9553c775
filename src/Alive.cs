/*
 * A status that never advances its timer, since Stay skips the base countdown.
 */
using UnityEngine;

public class Alive : Status
{
    public override void Enter(PlayerController controller)
    {
        base.Enter(controller);
    }

    public override void Stay(PlayerController controller, float timeStep)
    {

    }
}

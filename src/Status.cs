/*
 * Base for player statuses. Enter resets the controller's status timer to durationTime, Stay
 * passes -timeStep to UpdateTimer, and Leave does nothing. Subclasses add their effects around
 * these base calls.
 */
using UnityEngine;

public class Status : MonoBehaviour
{
    [Header("Settings")]
    public int Identity = 0;
    public int Prioirty = 3;
    public bool IsRefreshable = true;
    public float durationTime = 5f;
    public Color StatusColor = Color.grey;

    public virtual void Enter(PlayerController controller)
    {
        controller.ResetTimer(durationTime);
    }

    public virtual void Stay(PlayerController controller, float timeStep)
    {
        controller.UpdateTimer(-timeStep);
    }

    public virtual void Leave(PlayerController controller)
    {

    }
}

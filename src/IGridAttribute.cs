/// <summary>
/// A timed buff a tile hands to the player who crosses it (speed-up, umbrella). The player keeps it,
/// steps it with _Update and calls Leave once IsFinished reports true.
/// </summary>
public interface IGridAttribute
{
    int GetIdentity();
    bool IsFinished();
    void _Update(float timeStep);
    void Enter(PlayerController player);
    void Leave(PlayerController player);
}

/*
 * Gives a timed speed attribute to each player who leaves the tile. Setup maps SpeedEffect 0 to 3
 * to multipliers 0.3, 0.5666, 1.75 and 2.5, with a fixed 2 s duration, and each leave passes those
 * values to the player as a new SpeedUpAttribute.
 */
using System.Collections.Generic;

public class SpeedUpController : GridComponent
{
    #region Events
    #endregion

    #region Public Properties
    public float BuffSpeedMultiplier { get; private set; }
    public float BuffTime            { get; private set; }
    #endregion

    #region Private Properties
    #endregion

    #region References
    #endregion

    #region Settings
    #endregion

    #region Private Member
    #endregion

    #region Getters & Setters
    #endregion

    #region MonoBehaviour Functions
    #endregion

    #region GridComponent Interface Methods
    protected override void onAwake()
    {

    }
    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnSetupParameters += onInit;
        gridBase.OnPlayerLeave += handleOnPlayerLeave;
    }
    #endregion

    #region Other Methods
    private void onInit(Dictionary<string, int> parameters)
    {
        var power = parameters["SpeedEffect"];
        BuffTime = 2f;
        // The int parameter is compared with float literals; a value outside 0 to 3 leaves the
        // multiplier at its default of 0.
        if (power == 0f)
            BuffSpeedMultiplier = 0.3f;
        if (power == 1f)
            BuffSpeedMultiplier = 0.5666f;
        if (power == 2f)
            BuffSpeedMultiplier = 1.75f;
        if (power == 3f)
            BuffSpeedMultiplier = 2.5f;
    }

    /// <summary>
    /// Uses the values stored at setup; the leading 0 and the trailing true are passed through
    /// unchanged.
    /// </summary>
    private void handleOnPlayerLeave(int identity)
    {
        MapManager.GetPlayer(identity)
                  .AddGridAttribute(
                    new SpeedUpAttribute(0, BuffTime, BuffSpeedMultiplier), true);
    }
    #endregion
}

/*
 * Marks a grid tile as a respawn point. At setup it reads SpawnArea from the parameters, and it
 * then mirrors every change of the grid's enterable flag into Spawnable, which starts true.
 */
using System.Collections.Generic;

public class RespawnController : GridComponent
{
    #region Events
    #endregion

    #region Public Properties
    public bool Spawnable
    {
        get { return m_IsSpawnable; }
        set { m_IsSpawnable = value; }
    }
    /// <summary>
    /// Area number taken from the SpawnArea setup parameter.
    /// </summary>
    public int SpawnArea { get; private set; }
    #endregion

    #region Private Properties
    #endregion

    #region References
    #endregion

    #region Settings
    #endregion

    #region Private Member
    bool m_IsSpawnable = true;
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
        gridBase.OnIsEnterableChanged += handleOnIsEnterableChanged;
    }
    #endregion

    #region Other Methods
    private void onInit(Dictionary<string, int> parameters)
    {
        SpawnArea = parameters["SpawnArea"];
    }

    /// <summary>
    /// Keeps Spawnable equal to the grid's latest enterable state.
    /// </summary>
    private void handleOnIsEnterableChanged(bool set)
    {
        Spawnable = set;
    }
    #endregion
}

/// <summary>
/// Holds a MasterController reference that only SetMaster assigns, so Master is null until then;
/// the component subscribes to no grid events and does nothing by itself.
/// </summary>
public class SlaveController : GridComponent
{
    #region Events
    #endregion

    #region Public Properties
    public MasterController Master { get; private set; }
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

    }
    #endregion

    #region Other Methods
    public void SetMaster(MasterController master)
    {
        Master = master;
    }
    #endregion
}

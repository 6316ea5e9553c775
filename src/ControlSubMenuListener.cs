/*
 * Connects four player setting sets to the shared option sub-menu state, with Rewired's user data
 * store as the saved copy of the bindings. Apply saves the store, and exit reloads it so that
 * unsaved remaps are dropped. Refresh, default and exit all end by redrawing each set's remapper
 * UI.
 */
using UnityEngine;
using Rewired;

[RequireComponent(typeof(OptionSubMenuState))]
public class ControlSubMenuListener : MonoBehaviour
{
    [SerializeField]
    private PlayerSettingSet m_PlayerSettingSet1;

    [SerializeField]
    private PlayerSettingSet m_PlayerSettingSet2;

    [SerializeField]
    private PlayerSettingSet m_PlayerSettingSet3;

    [SerializeField]
    private PlayerSettingSet m_PlayerSettingSet4;

    private OptionSubMenuState m_State;

    private void Awake()
    {
        m_State = GetComponent<OptionSubMenuState>();

        // Given in Awake so each set holds the state before any Start runs.
        m_PlayerSettingSet1.SetOptionSubMenuState(m_State);
        m_PlayerSettingSet2.SetOptionSubMenuState(m_State);
        m_PlayerSettingSet3.SetOptionSubMenuState(m_State);
        m_PlayerSettingSet4.SetOptionSubMenuState(m_State);
    }

    private void Start()
    {
        m_State.OnRefreshUIBasedOnConfigurable += handleOnRefreshUI;
        m_State.OnApplyChangesBasedOnConfigurable += handleOnApplyChanges;
        m_State.OnSetDefaultBasedOnConfigurable += handleOnSetDefault;
        m_State.OnExitOnConfigurable += handleOnExit;
    }

    private void handleOnRefreshUI()
    {
        m_PlayerSettingSet1.RefreshActionRemapperUI();
        m_PlayerSettingSet2.RefreshActionRemapperUI();
        m_PlayerSettingSet3.RefreshActionRemapperUI();
        m_PlayerSettingSet4.RefreshActionRemapperUI();
    }

    private void handleOnApplyChanges()
    {
        ReInput.userDataStore.Save();
    }

    private void handleOnSetDefault()
    {
        // The option is marked dirty only when SetDefaultKey reports true, but the UI is redrawn
        // either way.
        if (InputControlManager.Instance.SetDefaultKey())
        {
            m_State.IsOptionDirty = true;
        }

        handleOnRefreshUI();
    }

    private void handleOnExit()
    {
        ReInput.userDataStore.Load();
        handleOnRefreshUI();
    }
}

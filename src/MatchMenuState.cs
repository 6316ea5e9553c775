/*
 * Title sub-menu that starts a local match. Three buttons start a round match with goal 10, 15 or
 * 20, one starts a custom match, and one returns to the parent menu. Each start plays a sound, has
 * PlayLocalMatchHelper set up the match, and then loads the PreStart scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchMenuState : TitleMenuState
{
    /// <summary>
    /// Receives the match settings before each scene load.
    /// </summary>
    [Header("Helper")]
    [SerializeField]
    private PlayLocalMatchHelper m_PlayMatchHelper;

    [Space]
    [SerializeField]
    private Button m_RM_10_Button;

    [SerializeField]
    private Button m_RM_15_Button;

    [SerializeField]
    private Button m_RM_20_Button;

    [SerializeField]
    private Button m_CM_Button;

    [SerializeField]
    private Button m_ReturnButton;

    private void Awake()
    {
        // Each lambda captures its own constant, so the button wiring alone fixes the goal passed
        // to gotoRoundMatch.
        m_RM_10_Button.onClick.AddListener(() => gotoRoundMatch(10));
        m_RM_15_Button.onClick.AddListener(() => gotoRoundMatch(15));
        m_RM_20_Button.onClick.AddListener(() => gotoRoundMatch(20));
        m_CM_Button.onClick.AddListener(() => gotoCustomMatch());
        m_ReturnButton.onClick.AddListener(returnToParentMenu);

        // Hover Event
        UnityEngine.EventSystems.EventTrigger.Entry entrySelect = new UnityEngine.EventSystems.EventTrigger.Entry();
        entrySelect.eventID = UnityEngine.EventSystems.EventTriggerType.Select;
        entrySelect.callback.AddListener((eventData) => { OnButtonHovered(); });
        UnityEngine.EventSystems.EventTrigger.Entry entryPointerEnter = new UnityEngine.EventSystems.EventTrigger.Entry();
        entryPointerEnter.eventID = UnityEngine.EventSystems.EventTriggerType.PointerEnter;
        entryPointerEnter.callback.AddListener((eventData) => { OnButtonHovered(); });

        // The same two entries go on all five buttons, so select or pointer enter on any of them
        // calls OnButtonHovered.
        var trigger_resumeButton = m_RM_10_Button.gameObject.GetOrAddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_resumeButton.triggers.Add(entrySelect);
        trigger_resumeButton.triggers.Add(entryPointerEnter);

        var trigger_giveUpButton = m_RM_15_Button.gameObject.GetOrAddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_giveUpButton.triggers.Add(entrySelect);
        trigger_giveUpButton.triggers.Add(entryPointerEnter);

        var trigger_returnToMenu = m_RM_20_Button.gameObject.GetOrAddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_returnToMenu.triggers.Add(entrySelect);
        trigger_returnToMenu.triggers.Add(entryPointerEnter);

        var trigger_AddTile = m_CM_Button.gameObject.GetOrAddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_AddTile.triggers.Add(entrySelect);
        trigger_AddTile.triggers.Add(entryPointerEnter);

        var trigger_HammerButton = m_ReturnButton.gameObject.GetOrAddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_HammerButton.triggers.Add(entrySelect);
        trigger_HammerButton.triggers.Add(entryPointerEnter);
    }

    protected void gotoRoundMatch(int goal)
    {
        // The helper is given the goal before LoadSceneWithID is called, so the PreStart load
        // starts only after the match is set up; the sound is triggered first.
        AudioManager.Play2dSound("GameStart0");
        m_PlayMatchHelper.PlayLocalRoundMatch(goal);

        // Load game
        SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.PreStart, 0.5f, null, false);
    }

    /// <summary>
    /// Same sequence as gotoRoundMatch but with no goal; PlayLocalCustomMatch sets up the match
    /// instead.
    /// </summary>
    protected void gotoCustomMatch()
    {
        AudioManager.Play2dSound("GameStart0");
        m_PlayMatchHelper.PlayLocalCustomMatch();

        // Load game
        SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.PreStart, 0.5f, null, false);
    }
}

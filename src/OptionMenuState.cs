/*
 * Top-level options menu that routes its buttons to the game, control, audio and video option
 * states, to the credits roll, or back to the parent menu. Start wires click and hover handling,
 * then forces the video button visible and links the audio button's Up navigation to it. Each goto
 * method plays the panel sound and asks the shared state machine to switch states.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class OptionMenuState : TitleMenuState
{
    [Space]
    [SerializeField]
    private Button m_GameButton;

    [SerializeField]
    private Button m_ControlButton;

    [SerializeField]
    private Button m_AudioButton;

    [SerializeField]
    private Button m_VideoButton;

    [SerializeField]
    private Button m_ReturnButton;

    [SerializeField]
    private Button m_CreditsButton;

    private static readonly Vector2 c_AudioBtnPosForSwitch = new Vector2(235, 0);
    private static readonly Vector2 c_AudioBtnSizeForSwitch = new Vector2(314, 640);


    /// <summary>
    /// Listeners and triggers are added only here and never removed, so they are added once, when
    /// Start runs.
    /// </summary>
    void Start()
    {
        m_GameButton.onClick.AddListener(() => gotoGameOptionMenu());
        m_ControlButton.onClick.AddListener(() => gotoControlOptionMenu());
        m_AudioButton.onClick.AddListener(() => gotoAudioOptionMenu());
        m_VideoButton.onClick.AddListener(() => gotoVideoOptionMenu());
        m_ReturnButton.onClick.AddListener(() => returnToParentMenu());
        m_CreditsButton.onClick.AddListener(() => gotoCreditsRoll());

        // Hover Event
        UnityEngine.EventSystems.EventTrigger.Entry entrySelect = new UnityEngine.EventSystems.EventTrigger.Entry();
        // Both entries are shared by the six triggers below, so select or pointer enter on any
        // button calls OnButtonHovered.
        entrySelect.eventID = UnityEngine.EventSystems.EventTriggerType.Select;
        entrySelect.callback.AddListener((eventData) => { OnButtonHovered(); });
        UnityEngine.EventSystems.EventTrigger.Entry entryPointerEnter = new UnityEngine.EventSystems.EventTrigger.Entry();
        entryPointerEnter.eventID = UnityEngine.EventSystems.EventTriggerType.PointerEnter;
        entryPointerEnter.callback.AddListener((eventData) => { OnButtonHovered(); });

        // Game button
        var trigger_gameButton = m_GameButton.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_gameButton.triggers.Add(entrySelect);
        trigger_gameButton.triggers.Add(entryPointerEnter);
        
        // Control button
        var trigger_controlButton = m_ControlButton.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_controlButton.triggers.Add(entrySelect);
        trigger_controlButton.triggers.Add(entryPointerEnter);

        // Audio button
        var trigger_audioButton = m_AudioButton.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_audioButton.triggers.Add(entrySelect);
        trigger_audioButton.triggers.Add(entryPointerEnter);

        // Video button
        var trigger_videoButton = m_VideoButton.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_videoButton.triggers.Add(entrySelect);
        trigger_videoButton.triggers.Add(entryPointerEnter);

        // Return button
        var trigger_returnButton = m_ReturnButton.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_returnButton.triggers.Add(entrySelect);
        trigger_returnButton.triggers.Add(entryPointerEnter);

        // Credits Button
        var trigger_creditsButton = m_CreditsButton.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_creditsButton.triggers.Add(entrySelect);
        trigger_creditsButton.triggers.Add(entryPointerEnter);

        // The video button is activated first and then set as the audio button's Up target, so
        // that target is an active button.
        m_VideoButton.gameObject.SetActive(true);
        m_AudioButton.SetNavigation(NavigationDirection.Up, m_VideoButton);
    }

    
    /// <summary>
    /// Every goto method plays ShowPanel first and then calls TransitionToState on m_StateMachine,
    /// passing the state it exposes for that menu.
    /// </summary>
    void gotoGameOptionMenu()
    {
        AudioManager.Play2dSound("ShowPanel");
        m_StateMachine.TransitionToState(m_StateMachine.GameOptionMenuState);
    }

    void gotoControlOptionMenu()
    {
        AudioManager.Play2dSound("ShowPanel");
        m_StateMachine.TransitionToState(m_StateMachine.ControlOptionMenuState);
    }

    void gotoAudioOptionMenu()
    {
        AudioManager.Play2dSound("ShowPanel");
        m_StateMachine.TransitionToState(m_StateMachine.AudioOptionMenuState);
    }

    void gotoVideoOptionMenu()
    {
        AudioManager.Play2dSound("ShowPanel");
        m_StateMachine.TransitionToState(m_StateMachine.VideoOptionMenuState);
    }

    /// <summary>
    /// Credits follow the same pattern, targeting CreditRollState.
    /// </summary>
    void gotoCreditsRoll()
    {
        AudioManager.Play2dSound("ShowPanel");
        m_StateMachine.TransitionToState(m_StateMachine.CreditRollState);
    }
}

/*
 * Drives one player's input settings panel. It shows whether the player uses a joystick or the
 * keyboard, swaps the icons and input panels, and highlights a direction button with a localized
 * label. Awake fetches the player's input set, which Start, Update and every handler then read.
 * Controller connect and disconnect events and the type button call updateControllerUI, which
 * resets the icon timer that Update animates. The select, deselect and pointer handlers share
 * m_SelectedInputIndex, so a selected button keeps its highlight while the pointer moves over
 * other buttons.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerSettingSet : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] [Range(0, 3)]
    private int                     m_PlayerIdentity;

    [Header("UI Reference")]
    [SerializeField]
    ActionRemapper                  m_KeyboardUpRemapper;
    [SerializeField]
    ActionRemapper                  m_KeyboardDownRemapper;
    [SerializeField]
    ActionRemapper                  m_KeyboardLeftRemapper;
    [SerializeField]
    ActionRemapper                  m_KeyboardRightRemapper;
    [Space]
    [SerializeField]
    Text                            m_PlayerName;
    [SerializeField]
    Image                           m_ControllerIcon;
    [SerializeField]
    Image                           m_KeybroadIcon;
    [SerializeField]
    GameObject                      m_ControllerInputSet;
    [SerializeField]
    GameObject                      m_KeybroadInputSet;
    [SerializeField]
    Text                            m_DirectionNotificationText;
    [SerializeField]
    List<Image>                     m_DirectionLines = new List<Image>();
    [SerializeField]
    List<Image>                     m_DirectionImages = new List<Image>();
    [Space]
    [SerializeField]
    RectTransform                   m_MainInputIconAnchor;
    [SerializeField]
    RectTransform                   m_SubInputIconAnchor;

    /// <summary>
    /// Set in Awake and read everywhere else, so nothing here may run before Awake.
    /// </summary>
    private PlayerInputSet          m_PlayerInputSet { get; set; }

    /// <summary>
    /// Ordered Up, Left, Down, Right. A button index therefore picks both a localization key here
    /// and the matching entries in m_DirectionImages and m_DirectionLines, and it must be from 0 to
    /// 3.
    /// </summary>
    private readonly string[]       m_DirectionKeys = 
    {
        "Up", "Left", "Down", "Right"
    };

    private float                   m_InputIconAnimTime = 0.6f;
    private int                     m_IsIconSelectedState = 0;
    /// <summary>
    /// Counts up to m_InputIconAnimTime. Setting it to 0 restarts the icon swap animation in
    /// Update.
    /// </summary>
    private float                   m_InputIconAnimTimer = 0;
    /// <summary>
    /// -1 means no direction button is selected. Any other value is the selected button's index,
    /// and while it is set, pointer enter and exit are ignored.
    /// </summary>
    private int                     m_SelectedInputIndex = -1;
    /// <summary>
    /// Grid alpha of a highlighted direction, about 0.67. The 255f divisor makes this float
    /// division rather than integer 0.
    /// </summary>
    private float                   m_LineShownAlpha = 170 / 255f;
    /// <summary>
    /// Grid alpha of an idle direction, about 0.31.
    /// </summary>
    private float                   m_LineHiddenAlpha = 80 / 255f;
    private float                   m_DirectionTextAnimTime = 0.1f;
    private bool                    m_DirectionTextAnimIsShowing = false;
    /// <summary>
    /// Counts up to m_DirectionTextAnimTime. It is reset to 0 on every show or hide, so the newest
    /// one restarts the text animation.
    /// </summary>
    private float                   m_DirectionTextAnimTimer = 0;

    private void Awake()
    {
        m_PlayerInputSet = InputControlManager.Instance.GetPlayerInputSet(m_PlayerIdentity);   
    }
    public void SetOptionSubMenuState(OptionSubMenuState aState)
    {
        // Passes the same sub menu state to all four keyboard remappers so they behave alike.
        m_KeyboardUpRemapper.m_State = aState;
        m_KeyboardDownRemapper.m_State = aState;
        m_KeyboardLeftRemapper.m_State = aState;
        m_KeyboardRightRemapper.m_State = aState;
    }

    private void OnEnable()
    {
        // Handlers are added on enable and removed on disable, so a hidden panel does not react to
        // controller changes.
        ReInput.ControllerConnectedEvent += onJoystickConnected;
        ReInput.ControllerDisconnectedEvent += onJoystickDisconnected;
    }

    private void OnDisable()
    {
        ReInput.ControllerConnectedEvent -= onJoystickConnected;
        ReInput.ControllerDisconnectedEvent -= onJoystickDisconnected;
    }

    private void OnDestroy()
    {
        // Removing handlers that were already removed in OnDisable is a harmless no-op for C#
        // events.
        ReInput.ControllerConnectedEvent -= onJoystickConnected;
        ReInput.ControllerDisconnectedEvent -= onJoystickDisconnected;
    }

    private void Start()
    {
        // Builds the icon and panel state once, so the panel matches the current input mode before
        // any controller event arrives.
        updateControllerUI();
        m_PlayerName.text = PlayerNameTextLoader.LoadName(m_PlayerIdentity);    
    }

    private void Update()
    {
        // Update controller mode indicator animation
        if (m_PlayerInputSet.IsUsingJoystick)
        {
            // Runs only until the timer reaches m_InputIconAnimTime after updateControllerUI
            // resets it. The last frame clamps anim to 1, which leaves the icons at their final
            // scale and position.
            if (m_InputIconAnimTimer < m_InputIconAnimTime)
            {
                m_InputIconAnimTimer += Time.deltaTime;
                float anim = Mathf.Clamp01(m_InputIconAnimTimer / m_InputIconAnimTime);
                // The joystick icon grows toward 1.1 while the keyboard icon shrinks toward 0.6,
                // both with an elastic overshoot.
                m_ControllerIcon.transform.localScale = Vector3.one * EasingFunction.EaseOutElastic(0.6f, 1.1f, anim);
                m_KeybroadIcon.transform.localScale = Vector3.one * EasingFunction.EaseOutElastic(1.1f, 0.6f, anim);

                // Doubling anim finishes the move in half the time. With the default 0.6 s, the
                // icons reach their anchors at 0.3 s while the scale keeps settling until 0.6 s.
                float moveAmount = EasingFunction.EaseOutExpo(0, 1, Mathf.Clamp01(anim * 2));
                // The joystick icon slides from the sub anchor to the main anchor, and the
                // keyboard icon takes the opposite path.
                m_ControllerIcon.rectTransform.anchoredPosition =
                    Vector2.LerpUnclamped(m_SubInputIconAnchor.anchoredPosition, m_MainInputIconAnchor.anchoredPosition, moveAmount);
                m_KeybroadIcon.rectTransform.anchoredPosition =
                    Vector2.LerpUnclamped(m_MainInputIconAnchor.anchoredPosition, m_SubInputIconAnchor.anchoredPosition, moveAmount);
            }
        }
        else
        {
            // Keyboard mode mirrors the joystick branch with the icons' roles swapped.
            if (m_InputIconAnimTimer < m_InputIconAnimTime)
            {
                m_InputIconAnimTimer += Time.deltaTime;
                float anim = Mathf.Clamp01(m_InputIconAnimTimer / m_InputIconAnimTime);
                m_ControllerIcon.transform.localScale = Vector3.one * EasingFunction.EaseOutElastic(1.1f, 0.6f, anim);
                m_KeybroadIcon.transform.localScale = Vector3.one * EasingFunction.EaseOutElastic(0.6f, 1.1f, anim);

                float moveAmount = EasingFunction.EaseOutExpo(0, 1, Mathf.Clamp01(anim * 2));
                m_ControllerIcon.rectTransform.anchoredPosition =
                    Vector2.LerpUnclamped(m_MainInputIconAnchor.anchoredPosition, m_SubInputIconAnchor.anchoredPosition, moveAmount);
                m_KeybroadIcon.rectTransform.anchoredPosition =
                    Vector2.LerpUnclamped(m_SubInputIconAnchor.anchoredPosition, m_MainInputIconAnchor.anchoredPosition, moveAmount);
            }
        }

        // Update direction indicator animation
        if (m_DirectionTextAnimIsShowing)
        {
            // Over m_DirectionTextAnimTime (0.1 s) the label scales from 0 to 1 with a back ease
            // and is forced fully opaque.
            if (m_DirectionTextAnimTimer < m_DirectionTextAnimTime)
            {
                m_DirectionTextAnimTimer += Time.deltaTime;
                float ratio = Mathf.Clamp01(m_DirectionTextAnimTimer / m_DirectionTextAnimTime);
                m_DirectionNotificationText.transform.localScale = Vector3.one * EasingFunction.EaseOutBackDouble(0.0f, 1.0f, ratio);
                Color cl = m_DirectionNotificationText.color;
                cl.a = 1f;
                m_DirectionNotificationText.color = cl;
            }
        }
        else
        {
            // Hiding only fades alpha from 1 to 0 and leaves the scale as it was.
            if (m_DirectionTextAnimTimer < m_DirectionTextAnimTime)
            {
                m_DirectionTextAnimTimer += Time.deltaTime;
                float ratio = Mathf.Clamp01(m_DirectionTextAnimTimer / m_DirectionTextAnimTime);
                Color cl = m_DirectionNotificationText.color;
                cl.a = EasingFunction.Linear(1f, 0f, ratio);
                m_DirectionNotificationText.color = cl;
            }
        }
    }

    /// <summary>
    /// A controller connect or disconnect rebuilds the icons and panels so they reflect
    /// IsUsingJoystick afterward.
    /// </summary>
    private void onJoystickConnected(ControllerStatusChangedEventArgs controllerStatus)
    {
        updateControllerUI();
    }

    private void onJoystickDisconnected(ControllerStatusChangedEventArgs controllerStatus)
    {
        updateControllerUI();
    }

    /// <summary>
    /// Asks each of the four keyboard remappers to redraw its own UI.
    /// </summary>
    public void RefreshActionRemapperUI()
    {
        m_KeyboardUpRemapper.RefreshUI();
        m_KeyboardDownRemapper.RefreshUI();
        m_KeyboardLeftRemapper.RefreshUI();
        m_KeyboardRightRemapper.RefreshUI();
    }

    /// <summary>
    /// Switching to the keyboard always happens. Switching to the joystick happens only when
    /// UseJoystick reports success; otherwise nothing changes and no sound plays.
    /// </summary>
    public void OnControllerTypePressed()
    {
        if(m_PlayerInputSet.IsUsingJoystick)
        {
            m_PlayerInputSet.UseKeyboard();
            AudioManager.Play2dSound("VerticalSelect0");
            updateControllerUI();
        }
        else
        {
            if(m_PlayerInputSet.UseJoystick())
            {
                AudioManager.Play2dSound("VerticalSelect0");
                updateControllerUI();
            }
        }
    }

    /// <summary>
    /// Selecting a button records its index, which blocks hover changes until it is deselected.
    /// </summary>
    public void OnDirectionBtnSelected(int index)
    {
        m_SelectedInputIndex = index;
        showDirectionIndicator(index);
    }

    /// <summary>
    /// Hover previews a direction only when no button is selected.
    /// </summary>
    public void OnDirectionBtnPointerEnter(int index)
    {
        if (m_SelectedInputIndex != -1)
            return;

        showDirectionIndicator(index);
    }

    /// <summary>
    /// Deselecting frees hover again and hides this direction's highlight.
    /// </summary>
    public void OnDirectionBtnDeselected(int index)
    {
        m_SelectedInputIndex = -1;
        hideDirectionIndicator(index);
    }

    public void OnDirectionBtnPointerExit(int index)
    {
        if (m_SelectedInputIndex != -1)
            return;

        hideDirectionIndicator(index);
    }

    /// <summary>
    /// The active input icon gets full alpha and the other gets 0.4. The inactive icon is moved to
    /// first sibling so it draws behind the active one. The icon timer is reset so Update replays
    /// the swap animation.
    /// </summary>
    private void updateControllerUI()
    {
        if (m_PlayerInputSet.IsUsingJoystick)
        {
            m_KeybroadIcon.color = new Color(m_KeybroadIcon.color.r, m_KeybroadIcon.color.g, m_KeybroadIcon.color.b, 0.4f);
            m_KeybroadIcon.transform.SetAsFirstSibling();
            m_ControllerIcon.color = new Color(m_ControllerIcon.color.r, m_ControllerIcon.color.g, m_ControllerIcon.color.b, 1f);
            m_InputIconAnimTimer = 0f;
        }
        else
        {
            m_KeybroadIcon.color = new Color(m_KeybroadIcon.color.r, m_KeybroadIcon.color.g, m_KeybroadIcon.color.b, 1f);
            m_ControllerIcon.color = new Color(m_ControllerIcon.color.r, m_ControllerIcon.color.g, m_ControllerIcon.color.b, 0.4f);
            m_ControllerIcon.transform.SetAsFirstSibling();
            m_InputIconAnimTimer = 0f;
        }

        // Repeats the same icon settings, then shows only the input panel for the current mode.
        if (m_PlayerInputSet.IsUsingJoystick)
        {
            m_KeybroadIcon.color = new Color(m_KeybroadIcon.color.r, m_KeybroadIcon.color.g, m_KeybroadIcon.color.b, 0.4f);
            m_KeybroadIcon.transform.SetAsFirstSibling();
            m_ControllerIcon.color = new Color(m_ControllerIcon.color.r, m_ControllerIcon.color.g, m_ControllerIcon.color.b, 1f);
            m_InputIconAnimTimer = 0f;
            m_ControllerInputSet.SetActive(true);
            m_KeybroadInputSet.SetActive(false);
        }
        else
        {
            m_KeybroadIcon.color = new Color(m_KeybroadIcon.color.r, m_KeybroadIcon.color.g, m_KeybroadIcon.color.b, 1f);
            m_ControllerIcon.color = new Color(m_ControllerIcon.color.r, m_ControllerIcon.color.g, m_ControllerIcon.color.b, 0.4f);
            m_ControllerIcon.transform.SetAsFirstSibling();
            m_InputIconAnimTimer = 0f;
            m_ControllerInputSet.SetActive(false);
            m_KeybroadInputSet.SetActive(true);
        }
    }

    /// <summary>
    /// Runs the deselect path for all four directions, which clears the selection and hides each
    /// highlight.
    /// </summary>
    private void deselectAllIndicator()
    {
        for (int i = 0; i < 4; ++i)
        {
            OnDirectionBtnDeselected(i);
        }
    }

    private void showDirectionIndicator(int index)
    {
        // Plays a toggle sound each time a direction is highlighted.
        AudioManager.Play3dSoundAtCamera("ToggleOn", 2f);
        Image grid = m_DirectionImages[index], line = m_DirectionLines[index];
        // The colors are copied before the tween starts. Each step changes only the alpha of these
        // copies and writes them back, so the RGB stays fixed.
        Color gridColor = grid.color, lineColor = line.color;
        // Over the tween the grid alpha rises from hidden to shown and the line alpha goes from 0
        // to 1.
        TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 10f, (float progress) =>
        {
            gridColor.a = Mathf.Lerp(m_LineHiddenAlpha, m_LineShownAlpha, progress);
            lineColor.a = Mathf.Lerp(0f, 1f, progress);
            grid.color = gridColor;
            line.color = lineColor;
        });

        // The label text is the localized word for the direction at this index in m_DirectionKeys.
        m_DirectionNotificationText.text = LocalizationManager.GetText(m_DirectionKeys[index]);
        m_DirectionTextAnimTimer = 0;
        m_DirectionTextAnimIsShowing = true;
    }

    private void hideDirectionIndicator(int index)
    {
        Image grid = m_DirectionImages[index], line = m_DirectionLines[index];
        Color gridColor = grid.color, lineColor = line.color;
        // The reverse of the show tween, with a shorter duration argument and no sound.
        TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 6.5f, (float progress) =>
        {
            gridColor.a = Mathf.Lerp(m_LineShownAlpha, m_LineHiddenAlpha, progress);
            lineColor.a = Mathf.Lerp(1f, 0f, progress);
            grid.color = gridColor;
            line.color = lineColor;
        });

        // Restarts the text timer so Update fades the label out.
        m_DirectionTextAnimTimer = 0;
        m_DirectionTextAnimIsShowing = false;
    }
}

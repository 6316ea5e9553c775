/*
 * Runs one modal panel object with two faces: a message box whose confirm runs a stored end
 * action, and a yes/no invite prompt. The instance registers itself in the static Ins on Start and
 * hides at once; the Show methods activate it again. While the message box is open, Update watches
 * Rewired player 0's UIConfirm button. The invite prompt swaps the input module's dummy selectable
 * and puts the saved one back on OnYes or OnNo.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine.EventSystems;

/// <summary> 歡迎UI、賣弄之類用的！, 現在用途是斷線的UI </summary>
public class MessageMgr : MonoBehaviour
{
    public static MessageMgr Ins
    {
        get;
        private set;
    }

    [SerializeField] GameObject m_MessageUI = default;
    [SerializeField] GameObject m_AskUI = default;

    [SerializeField] Text m_MessageText = default;
    [SerializeField] Text m_AskText = default;

    [SerializeField] Selectable m_AskDummySelector = default;

    [SoundTable]
    [SerializeField] string m_ConfirmSound = "AddPoint1";
    [SoundTable]
    [SerializeField] string m_CancelSound = "AddPoint1";

    /// <summary>
    /// The action run on confirm or close; the Show methods set it and OnClose clears it before
    /// running it.
    /// </summary>
    private Action FEndAction;
    /// <summary>
    /// The input module's dummy selectable from before the invite prompt, restored by OnYes and
    /// OnNo.
    /// </summary>
    private GameObject FOrgDummySelectable;
    private RewiredStandaloneInputModule m_InputModule;

    // Start is called before the first frame update
    void Start()
    {
        Ins = this;

        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing runs until Start has registered the instance.
        if (Ins == null) { return; }

        // OK on the message panel runs the action given with the message.
        if (m_MessageUI.activeSelf && ReInput.players.GetPlayer(0).GetButtonDown("UIConfirm"))
        {
            AudioManager.Play2dSound(m_ConfirmSound);
            FEndAction();
        }
    }

    public bool IsShow()
    {
        return gameObject.activeSelf && enabled;
    }

    public void ShowDisconnectMessage()
    {
        gameObject.SetActive(true);
        m_MessageUI.SetActive(true);
        FEndAction = ToOnlineLobbySceneEndAction;
        enabled = true;

        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    public void ShowMessageKey(string aKey, Action aAction, string additionalMsg = "")
    {
        gameObject.SetActive(true);
        m_MessageUI.SetActive(true);
        // The panel closes before the caller's action runs, so that action may open a new message.
        FEndAction = () =>
        {
            Close();
            aAction();
        };
        // The caller's extra text is appended after the localized message.
        m_MessageText.text = LocalizationManager.GetText(aKey) + additionalMsg;
        enabled = true;

        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    public bool ChkInputModule()
    {
        // The module is looked up once and cached; later calls reuse it.
        if (m_InputModule == null)
        {
            m_InputModule = FindObjectOfType<RewiredStandaloneInputModule>();
        }

        return m_InputModule != null;
    }

    /// <summary>
    /// Refuses during the credit roll, during scene loading, while the panel is already shown, or
    /// when no input module can be found.
    /// </summary>
    public bool ChkCanShowInviteAsk()
    {
        // 下面兩種狀態不顯示UI
        if (TitleStateMachine.Ins != null && TitleStateMachine.Ins.CurrState as CreditRollState) { return false; }
        if (SceneLoadingManager.Instance.LoadingState != 0) { return false; }

        // 正在顯示通知
        if (gameObject.activeSelf) { return false; }

        // 需要 InputModule
        if (!ChkInputModule()) { return false; }

        return true;
    }

    public bool ShowInviteAsk()
    {
        if (!ChkCanShowInviteAsk()) { return false; }

        // 顯示
        gameObject.SetActive(true);
        m_AskUI.SetActive(true);
        enabled = true;

        // ChkCanShowInviteAsk has just cached m_InputModule, so it is non-null here.
        FOrgDummySelectable = m_InputModule.DummySelectable;

        Selectable tar = m_AskDummySelector;
        GameObject firstObj = null;

        if (tar != null)
        {
            // Focus starts on the selectable below the dummy. If there is none, the module's dummy
            // is left unchanged and nothing gets selected.
            tar = tar.FindSelectableOnDown();
            if (tar != null)
            {
                firstObj = tar.gameObject;
            }
        }

        if (tar != null)
        {
            m_InputModule.DummySelectable = tar.gameObject;
        }

        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(firstObj);
        }

        return true;
    }

    public void OnClose()
    {
        AudioManager.Play2dSound(m_CancelSound);
        // The action is cleared before it runs, so a second close cannot repeat it; with no action
        // the panel simply closes.
        Action endAction = FEndAction;
        FEndAction = null;
        if (endAction != null) { endAction(); } else { Close(); }
    }

    public void Close()
    {
        gameObject.SetActive(false);
        m_MessageUI.SetActive(false);
        m_AskUI.SetActive(false);
    }

    private void ToOnlineLobbySceneEndAction()
    {
        // Close is handed to the scene loader as its callback instead of being called here, so the
        // panel stays up during the load call.
        SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.OnlineLobby, 0.5f, Close);
    }

    public void OnYes()
    {
        // OnYes and OnNo depend on ShowInviteAsk having saved the previous dummy and cached the
        // input module.
        m_InputModule.DummySelectable = FOrgDummySelectable;

        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        AudioManager.Play2dSound(m_ConfirmSound);
        Close();

        // The join request is made only after the panel has closed.
        SteamLobbyController.Ins.OnSteamJoinRoom();
    }

    public void OnNo()
    {
        m_InputModule.DummySelectable = FOrgDummySelectable;

        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        AudioManager.Play2dSound(m_CancelSound);
        Close();
    }
}

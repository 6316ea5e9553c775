/*
 * Drives the online lobby screen: the player picks a Photon region and connects, rooms from the
 * lobby are listed as paged button rows, and the player can host a room or join one, optionally
 * behind a password. Room rows live in m_RoomItems and their RoomInfo in FRoomInfoList, both keyed
 * by the Photon room name. OnRoomListUpdate fills both, removeFromRoomRowList drops entries, and
 * then UpdateRoomItem rebuilds the page selector and UpdateRoomItemNavigation rewires controller
 * navigation. Reconnecting is spread over frames: DoConnectServer disconnects and arms a
 * five-second timer, and Update calls Pho_Init once the client reports it is disconnected. After
 * any panel opens or closes, DoChangeStateSelector moves the EventSystem selection to the element
 * below that panel's dummy selector.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using Rewired;
using Rewired.Integration.UnityUI;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// オンラインロビーのマネージャー
public class OnlineLobbyManager : MonoBehaviourPunCallbacks
{
    // 1ページに表示されるルーム数
    const int Max_PageNum = 10;

    /// <summary>
    /// Assigned in Start, not Awake, so it refers to this instance only after Start has run.
    /// </summary>
    public static OnlineLobbyManager Ins { get; private set; }

    #region Room Prop Key

    // ルームの状態
    public const string c_RoomStateKey = "state";

    // 試合形式
    private const string c_MatchTypeKey = "match-type";

    // ラウンドマッチのゴール数
    private const string c_RoundMatchGoalKey = "roundmatch-goal";

    // パスワードの有無
    private const string c_RoomHasPasswardKey = "has-passward";

    // パスワード
    private const string c_RoomPasswardKey = "passward";

    // ルーム名(フレンドシップの名前)
    public const string c_RoomNameKey = "roomName";

    // プレイヤー識別番号
    private const string c_PlayerIdentityKey = "player-identity";
    #endregion

    #region Prefab

    /// <summary>
    /// Instantiated once per listed room; the code expects children named State, PlayerNum,
    /// RoomName (with a Lock image under it) and Match, plus a Button on the root.
    /// </summary>
    [Header("Prefab")] [SerializeField] private GameObject m_RoomItemPrefab;

    #endregion

    #region Reference

    /// <summary>
    /// Receives the match type and goal count in LoadPreStartScene before the pre-start scene
    /// loads.
    /// </summary>
    [Header("Reference")] [SerializeField] private PlayOnlineMatchHelper m_PlayMatchHelper;

    #endregion

    #region Reference-UI

    [Header("Reference UI")]
    // ルームを表示するスクロールリストのプレハブ
    [SerializeField]
    private Transform m_RoomItemListRoot;

    // 一番前のレイヤーのカバーパネル
    [SerializeField] private GameObject m_LayerCoverPanel;

    // ホスト永のルーム名
    [SerializeField] private Text m_HostRoomNameText;

    // ホスト時のパスワード
    [SerializeField] private Text m_HostRoomPasswordText;

    // ルームに入る際にパスワードを入力する際のタイトル
    [SerializeField] private Text m_PasswordRoomTitleText;

    // 入ろうとしているルームのパスワード
    [SerializeField] private Text m_OnlinePasswordText;

    // パスワードを入力する際のパネル
    [SerializeField] private GameObject m_PasswordPanel;

    // 警告時に表示されるパネル
    [SerializeField] private GameObject m_WarningPanel;

    // サーバー選択パネル
    [SerializeField] private GameObject m_ServerSelectPanel;

    // 対戦形式選択パネル
    [SerializeField] private GameObject m_OnlineMatchTypePanel;

    // ルーム更新ボタン
    [SerializeField] private Button m_BtnRefeshRoomList;

    // ルーム作成ボタン
    [SerializeField] private Button m_BtnHostRoomRoomList;

    // コントローラー操作用ダミーセレクター(サーバー選択)
    [SerializeField] private Selectable ServerSelectDummySelector;

    // コントローラー操作用ダミーセレクター(対戦形式選択)
    [SerializeField] private Selectable OnlineMatchTypeDummySelector;

    // コントローラー操作用ダミーセレクター(ルームリスト)
    [SerializeField] private Selectable RoomListDummySelector;

    // コントローラー操作用ダミーセレクター(パスワード)
    [SerializeField] private Selectable PasswordDummySelector;

    // ルームリストのページを選択するセレクター
    [SerializeField] private ConfigSelector RoomListPageSelector;

    // ルームリストの隣に配置されたボタンのリスト
    [SerializeField] private List<Button> m_BtnMenuList;

    // サーバー選択リージョンのセレクター
    [SerializeField] private ConfigSelector ServerSelectRegionSelector;

    // サーバーリージョンの選択肢
    private readonly string[] SelectRegion = new string[]
    {
        CloudRegionCode.asia, CloudRegionCode.jp, CloudRegionCode.eu, CloudRegionCode.us, CloudRegionCode.usw
    };

    // サーバーリージョンの選択肢のテキスト
    private readonly string[] SelectRegionText = new string[]
    {
        "Asia", "JP", "EU", "US", "USW"
    };

    // スタート時にイベントトリガーの追加を行うオブジェクトのリスト
    [SerializeField] private GameObject[] m_AddEventTriggerObjs;

    // ルームリストアイテムのリスト
    private List<RoomItemData> m_RoomItems;

    // 同期情報
    // ルーム名
    private string m_RoomName = "My Room";

    // パスワード
    private string m_Password = "";

    // 入力待ちのパスワード
    private string m_WaitingPassword;

    // 入力待ちのルーム名称
    private string m_WaitingRoomname;

    // ルームリストが使えるかどうか
    private bool RoomListInteractable = true;

    // パスワードトグル
    private bool m_PasswordToggle;


    // プライベートで使用する変数
    // ルーム情報のリスト
    private Dictionary<string, RoomInfo> FRoomInfoList = new Dictionary<string, RoomInfo>();

    // サーバー選択の番号
    private int FSelectServerValue;

    // 接続待ち時間
    private float FWaitToConnectTime;

    // UIInputModule
    private RewiredStandaloneInputModule m_InputModule;

    /// <summary>
    /// Shown as the host name, sent as the Photon nickname and stored in each hosted room's
    /// roomName property; filled in Start from the Steam persona name or from a random fallback.
    /// </summary>
    private string SteamID;
    /// <summary>
    /// DoDisconnect clears this and Pho_Init sets it again, so OnDisconnected shows its message
    /// only when no DoDisconnect call has happened since the last Pho_Init.
    /// </summary>
    private bool FIsShowDisconnectMsg = true;

    #endregion

    // ルームリストのアイテム
    private class RoomItemData
    {
        /// <summary>
        /// Row created from m_RoomItemPrefab; it is destroyed whenever its entry leaves
        /// m_RoomItems.
        /// </summary>
        public GameObject Obj;
        /// <summary>
        /// Photon room name, the same key used in FRoomInfoList, so removeFromRoomRowList can find
        /// the row again.
        /// </summary>
        public string Name;

        public RoomItemData(GameObject aObj, string aName)
        {
            Obj = aObj;
            Name = aName;
        }
    }

    /// <summary>
    /// Sets up hover sounds, the localized region list and the first panel, picks a player name,
    /// initializes NetworkMgr, then fills the room list. m_RoomItems must exist before the final
    /// UpdateRoomItem and OnBtnRefresh calls, because both read it.
    /// </summary>
    private void Start()
    {
        Ins = this;

        if (SceneLoadingManager.PrevSceneID == SceneLoadingManager.SceneID.InGame)
        {
            AudioManager.PlayTitleSceneMusic();
        }

        // カーソル設定用
        var enterEventTrigger = new EventTrigger.Entry();
        // The same two Entry objects are added to every object in m_AddEventTriggerObjs, so they
        // all share one listener that plays the hover sound on pointer enter and on selection.
        enterEventTrigger.eventID = EventTriggerType.PointerEnter;
        enterEventTrigger.callback.AddListener(delegate { OnButtonHovered(); });

        var selectEventTrigger = new EventTrigger.Entry();
        selectEventTrigger.eventID = EventTriggerType.Select;
        selectEventTrigger.callback.AddListener(delegate { OnButtonHovered(); });

        // ボタンにイベントトリガーコンポーネントを追加
        foreach (var obj in m_AddEventTriggerObjs)
        {
            // An existing EventTrigger is reused, so entries already set on the object are kept.
            var eventTrigger = obj.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = obj.AddComponent<EventTrigger>();
            }

            eventTrigger.triggers.Add(enterEventTrigger);

            eventTrigger.triggers.Add(selectEventTrigger);
        }

        // サーバー選択のリージョンを表示テキストにセットしておく
        List<string> regionTexts = ServerSelectRegionSelector.TextTable;
        // The selector's own TextTable list is refilled in place, in the same order as
        // SelectRegion, so the selector value is also the index into SelectRegion that reaches
        // Pho_Init.
        regionTexts.Clear();
        for (int i = 0; i < SelectRegionText.Length; i++)
        {
            regionTexts.Add(LocalizationManager.GetText(SelectRegionText[i]));
        }

        ServerSelectRegionSelector.Set(0, true, false);

        // The region panel opens only when the client is neither in a lobby nor on the master
        // server, so entering this scene with a live connection goes straight to the room list.
        m_ServerSelectPanel.SetActive(PhotonNetwork.NetworkingClient.State != ClientState.JoinedLobby &&
                                      PhotonNetwork.NetworkingClient.State != ClientState.ConnectedToMasterServer);
        m_OnlineMatchTypePanel.SetActive(false);

        m_RoomItems = new List<RoomItemData>();

        // プレイヤー名設定
        if (SteamManager.Initialized)
        {
            SteamID = SteamFriends.GetPersonaName();
        }
        else
        {
            SetRandomSteamID();
        }

        // Generates MatchName, the 30-character Photon room name used when this player hosts.
        ResetMatchName();


        m_HostRoomNameText.text = SteamID;

        NetworkMgr.Ins.Init();
        NetworkMgr.Ins.InitState();

        // Looked up once here; DoChangeStateSelector writes its DummySelectable on every panel
        // change.
        m_InputModule = FindObjectOfType<RewiredStandaloneInputModule>();

        // とりあえずセレクター状態変更、ルームリスト更新
        DoChangeStateSelector();

        // With no rows yet, UpdateRoomItem builds a single "1/1" page and links the menu buttons
        // to the page selector.
        UpdateRoomItem();

        // Does nothing unless the client is already in the lobby.
        OnBtnRefresh();
    }

    /// <summary>
    /// Static, so later visits to this scene reuse the same random name instead of rolling a new
    /// one.
    /// </summary>
    private static string MyRandomSteamID = "";

    //SteamIDセット
    private void SetRandomSteamID()
    {
        // An earlier random name exists, so it is reused.
        if (MyRandomSteamID != "")
        {
            SteamID = MyRandomSteamID;
            return;
        }

        SteamID = "";

        // ランダムに文字を生成し連結

        // アルファベットをランダムな文字数で決定
        for (int i = 0; i <= UnityEngine.Random.Range(0, 5); i++)
        {
            // 英小文字を決定
            char charCode = (char)(UnityEngine.Random.Range(97, 121));
            // The loop bound calls Random.Range(0, 5) again on every pass, so the letter count is
            // not fixed in advance. At least one letter is always added, because i starts at 0 and
            // the bound is never below 0. The int overload's upper limit is exclusive, so codes
            // run from 97 to 120.
            SteamID += charCode.ToString();
        }

        // Appends a number from 0 to 999, so a name is a few letters followed by up to three
        // digits.
        SteamID = SteamID + UnityEngine.Random.Range(0, 1000);
        MyRandomSteamID = SteamID;
    }

    /// <summary>
    /// ボタンにカーソルが合った時に呼ばれる
    /// </summary>
    public void OnButtonHovered()
    {
        AudioManager.Play2dSound("VerticalSelect0");
    }

    //対戦用のランダム文字列生成
    private string ResetMatchName()
    {
        // Overwrites the MatchName field as well as returning it, so a TestItem call also replaces
        // the name that OnlineHostButton uses for the next hosted room.
        MatchName = "";

        // ランダムに文字を生成し連結
        for (int i = 0; i < 30; i++)
        {
            // 記号を含む文字を決定（0:48 ~ }:125）
            char charCode = (char)(UnityEngine.Random.Range(48, 126));
            // The upper limit is exclusive, so codes run from 48 to 125 and all 30 characters are
            // printable ASCII.
            MatchName += charCode.ToString();
        }

        return MatchName;
    }


    /// <summary>
    /// Set by ResetMatchName and copied into m_RoomName by OnlineHostButton as the name passed to
    /// PhotonNetwork.CreateRoom.
    /// </summary>
    private string MatchName;

    /// <summary>
    /// Fills the list with 35 fake rows holding random player counts, names and lock states, then
    /// rebuilds paging; 35 rows give (35 - 1) / 10 + 1 = 4 pages.
    /// </summary>
    private void TestItem()
    {
        // テストアイテム作成
        m_RoomItems.Clear();
        for (int i = 0; i < 35; i++)
        {
            GameObject roomItemObj = Instantiate(m_RoomItemPrefab, GameObject.Find("RoomListPanel")
                .transform.Find("Main"));
            m_RoomItems.Add(new RoomItemData(roomItemObj, ResetMatchName()));
            // テキストを書き換え
            roomItemObj.transform.Find("PlayerNum").GetComponentInChildren<Text>().text =
                UnityEngine.Random.Range(1, 4) + "/4";
            roomItemObj.transform.Find("RoomName").GetComponentInChildren<Text>().text =
                UnityEngine.Random.Range(0, 10000).ToString();
            roomItemObj.transform.Find("RoomName").Find("Lock").GetComponent<Image>().enabled =
                UnityEngine.Random.Range(0, 2) == 0;
            roomItemObj.transform.Find("Match").GetComponentInChildren<Text>().text = "ROUND 20";
        }

        UpdateRoomItem();
    }


    /// <summary>
    /// 現在の状態に応じてEventSystemの選択対象を変更、ダミーセレクター更新
    /// </summary>
    public void DoChangeStateSelector()
    {
        // なぜかこのタイミングでゲームオブジェクトが消えてぬるポになることがあるので暫定対応
        if (this == null)
        {
            return;
        }

        // Stays null when the dummy has no downward neighbour, which makes the final call clear
        // the EventSystem selection.
        GameObject dummySelectorGameObject = null;
        Selectable dummySelector = null;

        // Panels are checked in a fixed priority: server select, match type, warning, password,
        // and finally the room list. If several panels are open, the first one in that order
        // decides.
        if (m_ServerSelectPanel.activeSelf)
        {
            dummySelector = ServerSelectDummySelector;
        }
        else if (m_OnlineMatchTypePanel.activeSelf)
        {
            dummySelector = OnlineMatchTypeDummySelector;
        }
        else if (m_WarningPanel.activeSelf)
        {
            dummySelector = m_WarningPanel.GetComponent<Button>();
        }
        else if (m_PasswordPanel.activeSelf)
        {
            dummySelector = PasswordDummySelector;
        }
        else
        {
            dummySelector = RoomListDummySelector;
        }

        // Each dummy is only an anchor; the element actually selected is the one its navigation
        // points to below it.
        if (dummySelector != null)
        {
            dummySelector = dummySelector.FindSelectableOnDown();
            if (dummySelector != null)
            {
                dummySelectorGameObject = dummySelector.gameObject;
            }
        }

        if (dummySelector != null)
        {
            // If nothing is found, DummySelectable keeps its previous value, while the selection
            // is still cleared.
            m_InputModule.DummySelectable = dummySelector.gameObject;
        }

        EventSystem.current.SetSelectedGameObject(dummySelectorGameObject);
    }

    /// <summary>
    /// Routes cancel and back input, drives the delayed reconnect and dims the host and refresh
    /// buttons while the client is outside the lobby. Only Rewired player 0 is read.
    /// </summary>
    private void Update()
    {
        // メッセージ表示中
        if (MessageMgr.Ins.IsShow())
        {
            // While a message box is up, input, the reconnect timer and the button check all wait
            // until it closes.
            return;
        }

        // Cancel closes only the topmost panel, checked as warning, password, server select, then
        // match type; with none of them open it does nothing.
        if (ReInput.players.GetPlayer(0).GetButtonDown("UICancel"))
        {
            if (m_WarningPanel.activeSelf)
            {
                OnBtnWarningPanel();
            }
            else if (m_PasswordPanel.activeSelf)
            {
                OnBtnPasswordCancel();
            }
            else if (m_ServerSelectPanel.activeSelf)
            {
                OnServerSelectReturn();
            }
            else if (m_OnlineMatchTypePanel.activeSelf)
            {
                OnOnlineMatchTypeReturn();
            }
        }

        // Back works from any state, even with a panel open: it cancels a pending reconnect,
        // disconnects without a message and heads to the title scene.
        if (ReInput.players.GetPlayer(0).GetButtonDown("UIBack"))
        {
            FWaitToConnectTime = 0;
            AudioManager.Play2dSound("BackToMain0");
            DoDisconnect();
            // The component disables itself only when the scene load is accepted; a refused load
            // leaves the lobby running.
            if (SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.Title, 0.5f))
            {
                enabled = false;
            }
        }

        // 接続待ち処理
        if (FWaitToConnectTime > 0)
        {
            // Counts down from the 5 seconds set in DoConnectServer. If the client is still
            // connected when the timer reaches zero, no connect attempt is made.
            FWaitToConnectTime -= Time.deltaTime;
            // 切断出来てたら接続する
            if (!PhotonNetwork.IsConnected)
            {
                // FSelectServerValue is the region index stored by OnServerSelectApply.
                Pho_Init(FSelectServerValue);
                FWaitToConnectTime = 0;
            }
        }

        // ホストボタンの有効無効チェック
        if (IsNetworkJoinedLobbyState())
        {
            // RoomListInteractable holds the last value given to SetBtnInteractable, so the
            // buttons are brightened once when the lobby is reached.
            if (!RoomListInteractable)
            {
                SetBtnInteractable(m_BtnHostRoomRoomList, true);
                SetBtnInteractable(m_BtnRefeshRoomList, true);
            }
        }
        else
        {
            if (m_BtnHostRoomRoomList.interactable)
            {
                SetBtnInteractable(m_BtnHostRoomRoomList, false);
                SetBtnInteractable(m_BtnRefeshRoomList, false);
            }
        }
    }


    /// <summary>
    /// オンラインロビー状態かどうか
    /// </summary>
    /// <returns></returns>
    private bool IsNetworkJoinedLobbyState()
    {
        // Only JoinedLobby counts; being connected to the master server outside a lobby is not
        // enough for hosting or refreshing.
        return PhotonNetwork.NetworkingClient.State == ClientState.JoinedLobby;
    }

    /// <summary>
    /// UIボタン共通のinteractable設定処理なのでここを通して変更
    /// </summary>
    private void SetBtnInteractable(Button aBtn, bool b)
    {
        // Changes only the shared RoomListInteractable flag and the Image alpha (1.0 or 0.5).
        // Clicks are not blocked here; OnBtnRefresh and OnBtnHostRoom check the lobby state
        // themselves.
        RoomListInteractable = b;
        var image = aBtn.GetComponent<Image>();
        var color = image.color;
        color.a = b ? 1.0f : 0.5f;
        image.color = color;
    }

    /// <summary>
    /// ルームリストを更新
    /// このゲームだとルーム数最大10なので無駄にスクロールさせるよりはdropdownでページ切り替えの方が良いと思う
    /// </summary>
    public void UpdateRoomItem()
    {
        // Integer division rounds toward zero, so 0 or 10 rows give 1 page, 11 rows give 2 and 35
        // rows give 4; an empty list still yields one page.
        int pageNum = (m_RoomItems.Count - 1) / Max_PageNum + 1;

        List<string> pageSelectorTexts = RoomListPageSelector.TextTable;
        // Labels are rebuilt only when the page count changes, and then the selector returns to
        // page 0. For example, a list that grows from 10 to 11 rows jumps the view back to the
        // first page.
        if (pageNum != pageSelectorTexts.Count)
        {
            RoomListPageSelector.MaxValue = pageNum - 1;
            pageSelectorTexts.Clear();
            for (int i = 1; i <= pageNum; i++)
            {
                pageSelectorTexts.Add($"{i}/{pageNum}");
            }

            RoomListPageSelector.Set(0, true, false);
        }

        UpdateRoomItemNavigation();
    }


    /// <summary>
    /// ルームリストのナビゲーションを設定すしていく
    /// </summary>
    private void UpdateRoomItemNavigation()
    {
        // With no rows, right from each menu button leads to the page selector and left from the
        // selector leads to the first menu button, which must exist in m_BtnMenuList.
        if (m_RoomItems.Count < 1)
        {
            //ルームリストのアイテムがなかったらメニュバーの右へ移動でページ数の移動
            foreach (var btn in m_BtnMenuList)
            {
                btn.SetNavigation(NavigationDirection.Right, RoomListPageSelector);
            }
            RoomListPageSelector.SetNavigation(NavigationDirection.Left, m_BtnMenuList[0]);
        }
        else
        {
            //ルームリストのアイテム一覧

            //今のページ数を出してどのルームリストを書き換えるか決める
            //30人で1ページ10人で3の場合 0:20  1:10  2:0
            int ruminnfoItemId = RoomListPageSelector.value * Max_PageNum;
            //30人で1ページ10人で3の場合 0:20-29  1:10-19  2:0-10
            int ruminnfoItemMaxId = ruminnfoItemId + Max_PageNum - 1;
            // The last page may hold fewer than ten rows; with 23 rows, page 2 starts at 20 and
            // its end is clamped from 29 to 22.
            if (ruminnfoItemMaxId >= m_RoomItems.Count)
            {
                ruminnfoItemMaxId = m_RoomItems.Count - 1;
            }

            // The current page must hold at least one row, since roomSelectors[0] is read after
            // the loop.
            List<Button> roomSelectors = new List<Button>();
            for (int index = ruminnfoItemId; index <= ruminnfoItemMaxId; index++)
            {
                roomSelectors.Add(m_RoomItems[index].Obj.GetComponent<Button>());
            }

            //ルームリストのアイテムを順番につなぐ
            //１つリストの長さより短くおかないとエラーでる
            for (int i = 0; i < roomSelectors.Count - 1; i++)
            {
                // Each row points down to the next row, gets an up link from it, and points left
                // to the first menu button and right to the page selector. The last row is wired
                // after the loop.
                Button selectable = roomSelectors[i];
                Button selectableNext = roomSelectors[i + 1];
                selectable.SetNavigation(NavigationDirection.Down, selectableNext);
                selectableNext.SetNavigation(NavigationDirection.Up, selectable);
                selectable.SetNavigation(NavigationDirection.Left, m_BtnMenuList[0]);
                selectable.SetNavigation(NavigationDirection.Right, RoomListPageSelector);
            }

            //ルームリストの一番上と一番下をつなげる
            roomSelectors[0].SetNavigation(NavigationDirection.Up, roomSelectors[roomSelectors.Count - 1]);
            // The top and bottom rows point at each other, so navigation wraps around; with one
            // row on the page, both links point to itself.
            roomSelectors[roomSelectors.Count - 1].SetNavigation(NavigationDirection.Down, roomSelectors[0]);
            roomSelectors[roomSelectors.Count - 1].SetNavigation(NavigationDirection.Left, m_BtnMenuList[0]);
            roomSelectors[roomSelectors.Count - 1].SetNavigation(NavigationDirection.Right, RoomListPageSelector);

            //ルームリストをメニュバー 右へつなげる
            foreach (var btn in m_BtnMenuList)
            {
                // Right from any menu button, and left from the page selector, enters the page at
                // its first row.
                btn.SetNavigation(NavigationDirection.Right, roomSelectors[0]);
            }

            //ページ数を左へつなげる
            RoomListPageSelector.SetNavigation(NavigationDirection.Left, roomSelectors[0]);
        }
    }

    /// <summary>
    /// ルームリストを更新するボタンのタップ時処理
    /// </summary>
    public void OnBtnRefresh()
    {
        // Outside the lobby the existing rows stay as they are.
        if (!IsNetworkJoinedLobbyState())
        {
            return;
        }

        // 一旦クリア
        foreach (var item in m_RoomItems)
        {
            Destroy(item.Obj);
        }

        m_RoomItems.Clear();

        // Rebuilds every row from the client's cached RoomInfoList. OnRoomListUpdate first removes
        // each name from FRoomInfoList, so its Dictionary.Add does not hit a duplicate key for
        // rooms that were already listed.
        OnRoomListUpdate(LoadBalancingClient.Ins.RoomInfoList);
    }

    /// <summary>
    /// サーバー再選択ボタンタップ時処理
    /// </summary>
    public void OnBtnChangeServer()
    {
        // The server panel has top priority in DoChangeStateSelector, so the controller selection
        // moves into it.
        m_ServerSelectPanel.SetActive(true);

        DoChangeStateSelector();
    }


    /// <summary>
    /// サーバー接続先のリージョン選択を適用
    /// </summary>
    public void OnServerSelectApply(ConfigSelector aSelector)
    {
        // The selector value is an index into SelectRegion, from 0 to 4.
        OnServerSelectApply(aSelector.value);
    }

    /// <summary>
    /// サーバー接続先のリージョン選択を適用
    /// </summary>
    public void OnServerSelectApply(int aSelectServerValue)
    {
        //遷移中のパネルは閉じとく
        m_ServerSelectPanel.SetActive(false);
        // Kept so that Update can pass it to Pho_Init once the disconnect has finished.
        FSelectServerValue = aSelectServerValue;
        NetworkMgr.Ins.SelectServerValue = FSelectServerValue;
        DoConnectServer();
    }

    /// <summary>
    /// サーバー接続処理
    /// </summary>
    public void DoConnectServer()
    {
        // DoDisconnect also clears FIsShowDisconnectMsg, so this disconnect raises no message in
        // OnDisconnected.
        DoDisconnect();
        // 接続まで待つようにしておく
        FWaitToConnectTime = 5;
        // callはここでやっちゃダメ、切断が遅れるとバッティングする
        DoChangeStateSelector();
    }

    /// <summary>
    /// サーバー接続のリージョン選択を取り消し
    /// </summary>
    public void OnServerSelectReturn()
    {
        // 遷移中のパネルは閉じとく
        m_ServerSelectPanel.SetActive(false);
        DoChangeStateSelector();
    }

    /// <summary>
    /// 対戦形式選択 -> 取り消し
    /// </summary>
    public void OnOnlineMatchTypeReturn()
    {
        m_OnlineMatchTypePanel.SetActive(false);
        DoChangeStateSelector();
    }

    /// <summary>
    /// 対戦形式選択 -> オンラインでホストボタンタップ時処理
    /// </summary>
    public void OnBtnHostRoom()
    {
        // The match type panel opens only in the lobby state.
        if (!IsNetworkJoinedLobbyState())
        {
            return;
        }

        m_OnlineMatchTypePanel.SetActive(true);
        DoChangeStateSelector();
    }

    /// <summary>
    /// 戻るボタンタップ時処理
    /// </summary>
    public void OnBtnReturn()
    {
        // Unlike the back input in Update, this path neither resets FWaitToConnectTime nor
        // disables the component.
        DoDisconnect();
        SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.Title, 0.5f);
    }

    /// <summary>
    /// ルームリストのルーム項目タップ時の処理
    /// </summary>
    public void OnRoomItem(int aIndex)
    {
        RoomButton(m_RoomName);
    }

    /// <summary>
    /// ルームリストのセレクター値更新時処理
    /// </summary>
    /// <param name="aSelector"></param>
    public void OnRoomListPageValueChanged(ConfigSelector aSelector)
    {
        // Shows only rows whose index lies in [value × 10, value × 10 + 9]; page 2 shows rows 20
        // to 29 and hides all others.
        int selectRoomItemId = aSelector.value * Max_PageNum;
        for (int i = 0; i < m_RoomItems.Count; i++)
        {
            m_RoomItems[i].Obj.SetActive(i >= selectRoomItemId && i <= selectRoomItemId + Max_PageNum - 1);
        }

        UpdateRoomItemNavigation();
    }

    ////////////////////////////////////////////////////////////////////////////////////////
    //ここからPhoton

    /// <summary>
    /// Photon初期化処理
    /// </summary>
    public bool Pho_Init(int aSelectValue = 0)
    {
        // Disconnects without a message first, then re-enables the disconnect message so that a
        // drop of this new connection is reported.
        DoDisconnect();
        GameCore.Ins.ChkNetwork();
        FIsShowDisconnectMsg = true;
        // aSelectValue indexes SelectRegion and must be 0 to 4. The Steam auth ticket from
        // GameCore is passed along, and OnConnected and OnDisconnected cancel it again.
        var ret = PhotonNetwork.ConnectUsingSettings(SelectRegion[aSelectValue],
            "YOUR_PHOTON_APP_ID", GameCore.Ins.GetSteamAuthTicket());
        PhotonNetwork.GameVersion = "1";
        return ret;
    }

    // 選択中の対象を待ちに置く ルーム名とパスワードを利用する
    private void setWaitInfo(string password, string roomname)
    {
        // Held until OnBtnPasswordEnter compares the typed text with m_WaitingPassword and then
        // joins m_WaitingRoomname.
        m_WaitingPassword = password;
        m_WaitingRoomname = roomname;
    }

    /// <summary>
    /// ルームに入る
    /// </summary>
    public void joinOnlineRoom(string roomname, bool isForce = false)
    {
        // isForce skips the listing checks, so a room absent from FRoomInfoList can still be
        // joined by name.
        if (!isForce)
        {
            // Without force, only rooms from the current listing whose state property is 0 can be
            // joined; other rooms are refused with no feedback.
            if (!FRoomInfoList.ContainsKey(roomname))
            {
                return;
            }

            // ロビー状態(0)のルームのみ入室可能
            if ((int)FRoomInfoList[roomname].CustomProperties[c_RoomStateKey] != 0)
            {
                return;
            }
        }

        // Joining requires the master server and a ready connection; otherwise the call returns
        // with no feedback.
        if (PhotonNetwork.NetworkingClient.Server != ServerConnection.MasterServer ||
            !PhotonNetwork.IsConnectedAndReady)
        {
            return;
        }

        // 相手のステータスを保存する(これしないと一緒のタイミングで端末1入る場合、端末2と端末3が被らない)
        NetworkMgr.Ins.RoomName = roomname;

        // The nickname is set before JoinRoom, so it is already in place when the join request
        // goes out.
        PhotonNetwork.LocalPlayer.NickName = getPlayerName();
        PhotonNetwork.JoinRoom(roomname);
    }

    /// <summary>
    /// プレイヤー名
    /// </summary>
    private string getPlayerName()
    {
        return SteamID;
    }

    /// <summary>
    /// 試合タイプをローカライズ込みでテキスト化する
    /// </summary>
    private string getMatchTypeName(RoomInfo roominfo)
    {
        // Round matches put the room's goal count into the localized RoundMatch format; any other
        // match type shows ERROR.
        var matchType = (MatchManager.MatchType)roominfo.CustomProperties[c_MatchTypeKey];
        if (matchType == MatchManager.MatchType.CustomMatch)
        {
            return LocalizationManager.GetText("CustomGame");
        }
        else if (matchType == MatchManager.MatchType.RoundMatch)
        {
            return string.Format(LocalizationManager.GetText("RoundMatch"),
                roominfo.CustomProperties[c_RoundMatchGoalKey].ToString());
        }

        return "ERROR";
    }

    /// <summary>
    /// ルームの状態をローカライズ込みでテキスト化する
    /// </summary>
    private string getRoomStateStr(RoomInfo roominfo)
    {
        // State 0 reads as Lobby and every other value reads as Playing.
        int sceneId = (int)roominfo.CustomProperties[c_RoomStateKey];
        string str = "";
        if (sceneId == 0)
        {
            str = LocalizationManager.GetText("Lobby");
        }
        else
        {
            str = LocalizationManager.GetText("Playing");
        }

        return str;
    }

    /// <summary>
    /// ルーム一覧の更新
    /// </summary>
    private bool removeFromRoomRowList(string name)
    {
        // Dropping the entry here lets OnRoomListUpdate re-add the room with Dictionary.Add
        // without a duplicate-key exception.
        if (FRoomInfoList.ContainsKey(name))
        {
            FRoomInfoList.Remove(name);
        }

        // Walks backwards so that RemoveAt does not shift rows not yet visited, and removes every
        // row with the name, not only the first.
        for (var i = m_RoomItems.Count - 1; i >= 0; --i)
        {
            if (m_RoomItems[i].Name == name)
            {
                Destroy(m_RoomItems[i].Obj);
                m_RoomItems.RemoveAt(i);
            }
        }

        // Paging and navigation are rebuilt after every single removal, even when no row matched.
        UpdateRoomItem();

        // The result is always true.
        return true;
    }

    // Playerの状態によって、割り振る識別番号を変化させる (0:master)
    private int findAvailablePlayerIdentityInRoom(Dictionary<int, Photon.Realtime.Player> playerList)
    {
        // One slot for each identity from 0 to 3, matching MaxPlayers 4; true means the slot is
        // free.
        bool[] isFind = new[]
        {
            true,
            true,
            true,
            true
        };
        foreach (Photon.Realtime.Player player in playerList.Values)
        {
            // The local player is skipped, so an identity it already holds does not count as
            // taken.
            if (player.UserId == PhotonNetwork.LocalPlayer.UserId)
            {
                continue;
            }

            // Players without an int identity property leave all slots untouched.
            if (player.CustomProperties[c_PlayerIdentityKey] is int identity)
            {
                isFind[identity] = false;
            }
        }

        // Returns the lowest free slot; if others hold 0 and 2, the result is 1. A room of at most
        // four players has at most three others, so one of the four slots stays free as long as
        // their identities differ.
        for (int i = 0; ; i++)
        {
            if (isFind[i])
            {
                return i;
            }
        }
    }

    /// <summary>
    /// 切断処理
    /// </summary>
    private void DoDisconnect()
    {
        // Cleared before disconnecting, so the OnDisconnected callback that this call causes skips
        // the message.
        FIsShowDisconnectMsg = false;
        if (NetworkMgr.Ins.IsConnect())
        {
            NetworkMgr.Ins.Disconnect();
        }
    }


    /// <summary>
    /// ルーム名称の変更
    /// </summary>
    public void OnRoomNameChange(string roomName)
    {
        m_RoomName = roomName;

        if (roomName == null)
        {
            roomName = PhotonNetwork.LocalPlayer.NickName;
        }
    }

    /// <summary>
    /// オンラインで新規ルーム作成
    /// </summary>
    private void OnlineHostButton(MatchManager.MatchType aMatchType, int goal = 0)
    {
        // Hosting is possible only in the lobby state; otherwise nothing happens.
        if (!IsNetworkJoinedLobbyState())
        {
            return;
        }

        // An empty password field turns the lock off; any other text becomes the password and
        // has-passward is set to 1.
        m_Password = m_HostRoomPasswordText.text;
        m_PasswordToggle = m_Password == "" ? false : true;
        PhotonNetwork.LocalPlayer.NickName = getPlayerName();
        // The random MatchName becomes the Photon room name; the readable name that players see is
        // SteamID, stored under roomName.
        m_RoomName = MatchName;

        RoomOptions options = new RoomOptions();
        // Four players, matching the four identity slots handed out by
        // findAvailablePlayerIdentityInRoom.
        options.MaxPlayers = 4;

        // クライアント側のロビールーム状態の設定を通知することで該当ルームが出ないようにしている
        {
            // Round matches store their goal count; custom matches store 0.
            options.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
            options.CustomRoomProperties.Add(c_RoomStateKey, 0);
            options.CustomRoomProperties.Add(c_RoomHasPasswardKey, m_PasswordToggle ? 1 : 0);
            options.CustomRoomProperties.Add(c_RoomPasswardKey, m_Password);
            options.CustomRoomProperties.Add(c_MatchTypeKey, aMatchType);
            options.CustomRoomProperties.Add(c_RoundMatchGoalKey, goal);
            options.CustomRoomProperties.Add(c_RoomNameKey, SteamID);

            // Only the keys listed here are sent with the lobby's room list, which is what lets
            // OnRoomListUpdate read state, lock, password, match type, goal and name from each
            // RoomInfo.
            options.CustomRoomPropertiesForLobby = new[]
            {
                c_RoomStateKey,
                c_RoomHasPasswardKey,
                c_RoomPasswardKey,
                c_MatchTypeKey,
                c_RoundMatchGoalKey,
                c_RoomNameKey
            };
        }

        // NetworkMgr receives the room name before CreateRoom, the same step that joinOnlineRoom
        // takes before JoinRoom.
        NetworkMgr.Ins.RoomName = m_RoomName;
        PhotonNetwork.CreateRoom(m_RoomName, options);
    }


    /// <summary>
    /// オンラインラウンドマッチでホストで作成ボタンタップ時処理
    /// </summary>
    public void OnlineRoundHostButton(int goal)
    {
        OnlineHostButton(MatchManager.MatchType.RoundMatch, goal);
    }

    /// <summary>
    /// オンラインカスタムマッチでホストで作成ボタンタップ時処理
    /// </summary>
    public void OnlineCustomHostButton()
    {
        OnlineHostButton(MatchManager.MatchType.CustomMatch, 0);
    }

    /// <summary>
    /// パスワード入力決定時
    /// </summary>
    public void OnBtnPasswordEnter()
    {
        // The typed text is compared with the password read from the room listing. On a match the
        // panel closes even if joinOnlineRoom then returns early; on a mismatch the warning panel
        // opens over the password panel.
        if (m_OnlinePasswordText.text == m_WaitingPassword)
        {
            joinOnlineRoom(m_WaitingRoomname);
            m_PasswordPanel.SetActive(false);
        }
        else
        {
            m_WarningPanel.gameObject.SetActive(true);
        }

        // When both are open, the warning outranks the password panel in DoChangeStateSelector, so
        // it gets the selection.
        DoChangeStateSelector();
    }

    /// <summary>
    /// ルームへ入室ボタン時処理
    /// </summary>
    public void RoomButton(string roomname)
    {
        joinOnlineRoom(roomname);
    }

    /// <summary>
    /// パスワード取り消し時処理
    /// </summary>
    public void OnBtnPasswordCancel()
    {
        m_PasswordPanel.SetActive(false);
        DoChangeStateSelector();
    }

    /// <summary>
    /// 警告画面処理
    /// </summary>
    public void OnBtnWarningPanel()
    {
        m_WarningPanel.SetActive(false);
        DoChangeStateSelector();
    }

    /// <summary>
    /// ルーム状態更新時処理
    /// </summary>
    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        Debug.Log("OnRoomListUpdate count player " + PhotonNetwork.CountOfPlayers);

        // カーソル設定用
        var enterEventTrigger = new EventTrigger.Entry();
        // New Entry objects are made on every update and shared by all rows created in this call;
        // each plays the hover sound.
        enterEventTrigger.eventID = EventTriggerType.PointerEnter;
        enterEventTrigger.callback.AddListener(delegate { OnButtonHovered(); });

        var selectEventTrigger = new EventTrigger.Entry();
        selectEventTrigger.eventID = EventTriggerType.Select;
        selectEventTrigger.callback.AddListener(delegate { OnButtonHovered(); });

        foreach (RoomInfo roominfo in roomList)
        {
            // Each listed room's old row and dictionary entry go first, so a changed room is
            // rebuilt rather than duplicated.
            removeFromRoomRowList(roominfo.Name);

            // Entries flagged RemovedFromList only lose their row.
            if (roominfo.RemovedFromList)
            {
                continue;
            }

            // ルーム単体情報
            var playerNum = roominfo.PlayerCount;
            var roomStateStr = getRoomStateStr(roominfo);
            // Listed rooms are expected to carry the lobby-visible keys set in OnlineHostButton.
            string frendName = roominfo.CustomProperties[c_RoomNameKey].ToString();
            string roomName = roominfo.Name;
            string roomPassward = roominfo.CustomProperties[c_RoomPasswardKey].ToString();
            var matchTypeName = getMatchTypeName(roominfo);

            FRoomInfoList.Add(roominfo.Name, roominfo);

            // Rows are parented under RoomListPanel/Main, found by name for each room. New rows go
            // to the end of m_RoomItems, so an updated room moves to the last position.
            GameObject roomItemObj = Instantiate(m_RoomItemPrefab, GameObject.Find("RoomListPanel")
                .transform.Find("Main"));

            m_RoomItems.Add(new RoomItemData(roomItemObj, roominfo.Name));

            var eventTrigger = roomItemObj.AddComponent<EventTrigger>();
            eventTrigger.triggers.Add(enterEventTrigger);

            eventTrigger.triggers.Add(selectEventTrigger);

            // テキストを書き換え
            roomItemObj.transform.Find("State").GetComponentInChildren<Text>().text = roomStateStr;
            roomItemObj.transform.Find("PlayerNum").GetComponentInChildren<Text>().text =
                playerNum + " / " + roominfo.MaxPlayers;
            roomItemObj.transform.Find("RoomName").GetComponentInChildren<Text>().text = frendName;

            //パスワードがない時>鍵の表示をオフにする
            if (roominfo.CustomProperties[c_RoomHasPasswardKey].ToString() == "0")
            {
                // The lock icon stays visible for any has-passward value other than "0".
                roomItemObj.transform.Find("RoomName").Find("Lock")
                    .GetComponent<Image>().enabled = false;
            }

            // 対戦モードのテキスト
            roomItemObj.transform.Find("Match").GetComponentInChildren<Text>().text = matchTypeName;

            //ルームにパスワードがかけられた時

            if (roominfo.CustomProperties[c_RoomHasPasswardKey].ToString() == "1")
            {
                // Locked rooms open the password panel instead of joining; the room's password,
                // name and display name are captured in this closure for setWaitInfo.
                roomItemObj.GetComponent<Button>().onClick.AddListener(() =>
                {
                    setWaitInfo(roomPassward, roomName);
                    m_PasswordRoomTitleText.text = frendName;
                    m_PasswordPanel.SetActive(true);
                    DoChangeStateSelector();
                });
            }
            else
            {
                // Each closure captures the roominfo of its own loop pass.
                roomItemObj.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // ルーム入場ボタン
                    RoomButton(roominfo.Name);
                });
            }
        }

        // Paging and navigation are rebuilt once more after all rows are added.
        UpdateRoomItem();
    }

    //ルーム作成失敗
    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.Log("PunCockpit:OnCreateRoomFailed(" + returnCode + "," + message + ")");
        // A failed create drops the connection without a message and reconnects to the same region
        // through the timed path in Update.
        DoConnectServer();
    }

    //ルーム作成成功
    public override void OnCreatedRoom()
    {
        Debug.Log("OnCreatedRoom");
    }

    // ルーム入室したとき
    public override void OnJoinedRoom()
    {
        Debug.Log("OnJoinedRoom");

        ExitGames.Client.Photon.Hashtable customProp = new ExitGames.Client.Photon.Hashtable();

        // The identity comes from the room's current player list and is sent as a player property,
        // so each player's slot can be read from their properties.
        int availablePlayerID = findAvailablePlayerIdentityInRoom(PhotonNetwork.CurrentRoom.Players);
        customProp.Add(c_PlayerIdentityKey, availablePlayerID);

        PhotonNetwork.SetPlayerCustomProperties(customProp);
    }

    /// <summary>
    /// ルームシーンに移動する
    /// </summary>
    public void LoadPreStartScene()
    {
        // 試合タイプに合わせてセット
        MatchManager.MatchType matchType =
            (MatchManager.MatchType)PhotonNetwork.CurrentRoom.CustomProperties[c_MatchTypeKey];
        // Any other match type still plays the sound and loads the pre-start scene, without
        // configuring the helper.
        if (matchType == MatchManager.MatchType.CustomMatch)
        {
            m_PlayMatchHelper.PlayOnlineCustomMatch();
        }
        else if (matchType == MatchManager.MatchType.RoundMatch)
        {
            // Convert.ToInt32 turns the boxed goal property into an int.
            m_PlayMatchHelper.PlayOnlineRoundMatch(Convert.ToInt32(
                PhotonNetwork.CurrentRoom.CustomProperties[c_RoundMatchGoalKey]));
        }

        AudioManager.Play2dSound("GameStart0");

        SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.PreStart, 0.5f);
    }

    // ロビーに入ったとき
    public override void OnJoinedLobby()
    {
        Debug.Log("OnJoinedLobby");
    }

    public override void OnConnectedToMaster()
    {
        Debug.Log("OnConnectedToMaster");
    }


    // on入室失敗
    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.Log("OnJoinRoomFailed");
        // A failed join also triggers a reconnect without a disconnect message, followed by a
        // message whose close callback restores the controller selection.
        DoConnectServer();

        MessageMgr.Ins.ShowMessageKey("JoinRoomFailed", DoChangeStateSelector, "");

        // The selection is cleared so that no row stays selected behind the message.
        EventSystem.current.SetSelectedGameObject(null);
    }


    // ロビーから切断されたとき。初期化します。
    // 注意１：ロビーから切断されると、全てのルーム情報が初期化されます。復帰した場合でもパスワード等があるので自動でロビールームには入場できないようにする。
    // 注意２：オンラインロビーの場合、定期的にルーム情報が更新されるため、この機能でも対応可能ですが、今回は処理を省く。
    // 切断した際に取得しているルーム情報はクリアにする
    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.Log("OnDisconnected: " + cause);

        // 一旦ルームリスト出てる部分のボタンを削除する
        foreach (var item in m_RoomItems)
        {
            // Every row is destroyed and paging is reset to a single empty page.
            Destroy(item.Obj);
        }

        m_RoomItems.Clear();
        UpdateRoomItem();

        // The auth ticket sent by Pho_Init is cancelled on every disconnect.
        GameCore.Ins.CancelSteamAuthTicket();

        //定番の切断理由を表示する場合
        string tMsgKey = "Disconnect";
        // The key picks the localized main text, and the detail shows the cause name after a
        // space.
        string tDetailMsg = $" {cause}";
        switch (cause)
        {
            //特別な場合
            case DisconnectCause.ExceptionOnConnect:
            case DisconnectCause.DisconnectByServerLogic:
                // Both of these causes use the NumberFull text, CustomAuthenticationFailed has its
                // own text, and every other cause uses Disconnect.
                tMsgKey = "NumberFull";
                break;
            case DisconnectCause.CustomAuthenticationFailed:
                tMsgKey = "AuthenticationFailed";
                break;
        }

        // Shown only when no DoDisconnect call has happened since the last Pho_Init.
        if (FIsShowDisconnectMsg && tMsgKey != "")
        {
            MessageMgr.Ins.ShowMessageKey(tMsgKey, DoChangeStateSelector, tDetailMsg);
        }
    }


    // 接続した認証が成立したときに実行されるコールバック
    public override void OnConnected()
    {
        // The ticket is cancelled as soon as the connection is made.
        GameCore.Ins.CancelSteamAuthTicket();
    }


    // 新しいプレイヤーがルームに入室した場合、自分の端末でだけ呼び出される。
    public void OnPhotonPlayerConnected(Photon.Realtime.Player newPlayer)
    {
        // Only logs the new player's nickname and UserId.
        Debug.Log(newPlayer.NickName + "Join.");
        Debug.Log("ID : " + newPlayer.UserId);
    }
}

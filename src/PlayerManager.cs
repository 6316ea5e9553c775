/*
 * Builds one player or AI object for each in-game entry of the match settings, registers its input
 * with the input buffer, and keeps the resulting controllers in a list that is driven every step
 * and ranked by grid count. Init must run before InitSpawn, the update methods or
 * GetHighestScorePlayers, because they all read the list Init creates. Every controller's grid
 * count change recomputes the rankings of all players. The two events let other components react
 * to each player once it is set up and again once it has first spawned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class PlayerManager : MonoBehaviour {
    public List<PlayerController> Players {
        get { return m_Players; }
    }
    private AIManager m_AIManager = null;
    [SerializeField]
    private GameObject PlayerPrefab;
    [SerializeField]
    private GameObject AIPrefab;
    [SerializeField]
    private StatusManager m_StatusManager;

    private List<PlayerController> m_Players = null;

    [System.Serializable]
    public class PlayerControllerUnityEvent : UnityEvent<PlayerController> { }
    public PlayerControllerUnityEvent OnPlayerInit;
    public PlayerControllerUnityEvent OnPlayerInitSpawn;

    void Awake() {
        m_AIManager = GetComponent<AIManager>();
    }

    public void Init(int aKind = 0) {
        m_Players = new List<PlayerController>();
        List<SkinCollectable> skinList = GameCollectables.Skins;
        List<PlayerMatchSettings> playerSettings = MatchManager.Instance.PlayerSettings;

        m_StatusManager.Init();
        int k = 0;
        // i indexes the whole settings list, but k only counts the players that were actually
        // created, so OrderInMatch and OrderInGame differ once an entry is skipped.
        for (int i = 0; i < playerSettings.Count; i++) {
            PlayerMatchSettings playerSetting = playerSettings[i];
            if (!playerSetting.IsInGame) continue;
            int identity = playerSetting.Identity;

            // A human slot in a network room with no actor entry, or one marked -1, is set up as
            // disconnected, but it still gets an object below.
            if (NetworkMgr.Ins.InRoom && !playerSetting.IsAI) {
                if (identity >= NetworkMgr.Ins.ActorList.Count || NetworkMgr.Ins.ActorList[identity] == -1) {
                    NetworkMgr.Ins.SetPlayerDisconnectSettings(identity);
                }
            }

            GameObject obj = null;
            if (playerSetting.IsAI) {
                obj = Object.Instantiate(AIPrefab);
            } else {
                obj = Object.Instantiate(PlayerPrefab);
            }

            BaseInputDriver inputDriver = obj.GetComponent<BaseInputDriver>();
            // With aKind 1, only settings entry 0 gets an input buffer, and only if that entry is
            // in the game.
            if (aKind == 0 || (aKind == 1 && i == 0)) {
                bool isActive = true;
                // Humans other than the local player are registered inactive, so their input is
                // not read from this machine.
                if (NetworkMgr.Ins.InRoom && !playerSetting.IsAI && identity != NetworkMgr.Ins.PlayerNum) {
                    isActive = false;
                }
                InputBufferMgr.Ins.AddPlayerInputBuff(identity, inputDriver, isActive, playerSetting.IsAI);
            }

            PlayerController playerCtrl = obj.GetComponent<PlayerController>();
            playerCtrl.Init(this);
            playerCtrl.Identity = playerSetting.Identity;
            playerCtrl.OrderInGame = k;
            playerCtrl.OrderInMatch = i;
            playerCtrl.PlayerName = playerSetting.Name;
            playerCtrl.TeamIdentity = playerSetting.ColorId;
            playerCtrl.ChangeAppearance(skinList[playerSetting.SkinId].SkinObject, GameConstant.GetColorByIndex(playerSetting.ColorId));

            playerCtrl.OnGridCountChanged += onPlayersGridCountChange;
            playerCtrl.ChangeStatus(StatusManager.StatusIdentity.Idle);

            m_Players.Add(playerCtrl);
            OnPlayerInit.Invoke(playerCtrl);
            k++;
        }
    }

    public void InitSpawn() {
        for (int i = 0; i < Players.Count; i++) {
            Players[i].Spawn(Players[i].InitSpawnGroup, false, false);
            OnPlayerInitSpawn.Invoke(Players[i]);
        }
    }

    public void _Update(float timeStep) {
        foreach (PlayerController player in Players) {
            player._Update(timeStep);
        }
    }

    public void _EndGameUpdate(float timeStep) {
        foreach (PlayerController player in Players) {
            player._EndGameUpdate(timeStep);
        }
    }

    private void onPlayersGridCountChange(int prevCount, int currCount) {
        // Ordering by the negated count sorts players from the highest grid count to the lowest.
        List<PlayerController> sortedPlayers = new List<PlayerController>(Players).OrderBy(player => -player.GridCount).ToList();
        int prevGridCount = -1;
        for (int i = 0; i < sortedPlayers.Count; i++) {
            PlayerController player = sortedPlayers[i];
            // Tied players share the rank of the player before them, and the next distinct count
            // takes its position plus one. For counts 5, 5, 3 the ranks are 1, 1, 3.
            if (player.GridCount == prevGridCount) {
                player.GameRanking = sortedPlayers[i - 1].GameRanking;
            } else {
                player.GameRanking = i + 1;
            }
            prevGridCount = player.GridCount;
        }
    }

    /// <summary>
    /// More than one player can be returned when several tie for first place. Rankings change only
    /// when a grid count changes.
    /// </summary>
    public List<PlayerController> GetHighestScorePlayers() {
        List<PlayerController> highestScorePlayers = new List<PlayerController>();
        foreach (PlayerController player in Players) {
            if (player.GameRanking == 1) {
                highestScorePlayers.Add(player);
            }
        }
        return highestScorePlayers;
    }

    public Status GetStatus(int index) {
        return m_StatusManager.GetStatus(index);
    }

    public Status GetStatus(StatusManager.StatusIdentity id) {
        // This casts the enum to its integer index and passes it to the index overload.
        return GetStatus((int)id);
    }
}

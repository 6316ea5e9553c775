/*
 * Handles player slots for networked matches. JoinPlayer fills a PlayerMatchSettings from
 * NetworkMgr's player name and the NetworkPlayerData for that identity. The host also gives
 * newcomers a random color and skin and sends that data out. Leaving, skin changes and color
 * changes act on MatchManager.PlayerSettings only, which JoinPlayer keeps sorted by Identity.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public abstract class OnlineMatchBase : MatchBase
{
    public override int JoinPlayer(int identity = -1, bool isAI = false)
    {
        // With -1, the first free id from 0 to 3 is used, or -1 is returned when all four are
        // taken.
        if (identity == -1)
        {
            for (int i = 0; i < 4; i++)
            {
                if (m_MatchManager.IsIdAvailiable(i))
                {
                    identity = i;
                    break;
                }
            }
            //預防萬一
            if (identity == -1)
            {
                return -1;
            }
        }

        // An explicit identity that is already taken returns -1.
        if (m_MatchManager.IsIdAvailiable(identity))
        {
            PlayerMatchSettings setting = new PlayerMatchSettings(identity);
            setting.IsAI = isAI;
            string name = NetworkMgr.Ins.GetPlayerName(identity);

            int colorId = 0;
            int skinId = 0;
            NetworkPlayerData playerData = NetworkMgr.Ins.PlayerData[identity];
            // Only the host sets up an entry that is neither ready nor AI. It picks a random
            // color, adjusted to one still valid, and a random valid skin, then writes them and
            // the AI flag into the shared player data.
            if (NetworkMgr.Ins.IsActorHost() && !playerData.isReady && !playerData.isAI)
            {
                colorId = Random.Range(0, GameConstant.ColorList.Count);
                colorId = m_MatchManager.GetValidColorId(identity, colorId);
                skinId = m_MatchManager.GetRandomValidSkin();
                playerData.isAI = isAI;
                playerData.color = colorId;
                playerData.skin = skinId;
                playerData.selectState = 1;
                // Level choices are cleared; human players then receive GetFilteredLevelListNo,
                // while AI entries keep an empty list.
                playerData.LevelIdxList.Clear();
                //預設全部開啟
                if (!isAI)
                {
                    playerData.LevelIdxList = LevelDataManager.GetFilteredLevelListNo;
                }
                // Humans are marked ready at once; AI entries are not.
                playerData.isReady = !isAI;

                // Sends this identity's updated player data through SendRevMessage.
                SendRevMessage.SendPlayerData(-1, identity);
            } else
            {
                // Non-host peers, and entries that are already ready or AI, reuse the stored color
                // and skin.
                colorId = playerData.color;
                skinId = playerData.skin;
            }

            //很虎爛的一次設定方式
            setting.InitialSetup(name, colorId, skinId);
            m_MatchManager.PlayerSettings.Add(setting);
            m_MatchManager.PlayerSettings.Sort((x, y) => x.Identity.CompareTo(y.Identity));
            return identity;
        }
        return -1;
    }

    public override bool LeavePlayer(int identity)
    {
        var s = m_MatchManager.GetPlayerMatchSettings(identity);
        if (s != null)
        {
            m_MatchManager.PlayerSettings.Remove(s);
            return true;
        }
        return false;
    }

    public override int ChangePlayerSkin(int identity, int skinId)
    {
        var s = m_MatchManager.GetPlayerMatchSettings(identity);
        s.SkinId = skinId;
        return skinId;
    }
    public override int ChangePlayerColor(int identity, int colorId, int direction = 1)
    {
        var s = m_MatchManager.GetPlayerMatchSettings(identity);
        // May return a different color than requested; here it is only applied to the local
        // settings entry.
        colorId = m_MatchManager.GetValidColorId(identity, colorId, direction);
        s.ColorId = colorId;
        return colorId;
    }



}

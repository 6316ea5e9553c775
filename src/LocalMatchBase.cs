/*
 * Handles player slots for local matches. Joining builds a PlayerMatchSettings from a localized
 * default name and the saved PlayerPrefs choices, leaving removes that entry, and color and skin
 * changes edit it in place. All of these work on MatchManager.PlayerSettings, which JoinPlayer
 * keeps sorted by Identity.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class LocalMatchBase : MatchBase
{
    public override int JoinPlayer(int identity = -1, bool isAI = false)
    {
        // With identity -1, the first free id from 0 to 3 is taken; if all four are in use, -1 is
        // returned and nothing is added.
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

        // An explicit identity that is already taken also returns -1.
        if (m_MatchManager.IsIdAvailiable(identity))
        {
            PlayerMatchSettings setting = new PlayerMatchSettings(identity);
            setting.IsAI = isAI;
            // Name keys are 1-based, so identity 0 reads LocalPlayerDefaultName1.
            string name = LocalizationManager.GetText("LocalPlayerDefaultName" + (identity + 1));
            // A missing saved color reads as -1 and is replaced by a random index into
            // GameConstant.ColorList.
            int colorId = PlayerPrefs.GetInt("PlayerColorId" + identity, -1);
            if (colorId == -1)
            {
                colorId = Random.Range(0, GameConstant.ColorList.Count);
            }

            //原來的顏色可能已經被選走了 所以要再確認一次
            colorId = m_MatchManager.GetValidColorId(identity, colorId);
            // AI players get a random valid skin; humans get their saved skin, or 0 if none was
            // saved.
            int skinId = setting.IsAI ? m_MatchManager.GetRandomValidSkin() : PlayerPrefs.GetInt("PlayerSkinId" + identity, 0);
            //很虎爛的一次設定方式
            setting.InitialSetup(name, colorId, skinId);
            m_MatchManager.PlayerSettings.Add(setting);
            // Re-sorting after the add keeps ids in order: with 0 and 2 present, joining 1 gives
            // 0, 1, 2.
            m_MatchManager.PlayerSettings.Sort((x, y) => x.Identity.CompareTo(y.Identity));
            return identity;
        }
        return -1;
    }

    public override bool LeavePlayer(int identity)
    {
        // Returns false without changing anything when this identity has no settings entry.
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
        // The skin is stored without validation and returned as given.
        s.SkinId = skinId;
        return skinId;
    }
    public override int ChangePlayerColor(int identity, int colorId, int direction = 1)
    {
        var s = m_MatchManager.GetPlayerMatchSettings(identity);
        // GetValidColorId may replace the requested color, searching in the given direction, so
        // callers should use the returned id.
        colorId = m_MatchManager.GetValidColorId(identity, colorId, direction);
        s.ColorId = colorId;
        return colorId;
    }
}

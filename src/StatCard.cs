/*
 * Holds the UI references for one player's stat card and exposes them as properties for other code
 * to fill in. Only Ranking has logic: setting it picks a medal sprite and writes the rank number,
 * or hides the medal when there is no sprite for that rank.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StatCard : MonoBehaviour
{
    [Header("Prefab")]
    [SerializeField]
    List<Sprite> m_Medals = default;

    [Header("Reference")]
    [SerializeField]
    RectTransform m_Background = default;
    [SerializeField]
    Image m_MedalImage = default;
    [SerializeField]
    Text m_RankingText = default;
    [SerializeField]
    RawImage m_PlayerImage = default;
    [SerializeField]
    Text m_PlayerName = default;
    [SerializeField]
    Text m_GridText = default;
    [SerializeField]
    Text m_CoinText = default;
    [SerializeField]
    Text m_KillText = default;
    [SerializeField]
    Text m_DeathText = default;
    [SerializeField]
    Text m_SpecialTitle = default;
    [SerializeField]
    Text m_SpecialText = default;
    [SerializeField]
    Text m_ItemText = default;
    [SerializeField]
    Text m_PointText = default;

    /// <summary>
    /// The setter does not run for this initial value, so the medal image keeps its editor state
    /// until Ranking is assigned.
    /// </summary>
    int m_Ranking = 4;
    public int Ranking
    {
        get => m_Ranking;
        set
        {
            m_Ranking = value;
            // Ranks from 1 up to the number of sprites get a medal; e.g. with three sprites, rank
            // 2 shows m_Medals[1] and the text "2", while rank 4 hides the medal.
            if (m_Medals.Count >= m_Ranking)
            {
                m_MedalImage.gameObject.SetActive(true);
                m_MedalImage.sprite = m_Medals[m_Ranking - 1];
                m_RankingText.text = m_Ranking.ToString();
            }
            else
            {
                // The ranking text is left as it was when the medal is hidden.
                m_MedalImage.gameObject.SetActive(false);
            }
        }
    }


    /// <summary>
    /// This and every property below simply read or replace the serialized reference behind it.
    /// </summary>
    public RectTransform Background
    {
        get => m_Background;
        set => m_Background = value;
    }

    public RawImage PlayerImage
    {
        get => m_PlayerImage;
        set => m_PlayerImage = value;
    }
    public Text PlayerName
    {
        get => m_PlayerName;
        set => m_PlayerName = value;
    }
    public Text GridText
    {
        get => m_GridText;
        set => m_GridText = value;
    }
    public Text CoinText
    {
        get => m_CoinText;
        set => m_CoinText = value;
    }
    public Text KillText
    {
        get => m_KillText;
        set => m_KillText = value;
    }
    public Text DeathText
    {
        get => m_DeathText;
        set => m_DeathText = value;
    }
    public Text SpecialTitle
    {
        get => m_SpecialTitle;
        set => m_SpecialTitle = value;
    }
    public Text SpecialText
    {
        get => m_SpecialText ;
        set => m_SpecialText = value;
    }
    public Text ItemText
    {
        get => m_ItemText;
        set => m_ItemText = value;
    }
    public Text PointText
    {
        get => m_PointText;
        set => m_PointText = value;
    }
}

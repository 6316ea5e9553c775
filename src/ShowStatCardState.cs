/*
 * Runs the game-over step that deals out one stat card per player. OnEnter sets the show timer and
 * creates the cards, each tweening from a fixed start point to its slot. DoAction counts the timer
 * down from Show (1.5) into Stay (3.0) and then Terminate, which IsFinished reports. OnExit fades
 * in the quit hint text over one second.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShowStatCardState : GameOverState
{
    private GameOverPanelState m_State = GameOverPanelState.Show;
    private float m_Timer = 0f;
    private List<StatCard> m_StatCards;

    private float m_ShowTime = 1.5f;
    private float m_StayTime = 3.0f;

    public ShowStatCardState(GameOverStateMachine fsm) : base(fsm) { }

    /// <summary>
    /// Cards tween from this point; the Vector2 becomes a Vector3 with z = 0 and converts back to
    /// Vector2 inside the lerps.
    /// </summary>
    private Vector3 m_StatCardStartPos = new Vector2(-1300, 0);

    public override void DoAction(float timeStep)
    {
        switch (m_State)
        {
            case GameOverPanelState.Show:
                // A phase switches on the first call after the timer reaches zero. With steps of
                // 0.5, 1.5 goes to 1.0, 0.5 and 0.0, and the fourth call switches, so a phase
                // lasts about its time plus one step.
                if (m_Timer > 0)
                {
                    m_Timer -= timeStep;
                }
                else
                {
                    m_State = GameOverPanelState.Stay;
                    m_Timer = m_StayTime;
                }
                break;
            // Terminate has no case, so once it is reached DoAction does nothing further.
            case GameOverPanelState.Stay:
                if (m_Timer > 0)
                {
                    m_Timer -= timeStep;
                }
                else
                {
                    m_State = GameOverPanelState.Terminate;
                }
                break;
        }
    }

    public override bool IsFinished()
    {
        return m_State == GameOverPanelState.Terminate;
    }

    public override void OnEnter()
    {
        // Only the Show length is set here; the phase field keeps its current value, which starts
        // as Show.
        m_Timer = m_ShowTime;
        generateStatCardsUI();
    }

    public override void OnExit()
    {
        // Each update sets the hint text's alpha to the tween progress; IsFinished has already
        // returned true, so nothing waits for this fade.
        TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 1f,
            (float progress) =>
            {
                Color c = m_StateMachine.GameOverUIManager.QuitRoundMatchHintText.color;
                c.a = progress;
                m_StateMachine.GameOverUIManager.QuitRoundMatchHintText.color = c;
            }, null);
    }

    private void generateStatCardsUI()
    {
        // Cards are 450 apart and centred on x = 0: with 3 players startX is -450, giving targets
        // -450, 0 and 450.
        var allPlayerStats = m_StateMachine.MatchStatsHandler.PlayerMatchStats;
        m_StatCards = new List<StatCard>();
        int count = allPlayerStats.Count;
        float gapX = 450;
        float startX = -((count - 1) * gapX) / 2f;
        // The third tween argument is 0.2 plus 0.05 per card index, for example 0.3 for the third
        // card.
        float phaseTime = 0.2f;
        float intervalTime = 0.05f;
        int i = 0;

        // This loops over the same collection counted above, and i also indexes
        // PlayerPreviewCameras, so that list needs at least as many entries as there are players.
        foreach (var p in m_StateMachine.MatchStatsHandler.PlayerMatchStats)
        {
            StatCard s = GameObject.Instantiate(m_StateMachine.GameOverUIManager.StatCardPrefab, m_StateMachine.GameOverUIManager.RoundMatchStatisticsPanel);
            RectTransform rect = s.GetComponent<RectTransform>();
            Vector2 targetPos = new Vector2(startX + (i * gapX), 0);
            rect.localScale = Vector3.one;
            // Each new card is moved to the front of the sibling list, so later cards draw behind
            // earlier ones.
            rect.SetAsFirstSibling();
            rect.anchoredPosition = m_StatCardStartPos;

            PreviewCamera camera = m_StateMachine.GameOverUIManager.PlayerPreviewCameras[i];

            s.Ranking = p.MatchRanking;
            s.PlayerImage.texture = camera.PreviewTexture;
            s.PlayerName.text = p.PlayerName;
            s.GridText.text = p.TotalGridCount.ToString();
            s.CoinText.text = p.TotalCoinCount.ToString();
            s.KillText.text = p.TotalKillCount.ToString();
            s.DeathText.text = p.TotalDeathCount.ToString();
            s.ItemText.text = p.TotalItemEatenCount.ToString();
            s.PointText.text = p.TotalRoundMatchPoint.ToString();
            // Only alpha changes to 0.5; the existing RGB is kept.
            s.SpecialText.color = new Color(s.SpecialText.color.r, s.SpecialText.color.g, s.SpecialText.color.b, 0.5f);

            m_StatCards.Add(s);

            // Only the first card's tween gets the extra callback that plays ShowStatCard0, so the
            // sound plays once per deal rather than once per card.
            if (i == 0)
            {
                TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutBack, 2f, phaseTime + (i * intervalTime),
                            (float progress) =>
                            {
                                // targetPos is a per-iteration local, so each closure keeps its
                                // own card's target. LerpUnclamped lets EaseOutBack overshoot past
                                // it, and the completion callback snaps the card exactly onto it.
                                Vector2 tp = targetPos;
                                rect.anchoredPosition = Vector2.LerpUnclamped(m_StatCardStartPos, tp, progress);
                            }, () =>
                            {
                                Vector2 tp = targetPos;
                                rect.anchoredPosition = tp;
                            }, () =>
                            {
                                AudioManager.Play3dSoundAtCamera("ShowStatCard0");
                            });
            }
            else
            {
                TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutBack, 2f, phaseTime + (i * intervalTime),
                            (float progress) =>
                            {
                                Vector2 tp = targetPos;
                                rect.anchoredPosition = Vector2.LerpUnclamped(m_StatCardStartPos, tp, progress);
                            }, () =>
                            {
                                Vector2 tp = targetPos;
                                rect.anchoredPosition = tp;
                            }, null);
            }
            i++;
        }
    }
}

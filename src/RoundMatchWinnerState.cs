/*
 * Presents the round-match winner. OnEnter sorts the players by round-match total and picks the
 * winner. It sets the name, spins up a tinted copy of the winner's skin for the winner camera and
 * pops in the winner text. DoAction then slides the winner banner in, waits through Run and Stay,
 * and slides the end panel off downward before reaching Terminate.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class RoundMatchWinnerState : GameOverState {
    /// <summary>
    /// Phase durations, loaded into m_Timer at each phase start; the whole sequence takes about 4.8
    /// s of timeStep.
    /// </summary>
    private float m_ShowTime = 1.5f;
    private float m_RunTime = 1.5f;
    private float m_StayTime = 1f;
    private float m_HideTime = 0.8f;
    private GameOverPanelState m_State;
    private float m_Timer;
    /// <summary>
    /// Show lerps the winner banner from y 780 down to y 175.
    /// </summary>
    private Vector2 m_RoundMatchWinnerImageOriginalPos = new Vector2(0f, 780f);
    private Vector2 m_RoundMatchWinnerImageTargetPos = new Vector2(0f, 175f);
    private Vector2 m_RoundMatchRacePanelOriginalPos = new Vector2(0f, 0f);
    private Vector2 m_RoundMatchRacePanelImageTargetPos = new Vector2(0f, -950f);

    /// <summary>
    /// sorted in ascending order
    /// </summary>
    private List<PlayerMatchStats> m_SortedMatchStatsOfPlayers;

    public RoundMatchWinnerState(GameOverStateMachine fsm) : base(fsm) { }

    public override void DoAction(float timeStep) {
        if (m_State == GameOverPanelState.Show) {
            if (m_Timer > 0f) {
                m_Timer -= timeStep;

                float timeProgress = 1f - m_Timer / m_ShowTime;
                // EaseOutExpo moves the banner quickly at first and settles it gently into place.
                float progress = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseOutExpo)(0f, 1f, timeProgress);
                Vector2 finalPosition = Vector2.LerpUnclamped(m_RoundMatchWinnerImageOriginalPos, 
                                                             m_RoundMatchWinnerImageTargetPos, progress);
                m_StateMachine.GameOverUIManager.RoundMatchWinner.anchoredPosition = finalPosition;
            } else {
                m_State = GameOverPanelState.Run;
                m_Timer = m_RunTime;
                // Pins the banner exactly on target, because the last Show frame may have used a
                // negative timer.
                m_StateMachine.GameOverUIManager.RoundMatchWinner.anchoredPosition = m_RoundMatchWinnerImageTargetPos;
            }
        } else if (m_State == GameOverPanelState.Run) {
            if (m_Timer > 0f) {
                // Run and Stay only wait out their timers; nothing is animated.
                m_Timer -= timeStep;
            } else {
                m_State = GameOverPanelState.Stay;
                m_Timer = m_StayTime;
            }
        } else if (m_State == GameOverPanelState.Stay) {
            if (m_Timer > 0f) {
                m_Timer -= timeStep;
            } else {
                m_State = GameOverPanelState.Hide;
                m_Timer = m_HideTime;
            }
        } else if (m_State == GameOverPanelState.Hide) {
            if (m_Timer > 0f) {
                m_Timer -= timeStep;
                float timeProgress = 1f - m_Timer / m_HideTime;
                float progress = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseInExpo)(0f, 1f, timeProgress);

                // Slides the end panel from the origin to 1350 units below it, accelerating with
                // EaseInExpo.
                Vector2 panelPosition = Vector2.LerpUnclamped(new Vector2(0f, 0f), 
                                                            new Vector2(0f, -1350f), progress);
                m_StateMachine.GameOverUIManager.RoundMatchEndPanel.anchoredPosition = panelPosition;
            } else {
                m_State = GameOverPanelState.Terminate;
            }
        }
    }

    public override bool IsFinished() {
        return m_State == GameOverPanelState.Terminate;
    }

    public override void OnEnter() {
        // Must come first, because it also builds m_SortedMatchStatsOfPlayers, which the next
        // lines index.
        int roundMatchWinnerOrderInMatch = getRoundMatchWinnerOrderInMatch();

        m_StateMachine.GameOverUIManager.RoundMatchWinnerName.text = m_SortedMatchStatsOfPlayers[roundMatchWinnerOrderInMatch].PlayerName;
        showRoundMatchResultUI(roundMatchWinnerOrderInMatch);

        m_StateMachine.GameOverUIManager.RoundMatchWinnerText.gameObject.SetActive(true);
        // Scales the winner text up with an elastic overshoot. The extra argument is m_ShowTime -
        // 1f (0.5 by default), and the winner sound sits in the last callback.
        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutElastic, 1f, m_ShowTime - 1f, 
            delegate (float progress) {
                m_StateMachine.GameOverUIManager.RoundMatchWinnerText.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, progress);
            }, null, delegate() {
                AudioManager.Play2dSound("WinnerPop0");
            }
        );
        
        m_Timer = m_ShowTime;
    }

    public override void OnExit() { } 

    private int getRoundMatchWinnerOrderInMatch() {
        m_SortedMatchStatsOfPlayers = new List<PlayerMatchStats>(m_StateMachine.MatchStatsHandler.PlayerMatchStats);
        m_SortedMatchStatsOfPlayers.Sort(delegate (PlayerMatchStats x, PlayerMatchStats y) {
            return x.TotalRoundMatchPoint.CompareTo(y.TotalRoundMatchPoint);
        });

        int winnerIndex = -1;
        int sortedIndex = 0;
        foreach (PlayerMatchStats stats in m_SortedMatchStatsOfPlayers) {
            // Keeps the last index whose total reaches the goal. Because the list is ascending,
            // that is the highest total at or above the goal. It stays -1 if nobody reached the
            // goal, and OnEnter indexes with the result, so it relies on at least one player
            // having done so.
            if (stats.TotalRoundMatchPoint >= MatchManager.Instance.RoundMatchGoal) {
                winnerIndex = sortedIndex;
            }
            sortedIndex++;
        }
        return winnerIndex;
    }

    private void showRoundMatchResultUI(int winnerIndex) {
        Skin winnerSkin = m_SortedMatchStatsOfPlayers[winnerIndex].PlayerSkin;
        Color winnerColor = m_SortedMatchStatsOfPlayers[winnerIndex].PlayerColor;
        // The copy is placed far from the origin and is shown only through the winner camera,
        // which is given it as a target below.
        GameObject winnerObj = GameObject.Instantiate(winnerSkin.gameObject, new Vector3(99999, 9999), Quaternion.identity);
        Skin copySkin = winnerObj.GetComponent<Skin>(); 
        // Reading Renderer.material gives this copy its own material instance, so tinting it
        // leaves the original skin's material untouched.
        copySkin.MainMeshRenderer.material.color = winnerColor;

        TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 0.25f,
            delegate (float progress) {
                // Spins from 0 to 1800 degrees about y, which is five full turns.
                float rotation = 0f * (1f - progress) + 1800f * progress;
                winnerObj.transform.localRotation = Quaternion.Euler(0f, rotation, 0f);
            }, null
        );

        m_StateMachine.GameOverUIManager.RoundMatchWinnerCamera.gameObject.SetActive(true);
        m_StateMachine.GameOverUIManager.RoundMatchWinnerCamera.AddTargets(winnerObj);
    }
}

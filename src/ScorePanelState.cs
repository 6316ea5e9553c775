/*
 * Runs the end-of-game score panel. OnEnter picks which menu and option to show, fixes the top
 * score, builds the score bars and creates one preview camera and tinted skin per player. DoAction
 * slides the panel group to the origin, then fills every bar from a shared counter, popping a
 * crown or loser icon as each bar fills. It waits one more second and then terminates. On exit,
 * online matches fade in a quit hint.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class ScorePanelState : GameOverState {
    /// <summary>
    /// m_ScoreBarAddUpSpeed sets how fast the shared fill counter grows; m_StayTime is not read by
    /// this state.
    /// </summary>
    private float m_ShowTime = 1.0f;
    private float m_ScoreBarAddUpSpeed = 7.5f;
    private float m_StayTime = 1.0f;
    /// <summary>
    /// Shared fill counter in grid-count units; every bar compares its own grid count against it.
    /// </summary>
    private float m_ScoreBarAddUpCounter;
    private Vector2 m_PanelInitialPosition;
    private Vector2 m_PanelEaseVector;
    private Vector2 m_ScorePanelTargetAnchorPosition = new Vector2(0f, 0f);
    /// <summary>
    /// The highest score, but at least 1, because Run divides by it.
    /// </summary>
    private int m_MaxScore;
    private GameOverPanelState m_State;
    private float m_Timer;

    public ScorePanelState(GameOverStateMachine fsm) : base(fsm) { }

    public override void DoAction(float timeStep) {
        if (m_State == GameOverPanelState.Show) {
            if (m_Timer > 0f) {
                m_Timer -= timeStep;
                float timeProgress = 1f - m_Timer / m_ShowTime;
                float progress = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseOutQuart)(0f, 1f, timeProgress);
                // Moves the panel from wherever it started toward the target along the precomputed
                // offset, slowing near the end.
                Vector2 finalPosition = m_PanelInitialPosition + m_PanelEaseVector * progress;
                m_StateMachine.GameOverUIManager.GameOverUIGroup.anchoredPosition = finalPosition;
            } else {
                m_State = GameOverPanelState.Run;
                // Snaps exactly onto the target. The timer is not reset here because Run ends on
                // the counter, not on time.
                m_StateMachine.GameOverUIManager.GameOverUIGroup.anchoredPosition = m_ScorePanelTargetAnchorPosition;
            }
        } else if (m_State == GameOverPanelState.Run) {
            float previousCounter = m_ScoreBarAddUpCounter;
            // The growth per step is timeStep × max / 2, so the counter reaches the top score in
            // about 2 s whatever its size. For example, a top score of 30 fills at 15 per second.
            m_ScoreBarAddUpCounter += timeStep * m_ScoreBarAddUpSpeed * m_MaxScore / 15f;
            // Bar i and PlayerStats[i] are paired by index.
            for (int i = 0; i < m_StateMachine.MatchStatsHandler.CurrGameStats.PlayerStats.Count; i++) {
                StaticsBarUI targetBar = m_StateMachine.GameOverUIManager.PlayerScoreBars[i];
                int gridCount = m_StateMachine.MatchStatsHandler.CurrGameStats.PlayerStats[i].GridCount;

                if (targetBar.IsFull() && targetBar.IconState == StaticsBarUI.PopIconState.None) {
                    // A bar whose grid count is below the top score belongs to a
                    // player with less than the top score; bars that fill at the top score,
                    // including ties, get the crown.
                    if (gridCount < m_MaxScore) {
                        AudioManager.Play3dSoundAtCamera("PoopPop0", 1f + UnityEngine.Random.Range(-0.2f, 0.8f));
                        targetBar.PopIcon(GameObject.Instantiate(m_StateMachine.GameOverUIManager.LoserIconPrefab, 
                                    m_StateMachine.GameOverUIManager.ScorePanel.transform).GetComponent<RectTransform>());
                    } else {
                        AudioManager.Play2dSound("CrownPop0");
                        // winner / tie winner
                        targetBar.PopIcon(GameObject.Instantiate(m_StateMachine.GameOverUIManager.WinnerIconPrefab, 
                                    m_StateMachine.GameOverUIManager.ScorePanel.transform).GetComponent<RectTransform>());
                    }
                } else {
                    float barValue = 1f;
                    // A player with zero grid count gets a full bar straight away and so reaches
                    // the icon branch on a later frame.
                    if (gridCount != 0) {
                        barValue = m_ScoreBarAddUpCounter / gridCount;
                    }
                    if (barValue > 1f) {    // protect bar value overflow
                        barValue = 1f;
                    }
                    
                    targetBar.Value = barValue;

                    // The label follows the bar's own ease and is truncated. With an ease output
                    // of 0.5 and a grid count of 7, it shows 3.
                    int labelValue = (int)(EasingFunction.GetEasingFunction(targetBar.AddScoreEaseType)(0f, 1f, barValue) * gridCount);
                    if (targetBar.LabelTextInt != labelValue) {
                        targetBar.LabelTextInt = labelValue;
                        // The value passed with the tick sound rises with the counter, from 0.4
                        // toward about 1.4 as the counter nears the top score.
                        AudioManager.Play3dSoundAtCamera("AddScore0", 0.4f + m_ScoreBarAddUpCounter / m_MaxScore);
                    }

                    targetBar.LabelText = labelValue.ToString();
                }              
            }

            // The extra 1 keeps Run going past m_MaxScore, and testing the counter from before this
            // frame's step gives one more pass, so the top bars still reach the crown branch before
            // the state changes.
            if (previousCounter > m_MaxScore + 1) {
                m_State = GameOverPanelState.Stay;
                // Stay's wait is loaded from m_ShowTime.
                m_Timer = m_ShowTime;
            }

        } else if (m_State == GameOverPanelState.Stay) {
            if (m_Timer > 0f) {
                m_Timer -= timeStep;
            } else {
                m_State = GameOverPanelState.Terminate;
            }
        }
    }

    public override void OnEnter() {
        // Lowers the in-game music while the results show.
        AudioManager.ChangeMusicInGameVolume(0.5f, 1f);

        m_StateMachine.GameOverUIManager.EventSystem.gameObject.SetActive(true);

        m_StateMachine.GameOverUIManager.EventSystem.enabled = true;
        // Round matches show only the round option; online custom matches show the text panel
        // without the menu; local custom matches show the menu and select the custom option.
        if (MatchManager.Instance.IsRoundMatch) {
            m_StateMachine.GameOverUIManager.GameOverMenu.SetActive(false);
            m_StateMachine.GameOverUIManager.CustomMatchTextPanel.SetActive(false);
            m_StateMachine.GameOverUIManager.GameOverOption_Round.SetActive(true);
            m_StateMachine.GameOverUIManager.EventSystem.SetSelectedGameObject(m_StateMachine.GameOverUIManager.GameOverOption_Round);
        } else {
            m_StateMachine.GameOverUIManager.GameOverOption_Custom.SetActive(true);
            if (MatchManager.Instance.IsOnlineMatch) {
                m_StateMachine.GameOverUIManager.GameOverMenu.SetActive(false);
                m_StateMachine.GameOverUIManager.CustomMatchTextPanel.SetActive(true);
            } else {
                m_StateMachine.GameOverUIManager.GameOverMenu.SetActive(true);
                m_StateMachine.GameOverUIManager.CustomMatchTextPanel.SetActive(false);
                m_StateMachine.GameOverUIManager.EventSystem.SetSelectedGameObject(m_StateMachine.GameOverUIManager.GameOverOption_Custom);
            }
        }
        
        if (m_StateMachine.MatchStatsHandler.CurrGameStats.HighestScore < 1) {
            m_MaxScore = 1;
        } else {
            m_MaxScore = m_StateMachine.MatchStatsHandler.CurrGameStats.HighestScore;
        }

        // Bars are built against the clamped top score, so a game where everyone scored 0 still
        // has a nonzero scale.
        m_StateMachine.GameOverUIManager.GenerateGameOverPanelUI(m_MaxScore);
        m_StateMachine.GameOverUIManager.GameOverUIGroup.gameObject.SetActive(true);

        m_PanelInitialPosition = m_StateMachine.GameOverUIManager.GameOverUIGroup.anchoredPosition;
        // Must be computed after the group is built and activated, because Show adds this offset
        // times the eased progress to the starting position.
        m_PanelEaseVector = m_ScorePanelTargetAnchorPosition - m_PanelInitialPosition;
        
        // instantiate skin for round-match-stat
        m_StateMachine.GameOverUIManager.PlayerPreviewCameras = new List<PreviewCamera>();
        // One preview camera per player, each with a copy of that player's skin under its preview
        // root.
        foreach (PlayerMatchStats stats in m_StateMachine.MatchStatsHandler.PlayerMatchStats) {
            int orderInMatch = stats.PlayerOrderInMatch;
            // Cameras are placed 1000 units apart along x by PlayerOrderInMatch, so each skin sits
            // at its own spot.
            PreviewCamera targetCamera = GameObject.Instantiate(m_StateMachine.GameOverUIManager.RoundMatchStatCameraPrefab, 
                    new Vector3(orderInMatch * 1000, 0f, 0f), Quaternion.Euler(35f, -89f, -25f), 
                    m_StateMachine.GameOverUIManager.transform).GetComponent<PreviewCamera>();
            GameObject targetSkin = GameObject.Instantiate(stats.PlayerSkin.gameObject, targetCamera.PreviewRoot);
            // Both the skin root and its main mesh are moved to the PreviewPlayers layer.
            targetSkin.layer = LayerMask.NameToLayer("PreviewPlayers");
            targetSkin.transform.localRotation = Quaternion.identity;
            targetSkin.transform.localPosition = Vector3.zero;
            Skin copiedSkin = targetSkin.GetComponent<Skin>();
            copiedSkin.MainMeshRenderer.gameObject.layer = LayerMask.NameToLayer("PreviewPlayers");
            // Tints this copy's own material instance with the player's colour.
            copiedSkin.MainMeshRenderer.material.color = stats.PlayerColor;
            m_StateMachine.GameOverUIManager.PlayerPreviewCameras.Add(targetCamera);
        }

        m_Timer = m_ShowTime;
    }

    public override void OnExit() {
        // Only online matches fade the quit hint from transparent to opaque, keeping its RGB and
        // changing only alpha.
        if (MatchManager.Instance.IsOnlineMatch) {
            TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 1f, 
            delegate (float progress){
                Color color = m_StateMachine.GameOverUIManager.QuitCustomMatchHintText.color;
                color.a = progress;
                m_StateMachine.GameOverUIManager.QuitCustomMatchHintText.color = color;
            }, null);
        }
    }

    public override bool IsFinished() {
        return m_State == GameOverPanelState.Terminate;
    }
}

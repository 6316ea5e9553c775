/*
 * Runs the showdown announcement in the game-over sequence. OnEnter shows the panel and shrinks
 * the title from 20 times to 1 times its size over 3.5 seconds. When that tween completes, it
 * plays a sound, spawns a fading and growing copy of the title, places a card for each showdown
 * player, and shakes both the panel and the camera. DoAction steps a timer through Show (1.5), Run
 * (1.5) and Stay (1.0) to Terminate, which IsFinished reports; the timer is not tied to any tween.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowdownPanelState : GameOverState
{
    private GameOverPanelState m_State = GameOverPanelState.Show;
    private float m_Timer = 0f;

    private float m_ShowTime = 1.5f;
    private float m_RunTime = 1.5f;
    private float m_StayTime = 1.0f;

    public ShowdownPanelState(GameOverStateMachine fsm) : base(fsm) { }

    public override void DoAction(float timeStep)
    {
        switch (m_State)
        {
            case GameOverPanelState.Show:
                // Each phase counts down and switches on the first call after reaching zero or
                // less; the reset to the next phase's length discards any negative leftover.
                if (m_Timer > 0)
                {
                    m_Timer -= timeStep;
                }
                else
                {
                    m_State = GameOverPanelState.Run;
                    m_Timer = m_RunTime;
                }
                break;
            case GameOverPanelState.Run:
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
        m_StateMachine.GameOverUIManager.ShowdownPanel.gameObject.SetActive(true);

        // The title scales linearly from 20 down to 1, and the completion callback carries every
        // later effect.
        TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3.5f,
            (float progress) =>
            {
                m_StateMachine.GameOverUIManager.ShowdownTitleText.transform.localScale = Vector3.one * Mathf.LerpUnclamped(20, 1, progress);
            },
            () =>
            {
                AudioManager.Play3dSoundAtCamera("SmashUI0");

                // The copy is a sibling of the title and starts at its current 1x scale. It acts
                // as an echo whose alpha goes from 0.5 to 0 over 1.5 seconds while it grows from 1
                // to 3 over one second.
                Text copyTitle = GameObject.Instantiate(m_StateMachine.GameOverUIManager.ShowdownTitleText, m_StateMachine.GameOverUIManager.ShowdownTitleText.transform.parent);

                TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 1.5f,
                     (float progress) =>
                     {
                         Color c = copyTitle.color;
                         c.a = Mathf.LerpUnclamped(0.5f, 0, progress);
                         copyTitle.color = c;
                     }, null);

                TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutQuart, 1f,
                     (float progress) =>
                     {
                         float scaleValue = Mathf.LerpUnclamped(1, 3, progress);
                         copyTitle.transform.localScale = Vector3.one * scaleValue;
                     }, null);

                // Cards are 360 apart and centred: two players give startX = -180 and positions
                // -180 and 180.
                var showDownPlayers = MatchManager.Instance.GetRoundMatch().ShowdownPlayerIds;

                float gapX = 360f;
                float startX = -((showDownPlayers.Count - 1) * gapX) / 2f;

                int i = 0;
                foreach (var id in showDownPlayers)
                {
                    float showPosX = startX + (i * gapX);
                    // Stats are looked up by id, and PlayerOrderInMatch picks the preview camera,
                    // so the camera index follows match order, not the order of the showdown list.
                    PlayerMatchStats playerStat = m_StateMachine.MatchStatsHandler.GetPlayerMatchStatWithId(id);

                    var candidateUI = GameObject.Instantiate(m_StateMachine.GameOverUIManager.ShowdownCandidatePrefab, m_StateMachine.GameOverUIManager.ShowdownCandidateParent);
                    candidateUI.GetComponent<RectTransform>().anchoredPosition = new Vector2(showPosX, 0);
                    candidateUI.PlayerImage.texture = m_StateMachine.GameOverUIManager.PlayerPreviewCameras[playerStat.PlayerOrderInMatch].PreviewTexture;
                    candidateUI.PlayerName.text = playerStat.PlayerName;

                    // Scale is set directly from progress, so the elastic ease can push each
                    // portrait briefly past full size.
                    TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutElastic, 1f,
                     (float progress) =>
                     {
                         candidateUI.PlayerImage.transform.localScale = Vector3.one * progress;
                     }, null);

                    i++;
                }

                //震動效果
                TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 1.6f,
                (float progress) =>
                {
                    // The radius is dis cubed over 50 squared. At progress 0.5, dis is 25 and the
                    // offset is at most 25 × 0.25 = 6.25, falling to 0 as progress reaches 1.
                    float shakeAmount = 50;
                    float startShakePercentage = 1 - progress;
                    float dis = startShakePercentage * shakeAmount;
                    Vector2 randomPercentage = UnityEngine.Random.insideUnitCircle * dis * Mathf.Pow(dis / shakeAmount, 2);

                    m_StateMachine.GameOverUIManager.ShowdownPanel.anchoredPosition = randomPercentage;
                }, () =>
                {
                    // Completion puts the panel back at the origin so no random offset remains.
                    m_StateMachine.GameOverUIManager.ShowdownPanel.anchoredPosition = Vector2.zero;
                }
                );

                //鏡頭震動
                ShakeCamera.Instance.Shake(0.60f, 0.5f);

            });
        // The timer starts now, before the title tween's callback runs, so the Show phase overlaps
        // the shrink.
        m_Timer = m_ShowTime;
    }

    public override void OnExit()
    {
    }
}

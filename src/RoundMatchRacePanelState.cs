/*
 * Animates the round-match race panel. OnEnter builds a course of checkpoints and stripes sized
 * from the round-match goal, one pointer and one hidden "+N" label per player, and copies of
 * score-bar icons that fly along curved paths onto the pointers. DoAction then steps a phase
 * machine driven by m_Timer. Show fades the panel group in, Run eases each pointer from its
 * previous-total position to its new-total position while counting its label up, and Stay holds
 * the final values. Hide slides the race panel down only when a showdown is needed or the match is
 * finished; otherwise Stay ends straight in Terminate.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class RoundMatchRacePanelState : GameOverState {
    /// <summary>
    /// Phase durations. Each one is loaded into m_Timer when its phase starts and counted down by
    /// timeStep. m_ShowTime also divides the alpha ramp and sets the icon tween argument in
    /// OnEnter.
    /// </summary>
    private float m_ShowTime = 0.8f;
    private float m_RunTime = 1.5f;
    private float m_StayTime = 1.2f;
    private float m_HideTime = 1.3f;
    /// <summary>
    /// Current phase; IsFinished reports true once this reaches Terminate.
    /// </summary>
    private GameOverPanelState m_State;
    private float m_Timer;
    private Vector2 m_RoundMatchRacePanelOriginalPos = new Vector2(0f, 0f);
    /// <summary>
    /// Hide lerps RacePanel from the original position to this target, which is 950 units straight
    /// down.
    /// </summary>
    private Vector2 m_RoundMatchRacePanelImageTargetPos = new Vector2(0f, -950f);
    
    /// <summary>
    /// Only players with PlayerOrderInGame other than -1 get an entry here, so its index does not
    /// line up with the sorted stats list.
    /// </summary>
    private List<IconPath> m_RoundMatchIconPaths = new List<IconPath>();
    /// <summary>
    /// Course bounds in anchored x, symmetric about 0. generateRacePanelUI sets them in OnEnter,
    /// before Run reads them to place pointers.
    /// </summary>
    private float m_RaceCourseEndX;
    private float m_RaceCourseStartX;
    private float m_RaceCourseLength;
    /// <summary>
    /// sorted in ascending order, accessed by order in match
    /// </summary>
    private List<PlayerMatchStats> m_SortedMatchStatsOfPlayers;
    /// <summary>
    /// sorted in ascending order, accessed by match-ranking
    /// </summary>
    private List<Vector2> m_OriginalPointerPositions = new List<Vector2>();
    /// <summary>
    /// Filled in the same loop as m_SortedRacePointers and m_OriginalPointerPositions, so index i
    /// in all three lists refers to m_SortedMatchStatsOfPlayers[i].
    /// </summary>
    private List<RectTransform> m_RaceAddTexts = new List<RectTransform>();
    private List<RectTransform> m_SortedRacePointers = new List<RectTransform>();

    public RoundMatchRacePanelState(GameOverStateMachine fsm) : base(fsm) { }
    
    public override void DoAction(float timeStep) {
        if (m_State == GameOverPanelState.Show) {
            if (m_Timer > 0f) {
                m_Timer -= timeStep;
                // Alpha ramps from 0 to 1 as the timer drains. With the default 0.8 s, a timer of
                // 0.4 gives alpha 0.5.
                m_StateMachine.GameOverUIManager.RoundMatchPanelMainGroup.alpha = 1f - m_Timer / m_ShowTime;
            } else {
                // transition state to Run
                m_State = GameOverPanelState.Run;
                m_Timer = m_RunTime;
                // Pins alpha to exactly 1, because the last decrement can leave the timer below
                // zero and the ramp was last computed from that value.
                m_StateMachine.GameOverUIManager.RoundMatchPanelMainGroup.alpha = 1f;

                AudioManager.Play2dSound("AddPoint1");

                // popping up text behind pointer
                foreach (RectTransform addTxt in m_RaceAddTexts) {
                    addTxt.gameObject.SetActive(true);
                    TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutBackDouble, 3f,
                                        delegate (float progress) {
                                            addTxt.localScale = new Vector3(progress, progress, progress);
                                        },
                                        delegate () {
                                            addTxt.localScale = Vector3.one;
                                        });
                }
            }
        } else if (m_State == GameOverPanelState.Run) {
            if (m_Timer > 0f) {
                m_Timer -= timeStep;
                int roundMatchGoal = MatchManager.Instance.RoundMatchGoal;
                float timeProgress = 1f - m_Timer / m_RunTime;
                // Run's pointer motion, count-up and tilt all share this eased 0-to-1 progress, so
                // each pointer's number and position arrive together.
                float progress = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseOutQuart)(0f, 1f, timeProgress);
                // Spreads pointers sideways so equal scores do not overlap. With 4 players
                // maxOffset is 1.5, giving offsets of -37.5, -12.5, 12.5 and 37.5 for orders 0 to
                // 3.
                float maxOffset = (m_SortedMatchStatsOfPlayers.Count - 1) / 2f;
                float pointOffsetInCourse = 25f;

                int order = 0;
                // `order` is not accessed by order in round match!
                foreach (PlayerMatchStats stats in m_SortedMatchStatsOfPlayers) {
                    // The pointer at index order was built for this same stats entry, because both
                    // come from one sorted list.
                    RectTransform pointer = m_SortedRacePointers[order];

                    int prevPoint = stats.PrevTotalRoundMatchPoint;
                    int currPoint = stats.TotalRoundMatchPoint;
                    int pointChange = currPoint - prevPoint;
                    // Displayed count between the two totals. For example, prev 3, curr 8 and
                    // progress 0.4 gives 3 + 5 × 0.4 = 5.
                    int delta = Mathf.RoundToInt(prevPoint + pointChange * progress);

                    // Sound and bounce fire only on frames where the shown number changes, so a
                    // pointer makes at most one sound per frame.
                    if (pointer.GetComponentInChildren<Text>().text != delta.ToString()) {
                        // Hitting the goal value exactly swaps the tick sound for a goal sound and
                        // a scale pop from 1.3 back to 1.
                        if (delta == MatchManager.Instance.RoundMatchGoal) {      // pointer bounce when arrive
                            TweenManager.Instance.Tween(
                                EasingFunction.Ease.EaseOutCubic, 1f,
                                delegate (float tweenProgress) {
                                    pointer.localScale = Vector3.LerpUnclamped(Vector3.one * 1.3f, Vector3.one, tweenProgress);
                                },
                                delegate () {
                                    pointer.localScale = Vector3.one;
                                }
                            );

                            AudioManager.Play3dSoundAtCamera("ReachGoal0", 1.5f);
                        } else {    // sound per x point change
                            AudioManager.Play3dSoundAtCamera("AddScore0", 1.0f);
                        }
                    }

                    pointer.GetComponentInChildren<Text>().text = delta.ToString();

                    // Target x is proportional to the new total. With goal 15 (start -630, length
                    // 1260), a total of 10 gives -630 + 10/15 × 1260 = 210, plus the player's
                    // sideways offset.
                    float courseOffset = (float)currPoint / roundMatchGoal;
                    float x = -maxOffset * pointOffsetInCourse + order * pointOffsetInCourse +
                                    m_RaceCourseStartX + courseOffset * m_RaceCourseLength;
                    Vector2 currPosition = new Vector2(x, 0f);
                    Vector2 originalPosition = m_OriginalPointerPositions[order];

                    // Starts from the position stored at creation, which was computed from the
                    // previous total with the same formula. Progress 0 therefore leaves the
                    // pointer where generateRacePanelUI put it.
                    Vector2 finalPosition = Vector2.LerpUnclamped(originalPosition, currPosition, progress);
                    pointer.anchoredPosition = finalPosition;

                    if (pointChange > 0) {
                        // The tilt grows 6 degrees per point gained, so a gain of 5 tilts up to 30
                        // degrees. Pointers with no gain are not rotated.
                        float rotateAngleRange = 30f * pointChange / 5f;
                        // The first half of the run swings out to the full angle. The second half
                        // feeds a falling input, so the angle returns toward 0 as progress reaches
                        // 1.
                        float angle = progress < 0.5f ? 
                            EasingFunction.EaseOutExpo(0f, rotateAngleRange, progress * 2f) :
                            EasingFunction.EaseOutQuad(0f, rotateAngleRange, (1f - progress) * 2f);
                        pointer.localRotation = Quaternion.Euler(0f, 0f, angle);
                    } 

                    // Keeps the "+N" label 220 units above its pointer as it moves.
                    m_RaceAddTexts[order].anchoredPosition = pointer.anchoredPosition + Vector2.up * 220f;

                    order++;
                }
            } else {
                // transition state to Stay
                m_State = GameOverPanelState.Stay;
                m_Timer = m_StayTime;
                // On entering Stay, clears any tilt left by the last Run frame and writes the
                // exact totals over the rounded counts.
                int order = 0;
                foreach (PlayerMatchStats stats in m_SortedMatchStatsOfPlayers) {
                    RectTransform pointer = m_SortedRacePointers[order];
                    pointer.localRotation = Quaternion.Euler(Vector3.zero);
                    pointer.GetComponentInChildren<Text>().text = stats.TotalRoundMatchPoint.ToString();
                    order++;
                }
            }
        } else if (m_State == GameOverPanelState.Stay) {
            if (m_Timer > 0f) {
                m_Timer -= timeStep;
            } else {
                // transition state to Hide or Terminate
                if (MatchManager.Instance.GetRoundMatch().NeedShowdown || MatchManager.Instance.Match.IsMatchFinished) {
                    m_State = GameOverPanelState.Hide;
                    m_Timer = m_HideTime;
                } else {
                    m_State = GameOverPanelState.Terminate;
                }
            }
        } else if (m_State == GameOverPanelState.Hide) {
            if (m_Timer > 0f) {
                m_Timer -= timeStep;
                float timeProgress = 1f - m_Timer / m_HideTime;
                // EaseInQuart starts the slide slowly and speeds it up toward the end.
                float progress = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseInQuart)(0f, 1f, timeProgress);

                Vector2 finalPosition = Vector2.LerpUnclamped(m_RoundMatchRacePanelOriginalPos, m_RoundMatchRacePanelImageTargetPos, progress);
                m_StateMachine.GameOverUIManager.RacePanel.anchoredPosition = finalPosition;
            } else {
                // transition state to Terminate
                m_State = GameOverPanelState.Terminate;
            }
        }
    }

    public override bool IsFinished() {
        return m_State == GameOverPanelState.Terminate;
    }

    public override void OnEnter() {
        m_StateMachine.GameOverUIManager.RoundMatchPanelMainGroup.alpha = 0f;
        // The group starts fully transparent, so Show's fade-in begins from invisible even though
        // the canvas is now on.
        m_StateMachine.GameOverUIManager.RoundMatchPanelCanvas.enabled = true;

        // Must run before the loop below, which reads the icon paths this call fills.
        generateRacePanelUI();

        // move pointing elements to display the score race
        foreach (IconPath targetPath in m_RoundMatchIconPaths) {
            // Each icon's curve is driven by its own tween. There is no completion callback, so
            // the icon keeps whatever UpdateProgress last set.
            TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutQuad, 1f / m_ShowTime * 0.85f,
                                 delegate (float progress) {
                                     targetPath.UpdateProgress(progress);
                                 }, null);
        }

        // Starts the Show phase countdown that DoAction drains.
        m_Timer = m_ShowTime;
    }

    public override void OnExit() { }

    /// <summary>
    /// One flying icon: its curve runs from Begin through the control point Mid to End, and it
    /// shrinks and fades near the end.
    /// </summary>
    private class IconPath {
        public RectTransform Target;
        public Image TargetImage;
        public Vector2 Begin;
        public Vector2 Mid;
        public Vector2 End;

        public void UpdateProgress(float progress) {
            Target.anchoredPosition = bezierCurve(progress);

            // Scale falls linearly from 1 at progress 0.5 to 0.4 at progress 1.
            if (progress > 0.5f) {  // icon scaling begins at the middle progress
                float curr = 1f - (progress - 0.5f) * 1.2f;
                Target.localScale = new Vector3(curr, curr, curr);
            }

            // Alpha falls from 1 at progress 0.8 to 0 at progress 1; for example, progress 0.9
            // gives 0.5.
            if (progress > 0.8f) {  // icon fading begins at 80%
                Color color = new Color(TargetImage.color.r, TargetImage.color.g, TargetImage.color.b,
                                        1f - (progress - 0.8f) * 5f);
                TargetImage.color = color;
            }
        }

        /// <summary>
        /// Quadratic Bezier built by lerping twice. At progress 0.5 it returns 0.25·Begin + 0.5·Mid
        /// + 0.25·End.
        /// </summary>
        private Vector2 bezierCurve(float progress) {
            Vector3 ab = Vector2.LerpUnclamped(Begin, Mid, progress);
            Vector3 bc = Vector2.LerpUnclamped(Mid, End, progress);
            Vector3 bezier = Vector2.LerpUnclamped(ab, bc, progress);
            return bezier;
        }
    }

    /// <summary>
    /// Builds all race-panel objects and fills the course bounds, the sorted stats and the parallel
    /// lists that DoAction indexes.
    /// </summary>
    private void generateRacePanelUI() {
        int roundMatchGoal = MatchManager.Instance.RoundMatchGoal;

        // Integer division gives one section per 5 points: goal 15 gives 3 sections and 4
        // checkpoints, and goal 12 also gives 2 sections. A goal below 5 gives 0 sections and a
        // course length of 0.
        int sectionCountInCourse = roundMatchGoal / 5;
        int checkPointCountInCourse = sectionCountInCourse + 1;
        float spaceBetweenCheckpoints = 420f;

        // Initialize race course
        m_RaceCourseEndX = sectionCountInCourse * spaceBetweenCheckpoints / 2;
        m_RaceCourseStartX = -m_RaceCourseEndX;
        
        // Stripes sit halfway between neighbouring checkpoints, so there is one fewer stripe than
        // checkpoints.
        float stripStartX = m_RaceCourseStartX + spaceBetweenCheckpoints / 2;
        for (int i = 0; i < checkPointCountInCourse; i++) {
            RectTransform checkPoint = GameObject.Instantiate(m_StateMachine.GameOverUIManager.RaceCheckPointPrefab, 
                                        m_StateMachine.GameOverUIManager.RaceCourseParent).GetComponent<RectTransform>();
            checkPoint.anchoredPosition = new Vector2(m_RaceCourseStartX + spaceBetweenCheckpoints * i, 0f);
            checkPoint.localScale = Vector3.one;

            if (i != checkPointCountInCourse - 1) {   // instantiate stripes
                RectTransform stripe = GameObject.Instantiate(m_StateMachine.GameOverUIManager.RaceStripPrefab,
                                        m_StateMachine.GameOverUIManager.RaceCourseParent).GetComponent<RectTransform>();
                stripe.anchoredPosition = new Vector2(stripStartX + spaceBetweenCheckpoints * i, 0f);
                stripe.localScale = Vector3.one;
            } 
        }

        // Equal to sections × 420, for example 1260 for goal 15.
        m_RaceCourseLength = m_RaceCourseEndX - m_RaceCourseStartX;

        // Prepare MatchStats for race panel
        m_SortedMatchStatsOfPlayers = new List<PlayerMatchStats>(m_StateMachine.MatchStatsHandler.PlayerMatchStats);
        m_SortedMatchStatsOfPlayers.Sort(delegate (PlayerMatchStats x, PlayerMatchStats y) {
            return x.TotalRoundMatchPoint.CompareTo(y.TotalRoundMatchPoint);
        });

        // Initialize points of round match of every player
        float maxOffset = (m_SortedMatchStatsOfPlayers.Count - 1) / 2f;
        float pointOffsetInCourse = 25f;
        int order = 0;
        foreach (PlayerMatchStats stats in m_SortedMatchStatsOfPlayers) {
            Color color = stats.PlayerColor;
            int totalPoint = stats.TotalRoundMatchPoint;
            int prevPoint = stats.PrevTotalRoundMatchPoint;

            // instantiate pointer
            RectTransform targetPointer = GameObject.Instantiate(m_StateMachine.GameOverUIManager.RacePointerPrefab,
                        m_StateMachine.GameOverUIManager.RacePointerParent).GetComponent<RectTransform>();
            // Pointers start at the previous total; Run moves them to the new one.
            float courseOffset = (float)prevPoint / roundMatchGoal;

            float x = -maxOffset * pointOffsetInCourse + order * pointOffsetInCourse + 
                            m_RaceCourseStartX + courseOffset * m_RaceCourseLength;
            targetPointer.anchoredPosition = new Vector2(x, 0f);
            targetPointer.localScale = Vector3.one;
            targetPointer.GetComponentInChildren<Image>().color = color;
            Text pointText = targetPointer.GetComponentInChildren<Text>();
            pointText.color = color;
            pointText.text = prevPoint.ToString();
            m_SortedRacePointers.Add(targetPointer);
            m_OriginalPointerPositions.Add(new Vector2(x, 0f));

            // instantiate add-text
            RectTransform addText = GameObject.Instantiate(m_StateMachine.GameOverUIManager.RaceAddTextPrefab,
                        m_StateMachine.GameOverUIManager.RacePointerParent).GetComponent<RectTransform>();
            m_RaceAddTexts.Add(addText);
            // Hidden here; the Show-to-Run transition reveals and scales it in.
            addText.gameObject.SetActive(false);
            addText.anchoredPosition = targetPointer.anchoredPosition + Vector2.up * 220f;
            addText.localScale = Vector3.one;
            Text addTextInfo = addText.GetComponentInChildren<Text>();
            // Shows the round's gain, for example "+5" for a previous total of 3 and a new total
            // of 8.
            addTextInfo.text = "+" + (totalPoint - prevPoint);
            addTextInfo.color = color;

            // instantiate icon
            if (stats.PlayerOrderInGame != -1) {
                RectTransform srcIcon = m_StateMachine.GameOverUIManager
                            .PlayerScoreBars[stats.PlayerOrderInGame].Icon;
                RectTransform targetIcon = GameObject.Instantiate(srcIcon,
                                m_StateMachine.GameOverUIManager.RoundMatchPanel).GetComponent<RectTransform>();

                IconPath iconPath = new IconPath();
                iconPath.Target = targetIcon;
                iconPath.TargetImage = targetIcon.GetComponent<Image>();
                iconPath.Begin = targetIcon.anchoredPosition;
                // The curve ends 20 units above the pointer's starting spot.
                iconPath.End = targetPointer.anchoredPosition + Vector2.up * 20f;
                // Mid is horizontally halfway and 400 units further from the centre line on
                // Begin's side, so the icon arcs outward before landing.
                iconPath.Mid = new Vector2((iconPath.Begin.x + iconPath.End.x) / 2,
                                            iconPath.Begin.y + (iconPath.Begin.y < 0 ? -400 : 400));
                m_RoundMatchIconPaths.Add(iconPath);
            }

            order++;
        }   
    }
}

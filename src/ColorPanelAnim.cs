using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// This script used to update version warning color bar animation effect when open or close.
/// when <c>SetEaseOut</c> with true, update lerp effect from maximum etc <c>Progress</c>.
/// when <c>SetEaseOut</c> with false, update lerp effect from minimum etc <c>Progress</c>.
/// </summary>
public class ColorPanelAnim : MonoBehaviour {

    public float Speed = 1.5f;

    [System.Serializable]
    public class Vector2EaseSet {
        public RectTransform Target;
        public Vector2 Src;
        public Vector2 Dst;
    }

    public float Progress = 0f;

    public List<Vector2EaseSet> EaseSets;
    public EasingFunction.Ease EaseOutType;
    public EasingFunction.Ease EaseInType;

    private enum State {
        EaseOut,
        EaseIn,
        Idle
    }

    private State m_EaseState = State.Idle;

    /// <summary>
    /// Disabling jumps the bars to the closed state at once by running one update at progress 0.
    /// </summary>
    void OnDisable() {
        m_EaseState = State.EaseIn;
        Progress = 0f;
        Update();
    }

    public void UpdateAnim(float progress, EasingFunction.Ease easeType) {
        var easeOutValue = EasingFunction.GetEasingFunction(easeType).Invoke(0f, 1f, progress);
        foreach (var ease in EaseSets) {
            // LerpUnclamped lets ease curves that overshoot push the size past Dst.
            ease.Target.sizeDelta = Vector2.LerpUnclamped(ease.Src, ease.Dst, easeOutValue);
        }
    }

    public void SetEaseOut(bool @set) {
        if (@set) {
            // Opening again at full progress is skipped so the bars do not restart from closed.
            if (Progress == 1f) {//last state has reach to <c>Progress</c> extremum values, don't need update, just return;
                return;
            }

            m_EaseState = State.EaseOut;
            Progress = 0f;
        }
        else {
            if (Progress == 0f) {
                return;
            }

            m_EaseState = State.EaseIn;
            Progress = 1f;
        }
    }

    void Update() {
        EasingFunction.Ease easeType = EaseOutType;
        switch (m_EaseState) {
            case State.EaseOut: {
                    easeType = EaseOutType;
                    // At speed 1.5 a full open or close takes about 0.67 s.
                    Progress += Time.deltaTime * Speed;
                    if (Progress > 1f) {
                        Progress = 1f;
                        m_EaseState = State.Idle;
                    }
                }
                break;
            case State.EaseIn: {
                    easeType = EaseInType;
                    Progress -= Time.deltaTime * Speed;
                    if (Progress < 0f) {
                        Progress = 0f;
                        m_EaseState = State.Idle;
                    }
                }
                break;
            case State.Idle: {
                    //nothing to udpate;
                }
                break;
            default:
                break;
        }

        // Sizes are rewritten every frame, including idle, so targets stay at the last eased
        // value.
        UpdateAnim(Progress, easeType);
    }
}

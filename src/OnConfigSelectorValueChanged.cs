/*
 * Pops the value text on every change: the text jumps to m_EnlargeSize, tweens back to normal
 * scale, and a sound plays.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnConfigSelectorValueChanged : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    private float m_EnlargeSize = 1.5f;
    [SoundTable]
    [SerializeField]
    private string m_Sound = "AddPoint1";
    [SerializeField]
    private Text m_ValueText;

    private TweenManager.Tweener m_Twner;

    public void OnValueChanged(int value)
    {
        // A pop that is still running is aborted first, so only one tween writes the scale at a
        // time.
        if(m_Twner != null)
        {
            m_Twner.Abort();
            m_Twner = null;
        }

        m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutSine, 3, (progress) =>
        {
            // Progress 0 gives m_EnlargeSize (1.5 by default) and progress 1 gives scale 1.
            m_ValueText.transform.localScale = Vector3.one * Mathf.LerpUnclamped(m_EnlargeSize, 1.0f, progress);
        },
        () => 
        {
            // Clearing the field on completion keeps a later change from aborting a tween that has
            // already finished.
            m_Twner = null;
        });

        AudioManager.Play2dSound(m_Sound);
    }
}

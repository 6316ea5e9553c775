/*
 * Animates a hint label in two stages: a thin "stick" mask widens to its authored width, then a
 * "flag" mask widens to reveal the text, and hiding plays the stages in reverse. Awake records
 * both masks' authored sizes and collapses their widths so the label starts hidden. ShowLabel and
 * HideLabel flip Toggled and start the attach or detach coroutine. The auto-hide variants also
 * schedule HideLabel after a delay. The attach coroutine rewrites m_AssumedLabelReadingTime from
 * the flag width, so the parameterless auto-hide uses the time from the last completed show.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PlayerHintLabel : MonoBehaviour
{
    [SerializeField]
    private Text m_Text;
    [SerializeField]
    private bool m_DynamicSize;

    [SerializeField]
    private RectTransform m_StickMask;
    [SerializeField]
    private RectTransform m_FlagMask;

    [SerializeField]
    private RectTransform m_Flag;

    /// <summary>
    /// Set at the start of ShowLabel and HideLabel, before any animation finishes, so repeated
    /// calls in the same state return early.
    /// </summary>
    public bool Toggled = false;

    /// <summary>
    /// Authored sizes taken in Awake; with m_DynamicSize the flag width is replaced after each
    /// layout rebuild.
    /// </summary>
    private Vector2 originStickMaskSize;
    private Vector2 originFlagMaskSize;

    /// <summary>
    /// Kept so that starting a new run of the same kind first stops the previous one.
    /// </summary>
    private Coroutine m_DelayCoroutine;
    private Coroutine m_DetachCoroutine;
    private Coroutine m_AttachCoroutine;

    /// <summary>
    /// Starts at 3 seconds until the first attach completes and overwrites it.
    /// </summary>
    float m_AssumedLabelReadingTime = 3f;

    void Awake()
    {
        originStickMaskSize = m_StickMask.sizeDelta;
        originFlagMaskSize = m_FlagMask.sizeDelta;
        m_StickMask.sizeDelta = new Vector2(0f, originStickMaskSize.y);
        m_FlagMask.sizeDelta = new Vector2(0f, originFlagMaskSize.y);
    }

    public void ShowLabelWithAutoHide()
    {
        ShowLabel(2.5f);
        delayHideLabel(m_AssumedLabelReadingTime);
    }

    public void ShowLabelWithAutoHide(float timeBeforeHide)
    {
        ShowLabel(2.5f);
        delayHideLabel(timeBeforeHide);
    }

    void delayHideLabel(float time)
    {
        // Only the latest scheduled hide survives, so a second auto-hide call restarts the
        // countdown.
        if (m_DelayCoroutine != null)
            StopCoroutine(m_DelayCoroutine);

        m_DelayCoroutine = StartCoroutine(delayHideLabelCoroutine(time));
    }

    public void ShowLabel(float showSpeed = 2.5f)
    {
        if (Toggled)
            return;

        Toggled = true;

        if (m_AttachCoroutine != null)
            StopCoroutine(m_AttachCoroutine);

        m_AttachCoroutine = StartCoroutine(attachLabelCoroutine(showSpeed));
    }

    public void HideLabel(float hideSpeed = 2f)
    {
        if (!Toggled)
            return;

        Toggled = false;

        if (m_DetachCoroutine != null)
            StopCoroutine(m_DetachCoroutine);

        m_DetachCoroutine = StartCoroutine(detachLabelCoroutine(hideSpeed));
    }

    public void SetText(string text)
    {
        m_Text.text = text;
    }

    IEnumerator delayHideLabelCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        HideLabel();
        m_DelayCoroutine = null;
        yield return null;
    }

    IEnumerator attachLabelCoroutine(float showSpeed)
    {
        // Restarts from a collapsed stick even if a previous animation left it partly open.
        m_StickMask.sizeDelta = new Vector2(0f, originStickMaskSize.y);
        float timer = 0;
        // With the default speed of 2.5 this is 0.1 / 2.5 = 0.04 s.
        float stickTime = 0.1f / showSpeed;
        while (timer < stickTime)
        {
            timer += Time.deltaTime;
            float progress = timer / stickTime;
            // The last frame can push progress past 1, so it is clamped before easing.
            var x = EasingFunction.EaseOutSine(0f, originStickMaskSize.x, Mathf.Clamp01(progress));
            m_StickMask.sizeDelta = new Vector2(x, originStickMaskSize.y);
            yield return null;
        }
        // Snaps to the exact size because the last eased frame may fall short.
        m_StickMask.sizeDelta = originStickMaskSize;

        if (m_DynamicSize)
        {
            // not in right size, need to use WaitForEndOfFrame to wait until graphic rebuild finish
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_Text.rectTransform);
            // Each wait lets the rebuilt text and flag layouts settle before the flag width is
            // read.
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_Flag);
            yield return new WaitForEndOfFrame();
            float flagWidth = m_Flag.sizeDelta.x;
            // Stored so the detach animation collapses from the same measured width.
            originFlagMaskSize.x = flagWidth;
        }

        m_FlagMask.sizeDelta = new Vector2(0f, originFlagMaskSize.y);
        timer = 0f;
        // Duration scales with width at 1000 units per second at speed 1; a 400-wide flag at speed
        // 2.5 takes 0.4 / 2.5 = 0.16 s, and a zero width skips the loop.
        float flagTime = originFlagMaskSize.x / 1000;
        flagTime /= showSpeed;
        while (timer < flagTime)
        {
            timer += Time.deltaTime;
            float progress = timer / flagTime;
            var x = EasingFunction.EaseOutSine(0f, originFlagMaskSize.x, Mathf.Clamp01(progress));
            m_FlagMask.sizeDelta = new Vector2(x, originFlagMaskSize.y);
            yield return null;
        }
        m_FlagMask.sizeDelta = originFlagMaskSize;

        // For a 400-wide flag: 2.5 + 3 * 400 / 1000 = 3.7 s.
        m_AssumedLabelReadingTime = 2.5f + 3 * originFlagMaskSize.x / 1000f;

        m_AttachCoroutine = null;
        yield return null;
    }

    IEnumerator detachLabelCoroutine(float hideSpeed)
    {
        m_FlagMask.sizeDelta = originFlagMaskSize;
        float timer = 0f;
        // At the default hide speed of 2, a 400-wide flag collapses in 0.2 s.
        float flagTime = originFlagMaskSize.x / 1000f;
        flagTime /= hideSpeed;
        while (timer < flagTime)
        {
            timer += Time.deltaTime;
            float progress = timer / flagTime;
            var x = EasingFunction.EaseInSine(originFlagMaskSize.x, 0f, Mathf.Clamp01(progress));
            m_FlagMask.sizeDelta = new Vector2(x, originFlagMaskSize.y);
            yield return null;
        }
        m_FlagMask.sizeDelta = new Vector2(0f, originFlagMaskSize.y);

        // The stick collapses only after the flag is fully closed, mirroring the attach order.
        m_StickMask.sizeDelta = originStickMaskSize;
        timer = 0;
        float stickTime = 0.1f / hideSpeed;
        while (timer < stickTime)
        {
            timer += Time.deltaTime;
            float progress = timer / stickTime;
            var x = EasingFunction.EaseInSine(originStickMaskSize.x, 0f, Mathf.Clamp01(progress));
            m_StickMask.sizeDelta = new Vector2(x, originStickMaskSize.y);
            yield return null;
        }
        m_StickMask.sizeDelta = new Vector2(0f, originStickMaskSize.y);

        m_DetachCoroutine = null;
        yield return null;
    }
}

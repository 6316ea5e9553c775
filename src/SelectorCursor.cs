/*
 * Fades a cursor's CanvasGroup in or out each frame toward the state set by SetActive, and passes
 * a done flag to its Animator.
 */
using UnityEngine;

[RequireComponent(typeof(Animator), typeof(CanvasGroup))]
public class SelectorCursor : MonoBehaviour
{
    private Animator m_Animator;
    private CanvasGroup m_CanvasGroup;

    private bool m_IsShowing = false;
    private float m_ShowProgress = 0.0f;

    public bool IsShowing { get { return m_IsShowing; } }

    private void Awake()
    {
        m_Animator = GetComponent<Animator>();
        m_CanvasGroup = GetComponent<CanvasGroup>();

        // Progress starts from the alpha already set on the component.
        m_ShowProgress = m_CanvasGroup.alpha;
    }

    private void Update()
    {
        if (m_IsShowing)
        {
            if (m_ShowProgress < 1.0f)
            {
                // At rates of 6 and 8 per second, a fade-in from 0 takes about 1/6 second and a
                // fade-out from 1 about 1/8 second.
                m_ShowProgress += Time.deltaTime * 6.0f;
                m_CanvasGroup.alpha = m_ShowProgress;
            }
        }
        else
        {
            if (m_ShowProgress > 0.0f)
            {
                m_ShowProgress -= Time.deltaTime * 8.0f;
                m_CanvasGroup.alpha = m_ShowProgress;
            }
        }
    }

    public void SetDone(bool set)
    {
        if (m_Animator != null)
        {
            m_Animator.SetBool("done", set);
        }
    }

    public void SetActive(bool set, bool isForce = false)
    {
        // Calls made before Awake has cached the CanvasGroup change nothing.
        if (m_CanvasGroup == null)
            return;

        m_IsShowing = set;

        if (isForce)
        {
            // Forcing skips the fade and sets alpha to 0 or 1 at once.
            m_ShowProgress = m_IsShowing ? 1.0f : 0.0f;
            m_CanvasGroup.alpha = m_ShowProgress;
        }
    }
}

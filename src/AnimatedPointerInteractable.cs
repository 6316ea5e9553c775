/*
 * Makes an element react to the pointer: hover grows it, leaving shrinks it, and a press plays a
 * short pop from an enlarged size back to its resting size. Enter and exit only flip m_IsHovered
 * and play sounds, while Update eases m_AnimProgress toward that flag each frame. A press starts a
 * tween that takes over the scale, and Update stays idle while it is active, so the hover
 * animation resumes from its frozen progress afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class AnimatedPointerInteractable : MonoBehaviour,
                                           IPointerDownHandler,
                                           IPointerEnterHandler,
                                           IPointerExitHandler
{
  /// <summary>
  /// Per-event sound setup; the sound plays only when PlaySound is set, at SoundPitch.
  /// </summary>
  [Serializable]
  private struct SoundRequest
  {
    public bool PlaySound;
    [SoundTable]
    public string SoundName;
    public float SoundPitch;
  }

  [Header("Reference")]
  [SerializeField]
  private Transform m_Transform;
  [Header("Settings")]
  [SerializeField]
  private SoundRequest m_EnterSound;
  [SerializeField]
  private SoundRequest m_ExitSound;
  [SerializeField]
  private SoundRequest m_ClickSound;

  [Space]
  [SerializeField]
  private float m_EnlargeTime = 0.1f;
  [SerializeField]
  private float m_ShirnkTime = 0.2f;
  [Space]
  [SerializeField]
  private float m_HoveredSize = 0.18f;
  [SerializeField]
  private float m_NotHoveredSize = 0.1f;
  [Space]
  [SerializeField]
  private float m_ClickedMultiplier = 1.6f;

  /// <summary>
  /// Pop tween from the latest press; cleared when it finishes or when a new press aborts it.
  /// </summary>
  private TweenManager.Tweener m_PopTwner;
  private bool m_IsHovered;
  /// <summary>
  /// Hover blend: 0 means m_NotHoveredSize, 1 means m_HoveredSize.
  /// </summary>
  private float m_AnimProgress;

  public void OnPointerDown(PointerEventData eventData)
  {
    // Aborting any running pop keeps two tweens from writing localScale at once.
    if (m_PopTwner != null)
    {
      m_PopTwner.Abort();
      m_PopTwner = null;
    }
    // The resting size is taken at press time; with the defaults while hovered, the pop runs from
    // 0.18 * 1.6 = 0.288 down to 0.18 over m_ShirnkTime.
    Vector3 scale =
        Vector3.one * (m_IsHovered ? m_HoveredSize : m_NotHoveredSize);
    m_PopTwner = TweenManager.Instance.Tween(
        EasingFunction.Ease.EaseOutSine, /*time=*/m_ShirnkTime,
        (float progress) => {
          m_Transform.localScale =
              Vector3.LerpUnclamped(scale * m_ClickedMultiplier, scale,
                                   progress);
        },
        () => {
          m_Transform.localScale = scale;
          m_PopTwner = null;
        });
    if (m_ClickSound.PlaySound)
      AudioManager.Play3dSoundAtCamera(m_ClickSound.SoundName,
                                       m_ClickSound.SoundPitch, false);
  }

  public void OnPointerExit(PointerEventData eventData)
  {
    m_IsHovered = false;
    if (m_ExitSound.PlaySound)
      AudioManager.Play3dSoundAtCamera(m_ExitSound.SoundName,
                                       m_ExitSound.SoundPitch, false);
  }

  public void OnPointerEnter(PointerEventData eventData)
  {
    m_IsHovered = true;
    if (m_EnterSound.PlaySound)
      AudioManager.Play3dSoundAtCamera(m_EnterSound.SoundName,
                                       m_EnterSound.SoundPitch, false);
  }

  private void Update()
  {
    if (m_PopTwner != null && m_PopTwner.IsActive)
      return;
    if (m_IsHovered)
    {
      if (m_AnimProgress < 1)
      {
        // Progress moves at 1/m_EnlargeTime per second: with 0.1 s at 60 fps each frame adds about
        // 0.167, reaching 1 in six frames, and the clamp stops it overshooting.
        m_AnimProgress += Time.deltaTime * 1f / m_EnlargeTime;
        if (m_AnimProgress > 1)
          m_AnimProgress = 1;
        m_Transform.localScale =
            Vector3.one *
            Mathf.LerpUnclamped(m_NotHoveredSize, m_HoveredSize, m_AnimProgress);
      }
      else
      {
        m_AnimProgress = 1;
        m_Transform.localScale = Vector3.one * m_HoveredSize;
      }
    }
    else
    {
      if (m_AnimProgress > 0)
      {
        m_AnimProgress -= Time.deltaTime * 1f / m_ShirnkTime;
        if (m_AnimProgress < 0)
          m_AnimProgress = 0;
        m_Transform.localScale =
            Vector3.one *
            Mathf.LerpUnclamped(m_NotHoveredSize, m_HoveredSize, m_AnimProgress);
      }
      else
      {
        m_AnimProgress = 0;
        m_Transform.localScale = Vector3.one * m_NotHoveredSize;
      }
    }
  }
}

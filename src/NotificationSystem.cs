/*
 * Shows one on-screen notification at a time. Each message is looked up by name, localized,
 * optionally filled with tokens, and displayed with an icon and a sound while a tween slides the
 * panel in and back out. A single scene-persistent instance is resolved through Instance, and its
 * Awake builds the name lookup that Notify needs. Every call reuses one nested Notification, which
 * stops the previous message's tweens before starting new ones, so a newer message replaces the
 * one on screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NotificationSystem : MonoBehaviour
{
    [Header("Data")]
    [SerializeField] private NotificationTable m_NotificationDatas = null;
    [SerializeField] private Sprite m_DefaultIconSprite = null;

    [Header("UI Reference")]
    [SerializeField] private CanvasGroup m_NotificationCanvasGroup;
    public CanvasGroup NotificationCanvasGroup => m_NotificationCanvasGroup;
    [SerializeField] private Text m_NotificationText;
    public Text NotificationText => m_NotificationText;
    [SerializeField] private Image m_NotificationIcon;
    public Image NotificationIcon => m_NotificationIcon;

    private Notification m_CurrNotification = null;
    private Dictionary<string, NotificationData> m_NotificationTable;
    private static NotificationSystem s_Instance = null;
    public static NotificationSystem Instance
    {
        get
        {
            // Looks up a NotificationSystem in the loaded scenes and caches it; if none exists it
            // logs an error and returns null rather than throwing.
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType<NotificationSystem>();
                if (s_Instance == null)
                    Debug.LogError("No Notification System is found.");
            }
            return s_Instance;
        }
    }

    void Awake()
    {
        // A second copy finds a different cached instance and destroys itself before building a
        // table, so one object handles all notifications.
        if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        m_NotificationTable = m_NotificationDatas.GetTable();
    }

    /// <summary>
    /// An unknown name throws KeyNotFoundException. Tokens fill {0}, {1}… in the localized text,
    /// e.g. token "3" turns "Player {0} joined" into "Player 3 joined"; with no tokens Format is
    /// skipped.
    /// </summary>
    public void Notify(string notificationName, params string[] tokens)
    {
        var data = m_NotificationTable[notificationName];
        string message = LocalizationManager.GetText(data.MessageKey);
        if (tokens.Length > 0)
            message = string.Format(message, tokens);

        showNotification(message, data.AudioClipName, data.AudioClipPitch, data.MessageIconSprite);
    }

    private void showNotification(string message, string audioClip, float pitch, Sprite iconSprite = null)
    {
        // The first call creates the Notification; later calls abort its tweens and reset the
        // panel before refilling it. A null icon falls back to the default sprite.
        if (m_CurrNotification != null)
        {
            m_CurrNotification.Abort();
        }
        else
        {
            m_CurrNotification = new Notification(this);
        }
        m_CurrNotification.Message = message;
        m_CurrNotification.AudioClipName = audioClip;
        m_CurrNotification.AudioClipPitch = pitch;
        m_CurrNotification.IconSprite = iconSprite != null ? iconSprite : m_DefaultIconSprite;

        m_CurrNotification.Activate();
    }

    public class Notification
    {
        NotificationSystem m_System;
        public string Message;
        public string AudioClipName;
        public float AudioClipPitch;
        public Sprite IconSprite;

        public Notification(NotificationSystem system)
        {
            m_System = system;
        }

        public void Activate()
        {
            m_System.NotificationText.text = Message;
            m_System.NotificationIcon.sprite = IconSprite;
            AudioManager.Play3dSoundAtCamera(AudioClipName, AudioClipPitch);

            // Alpha rises from 0 to 1 while EaseOutBack moves the panel from y 75 to y -10;
            // LerpUnclamped keeps the ease's overshoot. Both tweeners go into Twners so Abort can
            // stop either.
            var tweener = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 2, (progress) =>
            {
                if (m_System.NotificationCanvasGroup)
                {
                    m_System.NotificationCanvasGroup.alpha = progress;
                    float easedT = EasingFunction.EaseOutBack(0, 1, progress);
                    m_System.NotificationCanvasGroup.GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(new Vector2(-10f, 75f), new Vector2(-10f, -10f), easedT);
                }
            }, () =>
            {
                // Started from the intro's completion callback; mirrors it, fading to 0 and
                // pulling the panel back up to y 75.
                var aniOutTweener = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 2, 3, (progress) =>
                {
                    if (m_System.NotificationCanvasGroup)
                    {
                        m_System.NotificationCanvasGroup.alpha = 1 - progress;
                        float easedT = EasingFunction.EaseInBack(0, 1, progress);
                        m_System.NotificationCanvasGroup.GetComponent<RectTransform>().anchoredPosition = Vector2.LerpUnclamped(new Vector2(-10f, -10f), new Vector2(-10f, 75f), easedT);
                    }
                });
                Twners.Add(aniOutTweener);
            });

            Twners.Add(tweener);
        }

        List<TweenManager.Tweener> Twners = new List<TweenManager.Tweener>();

        public void Abort()
        {
            // Clearing the list leaves only the next message's tweeners in it; the panel is hidden
            // at a fixed position until the next intro moves it.
            foreach (TweenManager.Tweener tw in Twners)
            {
                tw.Abort();
            }
            Twners.Clear();

            m_System.NotificationCanvasGroup.alpha = 0;
            m_System.NotificationCanvasGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(785f, 575f);
        }
    }

}

/*
 * Draws a floating marker for one PlayerController that follows it on the ground plane, shows its
 * grid count and name, tints and animates a status ring, rotates a leading icon in and out for
 * first place, and plays emoji pop-ups. Init stores the player and subscribes to its events, so it
 * must run before any handler fires. Most animation is stepped by the player's OnUpdate callback
 * with the player's time step. Unity's own Update runs the emoji cool-down and the grid-count text
 * scale on Time.deltaTime. Showing an emoji hides the text, which returns once no emoji is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerPointer : MonoBehaviour
{
  [SerializeField] private GameObject PointerInstance;
  private PlayerController m_Player;

  public float MaxSize = 0.5f;
  public float MinSize = 0.1f;

  [SerializeField] private Vector3 PointerOffset = Vector3.zero;

  /// <summary>
  /// Base uniform scale of PointerInstance; Init, the ring enlarge effect and the slow show/hide
  /// tweens all scale relative to it.
  /// </summary>
  private float m_OriginalScale = 0.4f;


  /// <summary>
  /// Lock threshold for the emoji cool-down: each shown emoji adds 0.9 seconds, so emojis shown in
  /// quick succession lock further ones once the counter passes 3.0, until Update drains it below
  /// zero.
  /// </summary>
  private float m_EmojiMaxCoolDown = 3.0f;

  /// <summary>
  /// Phases of the grid-count text scale animation run in Update: Staying and Hidden are at rest,
  /// while Showing and Hiding are timed scale transitions.
  /// </summary>
  private enum GridCountTextState
  {
    Staying,
    Hidden,
    Showing,
    Hiding
  }

  private float m_HideTextTime = 0.1f;
  private float m_ShowTextTime = 0.1f;
  /// <summary>
  /// These starting values are overwritten with m_HideTextTime or m_ShowTextTime whenever a
  /// transition starts, so only those durations matter.
  /// </summary>
  private float m_HideTextTimer = 0.3f;
  private float m_ShowTextTimer = 0.3f;

  #region [Image and Text reference]
  [Header("Image and Text reference")]

  [SerializeField] private Transform m_InsideTextParent;

  [SerializeField] private TextMesh m_PointerText;
  [SerializeField] private TextMesh m_NameText;
  [SerializeField] private UnityEngine.UI.Image m_NamePanelImage;
  [SerializeField] private CanvasGroup m_CanvasGroup;

  #endregion

  #region [Status Counter]
  [Header("Status Counter")]

  [SerializeField] private Color m_DefaultRingColor = new Color(0.4f, 0.4f, 0.4f, 1.0f);

  [SerializeField] private UnityEngine.UI.Image m_PointerRingImage;
  [SerializeField] private UnityEngine.UI.Image m_PointerStatusImage;
  [SerializeField] private UnityEngine.UI.Image m_PointerStatusBackImage;

  private GridCountTextState m_GridCountTextState = GridCountTextState.Staying;

  #endregion

  #region [Leading Icon ](Obsoleted)
  [SerializeField] private UnityEngine.UI.Image m_LeadingIconImage;
  [SerializeField] private RectTransform m_LeadingIconAnchor;
  [SerializeField] private CanvasGroup m_LeadingIconCanvasGroup;

  private enum LeadingIconState
  {
    Hidden,
    Staying,
    Hiding,
    Showing,
  }
  private LeadingIconState m_LeadingIconState = LeadingIconState.Hidden;

  /// <summary>
  /// Flicker and enlarge timers count down from their durations to zero; a non-positive value means
  /// the effect is idle, so the slightly negative start values keep both effects off until a status
  /// change.
  /// </summary>
  private float m_RingFlickrTime = 0.5f;
  private float m_RingFlickrTimer = -0.1f;

  private float m_RingEnlargeTime = 0.5f;
  private float m_RingEnlargeTimer = -0.1f;


  private Color m_StatusColor;
  private float m_StatusTotalTime;
  private float m_StatusTimer;

  private float m_HideLeadingIconTime = 0.5f;
  private float m_ShowLeadingIconTime = 0.5f;

  private bool m_UseLeadingIcon = false;

  private float m_HideLeadingIconTimer;
  private float m_ShowLeadingIconTimer;
  private float m_EnableLeadingIconTimer;

  /// <summary>
  /// Current anchor angle in degrees, from -45 at the hidden end to 0 at the shown end;
  /// onRankingChange reads it to reverse an interrupted transition from the same angle.
  /// </summary>
  private float m_LeadingIconAnchorRotationZ = -45.0f;
  #endregion

  #region [Emoji]
  [Header("Emoji")]
  [SerializeField] private List<Emoji> m_Emojis;

  private float m_EmojiCoolDown = 0.0f;
  private bool m_EmojiLocked = false;

  #endregion

  /// <summary>
  /// Makes onGridCountChange consider the leading icon only on the first count change; after that
  /// only ranking changes move it.
  /// </summary>
  private bool m_FirstGridCountChange = false;

  #region [Property]

  private bool m_IsSpawnPlayer = false;

  public PlayerController Owner => m_Player;
  public List<Emoji> Emojis { get => m_Emojis; set => m_Emojis = value; }
  /// <summary>
  /// The four emoji slots map to list indices 0 to 3; each accessor returns null when the list is
  /// too short to hold its index.
  /// </summary>
  public Emoji EmojiUR
  {
    get
    {
      if (m_Emojis.Count <= 0)
        return null;
      return m_Emojis[0];
    }
  }

  public Emoji EmojiUL
  {
    get
    {
      if (m_Emojis.Count <= 1)
        return null;
      return m_Emojis[1];
    }
  }

  public Emoji EmojiDR
  {
    get
    {
      if (m_Emojis.Count <= 2)
        return null;
      return m_Emojis[2];
    }
  }

  public Emoji EmojiDL
  {
    get
    {
      if (m_Emojis.Count <= 3)
        return null;
      return m_Emojis[3];
    }
  }

  public bool IsHidden { get; private set; }
  public bool UseLeadingIcon { get => m_UseLeadingIcon; set => m_UseLeadingIcon = value; }

  private string m_Text;
  /// <summary>
  /// The setter stores the string even when no text mesh is assigned, so the getter still returns
  /// the latest value.
  /// </summary>
  public string Content
  {
    get => m_Text;
    set
    {
      m_Text = value;
      if (m_PointerText != null)
        m_PointerText.text = m_Text;
    }
  }
  #endregion

  #region [Unity Defaults]

  /// <summary>
  /// Subscription is made only when in a room; OnDestroy always unsubscribes, which is harmless
  /// when no subscription was made.
  /// </summary>
  void Start()
  {
    // if player is playing local match, not update when player joins and leaves.
    if (NetworkMgr.Ins.InRoom)
      NetworkMgr.Ins.OnPlayerInAndOutEvent += doSetName;
  }

  void OnDestroy()
  {
    NetworkMgr.Ins.OnPlayerInAndOutEvent -= doSetName;
  }

  #endregion

  #region [Setters]

  /// <summary>
  /// Binds this pointer to a player and must run before the player raises any events, because the
  /// handlers and doSetName read m_Player. Places the pointer at the player's position flattened to
  /// y = 0 plus the offset, resets the scale, and seeds the text with the current grid count.
  /// </summary>
  public void Init(PlayerController player)
  {
    m_Player = player;
    name = "Pointer-" + m_Player.gameObject.name;
    transform.position = new Vector3(m_Player.transform.position.x, 0.0f, m_Player.transform.position.z) + PointerOffset;

    PointerInstance.transform.localScale = Vector3.one * m_OriginalScale;

    foreach (var emoji in Emojis)
      if (emoji != null)
        emoji.Init(this);

    registerCallback(m_Player);

    Content = m_Player.GridCount.ToString();

    doSetName();

    // The config flag only sets the starting visibility; ToggleName can change it later.
    bool showName = Configuration.GetBool("Game", "ShowPlayerNameInGame", true);
    m_NamePanelImage.gameObject.SetActive(showName);
    m_NameText.gameObject.SetActive(showName);
  }

  /// <summary>
  /// Local matches use the name stored on the player; online matches look it up through the network
  /// manager by the player's identity. In a room, Start makes this re-run whenever players join or
  /// leave.
  /// </summary>
  private void doSetName()
  {
    // if game mode is local play
    if (!NetworkMgr.Ins.InRoom)
    {
      SetName(m_Player.PlayerName);
    }
    // if game mode is online play
    else
    {
      SetName(NetworkMgr.Ins.GetPlayerName(m_Player.Identity));
    }
  }

  private void registerCallback(PlayerController player)
  {
    player.OnGridCountChanged += onGridCountChange;
    player.OnGameRankingChanged += onRankingChange;
    player.OnShowEmoji += onEmojiShown;
    player.OnStatusChanged += onStatusChange;
    player.OnUpdate += onUpdate;
    player.OnPlayerSpawn += handleOnSpawnPlayer;
  }

  /// <summary>
  /// Only the grid-count and ranking handlers are detached; the emoji, status, per-step movement
  /// and spawn handlers stay subscribed.
  /// </summary>
  public void StopGameInformUpdate()
  {
    m_Player.OnGridCountChanged -= onGridCountChange;
    m_Player.OnGameRankingChanged -= onRankingChange;
  }

  /// <summary>
  /// Ignored when the pointer is hidden, while emojis are locked, or when the index has no emoji.
  /// If another emoji is still in its Showing phase, the request is dropped. Any other emoji
  /// resting in Staying is forced out over 0.1 seconds before the new one shows.
  /// </summary>
  private void onEmojiShown(int index)
  {
    if (IsHidden)
      return;

    if (m_EmojiLocked)
      return;

    if (m_Emojis.Count > index && m_Emojis[index] != null)
    {
      foreach (var emoji in Emojis)
      {
        if (emoji != m_Emojis[index])
        {
          if (emoji.State == Emoji.EmojiState.Showing)
          {
            return;
          }
          if (emoji.State == Emoji.EmojiState.Staying)
          {
            emoji.ForceHide(0.1f);
          }
        }
      }
      m_Emojis[index].Show();
      hideGridCountText();

      // Example: three emojis back to back give 2.7, still under the 3.0 limit; a fourth reaches
      // 3.6 and sets the lock.
      m_EmojiCoolDown += 0.9f;
      if (m_EmojiCoolDown > m_EmojiMaxCoolDown)
      {
        m_EmojiLocked = true;
      }
    }
  }

  private void handleOnSpawnPlayer(bool isInitialSpawn, Vector2Int newPos)
  {
    if (MatchManager.Instance.IsAIPlayer(m_Player.Identity))
      return;

    m_IsSpawnPlayer = true;
  }

  /// <summary>
  /// Every status change restarts the ring flicker and recolors the ring. Only statuses other than
  /// Alive also recolor the countdown fill, start its timer and enlarge the ring. New colors keep
  /// the alpha each image already had.
  /// </summary>
  private void onStatusChange(Status oldStatus, Status status)
  {
    m_IsSpawnPlayer = false;

    m_PointerStatusBackImage.color = Color.white;
    if (status.Identity != (int)StatusManager.StatusIdentity.Alive)
    {
      var pointerAlpha = m_PointerStatusImage.color;
      var color = status.StatusColor;
      color.a = pointerAlpha.a;
      m_PointerStatusImage.color = color;

      // Timer and total are set to the same value, so the fill ratio in onUpdate starts at 1 and
      // its division only runs while the total is positive.
      m_StatusTotalTime = status.durationTime;
      m_StatusTimer = status.durationTime;

      m_RingEnlargeTimer = m_RingEnlargeTime;
    }
    m_RingFlickrTimer = m_RingFlickrTime;

    {
      var ringAlpha = m_PointerRingImage.color;
      var color = status.StatusColor;
      color.a = ringAlpha.a;
      m_PointerRingImage.color = color;
      m_StatusColor = color;
    }

    // Statuses other than Alive and Dead leave the previous alpha and scale unchanged.
    if (status.Identity == (int)StatusManager.StatusIdentity.Alive)
    {
      SetPointerAlpha(1.0f);
      transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
    }
    else if (status.Identity == (int)StatusManager.StatusIdentity.Dead)
    {
      SetPointerAlpha(0.5f);
      transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);
    }
  }

  private void onGridCountChange(int prevCount, int currCount)
  {
    Content = currCount.ToString();

    if (!m_FirstGridCountChange)
    {
      m_FirstGridCountChange = true;
      if (m_Player.GameRanking == 1 && currCount > 0)
      {
        if (m_LeadingIconState == LeadingIconState.Hiding || m_LeadingIconState == LeadingIconState.Hidden)
        {
          m_LeadingIconState = LeadingIconState.Showing;
          m_ShowLeadingIconTimer = 0.0f;
        }
      }
    }
  }

  private void onRankingChange(int oldRanking, int newRanking)
  {
    // The icon shows only for first place with at least one grid; any other ranking hides it.
    // Resting states start a fresh transition, while a transition already running the other way is
    // reversed partway.
    if (newRanking == 1 && m_Player.GridCount > 0)
    {
      if (m_LeadingIconState == LeadingIconState.Hidden)
      {
        m_LeadingIconState = LeadingIconState.Showing;
        m_ShowLeadingIconTimer = 0.0f;
      }
      else if (m_LeadingIconState == LeadingIconState.Hiding)
      {
        // Calculate current transition state, then transition to show state.
        // this can make icon not flicker.
        m_LeadingIconState = LeadingIconState.Showing;
        // Scaling the result by the show duration makes m_ShowLeadingIconTimer resume partway
        // instead of from zero.
        var t = EasingFunction.EaseOutExpoInverse(-45.0f, 0.0f, m_LeadingIconAnchorRotationZ);
        m_ShowLeadingIconTimer = t * m_ShowLeadingIconTime;
      }
    }
    else
    {
      if (m_LeadingIconState == LeadingIconState.Staying)
      {
        m_LeadingIconState = LeadingIconState.Hiding;
        m_HideLeadingIconTimer = 0.0f;
      }
      else if (m_LeadingIconState == LeadingIconState.Showing)
      {
        // Calculate current transition state, then transition to hide state.
        // this can make icon not flicker.
        m_LeadingIconState = LeadingIconState.Hiding;
        var t = EasingFunction.EaseOutExpoInverse(0.0f, -45.0f, m_LeadingIconAnchorRotationZ);
        m_HideLeadingIconTimer = t * m_HideLeadingIconTime;
      }
    }
  }


  /// <summary>
  /// Per-step callback raised by the player; it uses the player's time step rather than
  /// Time.deltaTime.
  /// </summary>
  private void onUpdate(float timeStep)
  {
    var position = new Vector3(m_Player.transform.position.x, 0.0f, m_Player.transform.position.z) + PointerOffset;
    if ((transform.position - position).sqrMagnitude > float.Epsilon)
    {
      // Each step covers a fraction timeStep * 8 of the remaining gap, about 13% at 1/60 s, so the
      // pointer eases toward the player; a step of 1/8 s or longer reaches the target at once
      // because Lerp clamps.
      transform.position = Vector3.Lerp(transform.position, new Vector3(m_Player.transform.position.x, 0.0f, m_Player.transform.position.z) + PointerOffset, timeStep * 8.0f);
    }

    if (m_StatusTimer > 0.0f)
    {
      m_StatusTimer -= timeStep;
      if (m_StatusTimer < 0.0f)
        m_StatusTimer = 0.0f;

      // Fill shows the remaining share of the status duration: with a 5 second status, after 2
      // seconds the fill is 3 / 5 = 0.6.
      m_PointerStatusImage.fillAmount = m_StatusTimer / m_StatusTotalTime;
    }
    else
    {
      m_PointerStatusImage.fillAmount = 0.0f;
    }

    if (m_RingFlickrTimer > 0.0f)
    {
      m_RingFlickrTimer -= timeStep;
      if (m_RingFlickrTimer < 0.0f)
        m_RingFlickrTimer = 0.0f;

      // value falls from 1 to 0, so 1 - value is the progress; the ring fades from the status
      // color to the default gray over m_RingFlickrTime and keeps its alpha.
      var value = m_RingFlickrTimer / m_RingFlickrTime;
      value = EasingFunction.GetEasingFunction(EasingFunction.Ease.Linear)(0.0f, 1.0f, 1.0f - value);
      var color = Color.Lerp(m_StatusColor, m_DefaultRingColor, value);
      color.a = m_PointerRingImage.color.a;
      m_PointerRingImage.color = color;
    }

    if (m_RingEnlargeTimer > 0.0f)
    {
      m_RingEnlargeTimer -= timeStep;
      if (m_RingEnlargeTimer < 0.0f)
        m_RingEnlargeTimer = 0.0f;

      var value = m_RingEnlargeTimer / m_RingEnlargeTime;
      value = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseOutSine)(1.0f, 0.0f, 1.0f - value);

      // The eased value falls from 1 to 0, so the ring starts at 1.2 times the base scale (0.48
      // with 0.4) and settles back at 0.4.
      PointerInstance.transform.localScale = Vector3.one * m_OriginalScale * (1.0f + 0.2f * value);
    }

    // m_EnableLeadingIconTimer eases toward 0 or 1 at rate timeStep * 10 and drives both the
    // icon's alpha and its scale. The rotation states below advance only while the icon is
    // enabled.
    if (UseLeadingIcon == false)
    {
      if (m_EnableLeadingIconTimer > 0.0f)
        m_EnableLeadingIconTimer = Mathf.Lerp(m_EnableLeadingIconTimer, 0.0f, timeStep * 10.0f);

      m_LeadingIconCanvasGroup.alpha = m_EnableLeadingIconTimer;
      var t = EasingFunction.EaseOutBackDouble(0.0f, 0.4f, m_EnableLeadingIconTimer);
      m_LeadingIconImage.transform.localScale = Vector3.one * t;
    }
    else
    {

      if (UseLeadingIcon == true)
      {
        if (m_EnableLeadingIconTimer < 1.0f)
          m_EnableLeadingIconTimer = Mathf.Lerp(m_EnableLeadingIconTimer, 1.0f, timeStep * 10.0f);

        m_LeadingIconCanvasGroup.alpha = m_EnableLeadingIconTimer;
        var t = EasingFunction.EaseOutBackDouble(0.0f, 0.4f, m_EnableLeadingIconTimer);
        m_LeadingIconImage.transform.localScale = Vector3.one * t;
      }

      if (m_LeadingIconState == LeadingIconState.Showing)
      {
        m_ShowLeadingIconTimer += timeStep;
        var value = Mathf.Clamp01(m_ShowLeadingIconTimer / m_ShowLeadingIconTime);
        m_LeadingIconAnchorRotationZ = EasingFunction.EaseOutExpo(-45.0f, 0.0f, value);
        m_LeadingIconAnchor.localRotation = Quaternion.Euler(0.0f, 0.0f, m_LeadingIconAnchorRotationZ);

        var color = m_LeadingIconImage.color;
        // Alpha runs at double speed, so the icon is fully opaque by the halfway point of the
        // rotation.
        m_LeadingIconImage.color = new Color(color.r, color.g, color.b, EasingFunction.EaseOutExpo(0.0f, 1.0f, Mathf.Clamp01(value * 2.0f)));

        if (m_ShowLeadingIconTimer > m_ShowLeadingIconTime)
        {
          m_LeadingIconState = LeadingIconState.Staying;
        }
      }
      else if (m_LeadingIconState == LeadingIconState.Hiding)
      {
        m_HideLeadingIconTimer += timeStep;
        var value = Mathf.Clamp01(m_HideLeadingIconTimer / m_HideLeadingIconTime);
        m_LeadingIconAnchorRotationZ = EasingFunction.EaseOutExpo(0.0f, -45.0f, value);
        m_LeadingIconAnchor.localRotation = Quaternion.Euler(0.0f, 0.0f, m_LeadingIconAnchorRotationZ);

        var color = m_LeadingIconImage.color;
        // While hiding, alpha fades over the whole duration, in step with the rotation.
        m_LeadingIconImage.color = new Color(color.r, color.g, color.b, EasingFunction.EaseOutExpo(1.0f, 0.0f, value));

        if (m_HideLeadingIconTimer > m_HideLeadingIconTime)
        {
          m_LeadingIconState = LeadingIconState.Hidden;
        }
      }
    }
  }

  public void SetPointerAlpha(float alpha)
  {
    m_CanvasGroup.alpha = alpha;
  }

  public void HidePointer()
  {
    PointerInstance.SetActive(false);
    IsHidden = true;
  }

  public void ShowPointer()
  {
    PointerInstance.SetActive(true);
    IsHidden = false;
  }

  /// <summary>
  /// Resets to the base scale, then tweens to zero at a rate of 1 / time after the optional delay.
  /// IsHidden flips only when the tween completes, and unlike HidePointer, PointerInstance stays
  /// active.
  /// </summary>
  public void SlowlyHidePointer(float time, float delay = 0.0f)
  {
    PointerInstance.transform.localScale = Vector3.one * m_OriginalScale;
    TweenManager.Instance.Tween(EasingFunction.Ease.EaseInBackDouble, 1.0f / time, delay, (progress) =>
    {
      // LerpUnclamped passes curve values outside 0..1 straight through, so any overshoot of the
      // easing shows as scale beyond the endpoints.
      PointerInstance.transform.localScale = Vector3.one * Mathf.LerpUnclamped(m_OriginalScale, 0.0f, progress);
    }, () =>
    {
      IsHidden = true;
    }, null);
  }

  public void SlowlyShowPointer(float time, float delay = 0.0f)
  {
    PointerInstance.transform.localScale = Vector3.one * 0.0f;
    TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutBackDouble, 1.0f / time, delay, (progress) =>
    {
      PointerInstance.transform.localScale = Vector3.one * Mathf.LerpUnclamped(0.0f, m_OriginalScale, progress);
    }, () =>
    {
      IsHidden = false;
    }, null);
  }


  /// <summary>
  /// Does not restart a hide already running or finished, so repeated emojis don't reset its timer.
  /// </summary>
  private void hideGridCountText()
  {
    if (m_GridCountTextState != GridCountTextState.Hidden && m_GridCountTextState != GridCountTextState.Hiding)
    {
      m_GridCountTextState = GridCountTextState.Hiding;
      m_HideTextTimer = m_HideTextTime;
    }
  }

  /// <summary>
  /// Sets Showing with no checks; only Update calls it, from the Hidden state.
  /// </summary>
  private void showGridCountText()
  {
    m_GridCountTextState = GridCountTextState.Showing;
    m_ShowTextTimer = m_ShowTextTime;
  }

  public void SetName(string name)
  {
    m_NameText.text = name;
  }

  public void ToggleName(bool toggle)
  {
    m_NamePanelImage.gameObject.SetActive(toggle);
    m_NameText.gameObject.SetActive(toggle);
  }

  #endregion

  #region [Update]

  /// <summary>
  /// Emoji cool-down and grid-count text run on Unity's frame time, independent of onUpdate.
  /// </summary>
  void Update()
  {
    if (m_EmojiCoolDown > 0.0f)
    {
      m_EmojiCoolDown -= Time.deltaTime;
      // The lock clears only when the counter drops below zero, not when it falls back under the
      // threshold.
      if (m_EmojiCoolDown < 0.0f)
      {
        m_EmojiLocked = false;
      }
    }

    // Staying is the resting state, so nothing below needs to run.
    if (m_GridCountTextState == GridCountTextState.Staying)
    {
      return;
    }

    if (m_GridCountTextState == GridCountTextState.Showing)
    {
      m_ShowTextTimer -= Time.deltaTime;
      if (m_ShowTextTimer < 0.0f)
      {
        m_ShowTextTimer = 0.0f;
        m_InsideTextParent.localScale = Vector3.one;
        m_GridCountTextState = GridCountTextState.Staying;
        return;
      }

      // As the timer counts down, time rises from 0 to 1 and serves as the easing progress.
      var time = 1.0f - m_ShowTextTimer / m_ShowTextTime;
      var easing = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseOutExpo);
      var value = easing(0.0f, 1.0f, time);
      m_InsideTextParent.localScale = Vector3.one * value;
    }
    else if (m_GridCountTextState == GridCountTextState.Hiding)
    {
      m_HideTextTimer -= Time.deltaTime;
      if (m_HideTextTimer < 0.0f)
      {
        m_HideTextTimer = 0.0f;
        m_InsideTextParent.localScale = Vector3.zero;
        m_GridCountTextState = GridCountTextState.Hidden;
        return;
      }

      var time = 1.0f - m_HideTextTimer / m_HideTextTime;
      var easing = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseInExpo);
      var value = easing(1.0f, 0.0f, time);
      m_InsideTextParent.localScale = Vector3.one * value;
    }
    else if (m_GridCountTextState == GridCountTextState.Hidden)
    {
      // Text returns only when every assigned emoji has State None; an emoji in any other state
      // keeps it hidden.
      foreach (var emoji in Emojis)
      {
        if (emoji != null)
        {
          if (emoji.State != Emoji.EmojiState.None)
          {
            return;
          }
        }
      }
      showGridCountText();
    }
  }

  #endregion
}

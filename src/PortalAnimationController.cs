/*
 * Drives the portal's visuals from the sibling PortalController. At setup it tints the portal by
 * teleport type. When availability changes, it starts an open or close state plus 1.2 s tweens on
 * emission and renderer height. Each grid update then steps that state machine, resizing six base
 * pieces and the charge bar. A single MaterialPropertyBlock carries both colour and emission, so
 * every SetPropertyBlock pushes both. registerGridBaseEvent subscribes to Portal, so it relies on
 * onAwake having assigned Portal first.
 */
using System.Collections.Generic;
using UnityEngine;

public class PortalAnimationController : GridComponent
{
    #region Events
    #endregion

    #region Public Properties
    /// <summary>
    /// Sibling PortalController fetched in onAwake; it supplies RechargeProgress and the
    /// availability and teleport events.
    /// </summary>
    public PortalController Portal { get; private set; }
    #endregion

    #region Private Properties
    #endregion

    #region References
    [Header("Reference")]
    [SerializeField]
    private MeshRenderer m_PortalRenderer;

    [SerializeField]
    private Transform m_PortalBase;

    [SerializeField]
    private Transform m_PortalCharge;

    [SerializeField]
    private List<Transform> m_BaseTransforms;
    #endregion

    #region Settings
    [Header("Settings")]
    [SerializeField]
    private Color m_BidirectColor;

    [SerializeField]
    private Color m_EntranceColor;

    [SerializeField]
    private Color m_ExitColor;
    #endregion

    #region Private Member
    /// <summary>
    /// Defaults to Normal, so from the first update the charge bar follows RechargeProgress.
    /// </summary>
    private PortalAnimationState m_PortalAnimationState;

    /// <summary>
    /// Counts down in seconds: first as the PreClosing delay, then for the 0.5 s Closing or Opening
    /// ease.
    /// </summary>
    private float m_ResizingTimer = 0f;
    private const float c_ResizingPortalTime = 0.5f;

    /// <summary>
    /// Scale of each base piece when fully open, in BaseTransformIndex order; changePortalScale
    /// uses it as the target at step 1.
    /// </summary>
    private static readonly Vector3[] s_OpenBaseTrasnformScales = new Vector3[6]
    {
        new Vector3(0.15f, 0.32f, 0.45f), // TopRight
        new Vector3(0.65f, 0.32f, 0.15f), // TopCenter
        new Vector3(0.15f, 0.32f, 0.45f), // TopLeft
        new Vector3(0.15f, 0.32f, 0.45f), // BottomRight
        new Vector3(0.65f, 0.32f, 0.15f), // BottomCenter
        new Vector3(0.15f, 0.32f, 0.45f), // BottomLeft
    };
    /// <summary>
    /// Scale of each base piece when closed, used at step 0; compared with the open table, the
    /// centre pieces are shorter in x and deeper in z.
    /// </summary>
    private static readonly Vector3[] s_ClosedBaseTrasnformScales = new Vector3[6]
    {
        new Vector3(0.2f, 0.32f, 0.45f), // TopRight
        new Vector3(0.55f, 0.32f, 0.40f), // TopCenter
        new Vector3(0.2f, 0.32f, 0.45f), // TopLeft
        new Vector3(0.2f, 0.32f, 0.45f), // BottomRight
        new Vector3(0.55f, 0.32f, 0.40f), // BottomCenter
        new Vector3(0.2f, 0.32f, 0.45f), // BottomLeft
    };

    /// <summary>
    /// Only NumOfBaseTransform is read here, as the loop bound over both scale tables.
    /// </summary>
    enum BaseTransformIndex
    {
        TopRight = 0,
        TopCenter = 1,
        TopLeft = 2,
        BotRight = 3,
        BotCenter = 4,
        BotLeft = 5,

        NumOfBaseTransform = 6,
    }

    /// <summary>
    /// Shared by onInit and both emission tweens, so colour set at setup survives later emission
    /// writes.
    /// </summary>
    private MaterialPropertyBlock m_PortalPropertyBlock;
    private int m_EmissionPropertyId;

    /// <summary>
    /// Renderer localScale.y is 0.15 open and 0.25 closed; the open value is also the charge bar's
    /// minimum x scale.
    /// </summary>
    private const float c_PortalOpenScaleY = 0.15f;
    private const float c_PortalCloseScaleY = 0.25f;
    private const float c_PortalNoiseCutoff = 0.82f;
    #endregion

    #region Getters & Setters
    #endregion

    #region MonoBehaviour Functions
    #endregion

    #region GridComponent Interface Methods
    protected override void onAwake()
    {
        Portal = GetComponent<PortalController>();

        m_PortalPropertyBlock = new MaterialPropertyBlock();
        // Cached id for the emission colour, written by onInit and the opening flash tween.
        m_EmissionPropertyId = Shader.PropertyToID("_Emission");
    }
    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnSetupParameters += onInit;
        gridBase.OnUpdate += onUpdate;
        
        // Subscribes to Portal, so this must run after onAwake has set Portal.
        Portal.OnPortalAvailabilityChanged     += handleOnAvailablilityChanged;
        Portal.OnTeleportPlayerTo              += handleOnPlayerTeleportTo;
    }
    #endregion

    #region Other Methods
    /// <summary>
    /// Normal tracks the charge, PreClosing waits out a delay, then Closing and Opening each ease
    /// over c_ResizingPortalTime.
    /// </summary>
    private enum PortalAnimationState
    {
        Normal,
        PreClosing,
        Closing,
        Opening,
    }

    /// <summary>
    /// Maps the Type parameter to a colour. An unmatched value sets no _Color, so the material's
    /// own colour shows. Emission starts black, so the portal is unlit until a flash.
    /// </summary>
    private void onInit(Dictionary<string, int> parameters)
    {
        var type = parameters["Type"];

        switch (type)
        {
            case (int)PortalController.TeleportType.BI_DIRECT:
                m_PortalPropertyBlock.SetColor("_Color", m_BidirectColor);
                break;

            case (int)PortalController.TeleportType.ENTRANCE:
                m_PortalPropertyBlock.SetColor("_Color", m_EntranceColor);
                break;

            case (int)PortalController.TeleportType.EXIT:
                m_PortalPropertyBlock.SetColor("_Color", m_ExitColor);
                break;
        }

        m_PortalPropertyBlock.SetColor(m_EmissionPropertyId, Color.black);
        m_PortalRenderer.SetPropertyBlock(m_PortalPropertyBlock);
    }

    /// <summary>
    /// Advances the state machine once per grid update, where timeStep is the elapsed seconds.
    /// </summary>
    private void onUpdate(float timeStep)
    {
        switch (m_PortalAnimationState)
        {
            case PortalAnimationState.Normal:
                {
                    var chargeProgress = Portal.RechargeProgress;

                    changePortalCharge(chargeProgress);

                    break;
                }

            case PortalAnimationState.PreClosing:
                {
                    // With the default delay of 0, the first update after closing drops the timer
                    // below zero and enters Closing immediately.
                    m_ResizingTimer -= timeStep;

                    if (m_ResizingTimer < 0f)
                    {
                        m_PortalAnimationState = PortalAnimationState.Closing;
                        // Starts Closing from the fully open scale with a full 0.5 s timer.
                        m_ResizingTimer = c_ResizingPortalTime;

                        changePortalScale(1f);
                    }

                    break;
                }

            case PortalAnimationState.Closing:
                {
                    m_ResizingTimer -= timeStep;

                    if (m_ResizingTimer < 0f)
                    {
                        m_PortalAnimationState = PortalAnimationState.Normal;

                        changePortalScale(0f);
                    }
                    else
                    {
                        // progress rises from 0 to 1 as the timer runs down; for example, 0.25 s
                        // left gives 1 - 0.25/0.5 = 0.5.
                        var progress = 1f - m_ResizingTimer / c_ResizingPortalTime;
                        var step = EasingFunction.EaseOutExpo(1f, 0f, progress);

                        changePortalScale(step);
                        // Eases the charge bar from full toward RechargeProgress, which
                        // PortalController resets to 0 just before raising the unavailability
                        // event.
                        var chargeStep = EasingFunction.EaseOutExpo(1f, Portal.RechargeProgress, progress);
                        changePortalCharge(chargeStep);
                    }

                    break;
                }

            case PortalAnimationState.Opening:
                {
                    m_ResizingTimer -= timeStep;

                    if (m_ResizingTimer < 0f)
                    {
                        // Snaps exactly to open so easing leaves no residue, then returns to
                        // charge tracking.
                        m_PortalAnimationState = PortalAnimationState.Normal;

                        changePortalScale(1f);
                    }
                    else
                    {
                        var progress = 1f - m_ResizingTimer / c_ResizingPortalTime;
                        var step = EasingFunction.EaseOutExpo(0f, 1f, progress);

                        changePortalScale(step);
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// true opens: base pieces ease out, emission flashes white→black linearly and the renderer
    /// flattens 0.25→0.15 over 1.2 s. false closes: the renderer grows 0.15→0.25. The null checks
    /// skip frames once the renderer is destroyed.
    /// </summary>
    private void handleOnAvailablilityChanged(bool set)
    {
        if (set)
        {
            openPortalAnimation();
            TweenManager.Instance.Tween(duration: 1.2f, ease: EasingFunction.Ease.Linear, onUpdate: progress =>
            {
                if (m_PortalRenderer == null)
                    return;

                m_PortalPropertyBlock.SetColor(m_EmissionPropertyId, Color.Lerp(Color.white, Color.black, progress));
                m_PortalRenderer.SetPropertyBlock(m_PortalPropertyBlock);
            });
            TweenManager.Instance.Tween(duration: 1.2f, ease: EasingFunction.Ease.EaseOutExpo, onUpdate: progress =>
            {
                if (m_PortalRenderer == null)
                    return;

                var s = m_PortalRenderer.transform.localScale;
                m_PortalRenderer.transform.localScale = new Vector3(s.x, Mathf.Lerp(c_PortalCloseScaleY, c_PortalOpenScaleY, progress), s.z);
            });
        }
        else
        {
            closePortalAnimation();
            TweenManager.Instance.Tween(duration: 1.2f, ease: EasingFunction.Ease.EaseOutExpo, onUpdate: progress =>
            {
                var s = m_PortalRenderer.transform.localScale;
                m_PortalRenderer.transform.localScale = new Vector3(s.x, Mathf.Lerp(c_PortalOpenScaleY, c_PortalCloseScaleY, progress), s.z);
            });
        }
    }

    /// <summary>
    /// Both arguments are ignored; it plays two teleport sounds at the camera at volume 0.6.
    /// </summary>
    private void handleOnPlayerTeleportTo(int arg1, Vector2Int arg2)
    {
        AudioManager.Play3dSoundAtCamera("TeleportIn", 0.6f, false);
        AudioManager.Play3dSoundAtCamera("TeleportInEcho00", 0.6f, false);
    }

    /// <summary>
    /// delay is the PreClosing wait in seconds; the only caller here passes none, so it is 0.
    /// </summary>
    private void closePortalAnimation(float delay = 0f)
    {
        m_ResizingTimer = delay;
        m_PortalAnimationState = PortalAnimationState.PreClosing;
    }
    private void openPortalAnimation()
    {
        m_ResizingTimer = c_ResizingPortalTime;
        m_PortalAnimationState = PortalAnimationState.Opening;

        // Snaps the base pieces closed so Opening always eases from the closed shape.
        changePortalScale(0f);
    }

    /// <summary>
    /// step 0 gives the closed scale and 1 the open scale. LerpUnclamped lets eased values outside
    /// 0..1 extrapolate. For example, TopCenter x at step 0.5 is 0.55 + 0.5 × 0.1 = 0.6.
    /// </summary>
    private void changePortalScale(float step)
    {
        for (int i = 0; i < (int)BaseTransformIndex.NumOfBaseTransform; i++)
        {
            m_BaseTransforms[i].localScale = Vector3.LerpUnclamped(s_ClosedBaseTrasnformScales[i], s_OpenBaseTrasnformScales[i], step);
        }
    }

    /// <summary>
    /// Mathf.Lerp clamps step, so x runs from 0.15 at empty to 1 when fully charged; for example,
    /// step 0.5 gives 0.575. The y and z scales stay at 1.
    /// </summary>
    private void changePortalCharge(float step)
    {
        var yScale = Mathf.Lerp(c_PortalOpenScaleY, 1f, step);
        m_PortalCharge.localScale = new Vector3(yScale, 1f, 1f);
    }
    #endregion
}

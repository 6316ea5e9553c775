/*
 * Fades a set of renderers to the new owner's player colour whenever the grid's owner changes.
 * onAwake seeds one shared property block with the first renderer's material colour. The
 * owner-change handler records the target and starts a 0.4 s timer. Each update then lerps from
 * white to the target and pushes the block to every renderer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class Preload_ChangeColorOnOwnerChanged : GridComponent
{
    #region Events
    #endregion

    #region Public Properties
    public ReadOnlyCollection<MeshRenderer> TargetRendrers => m_TargetRenderers.AsReadOnly();
    #endregion

    #region Private Properties
    #endregion

    #region References
    /// <summary>
    /// Must hold at least one renderer, because onAwake reads index 0.
    /// </summary>
    [SerializeField]
    private List<MeshRenderer> m_TargetRenderers = new List<MeshRenderer>();
    #endregion

    #region Settings
    #endregion

    #region Private Member
    MaterialPropertyBlock m_PropertyBlock;
    private int m_ColorPropertyId;

    const float c_AnimTime = 0.4f;
    enum AnimState
    {
        Idle,
        Transitioning,
    }

    /// <summary>
    /// Defaults to Idle, so nothing animates until an owner change.
    /// </summary>
    AnimState m_State;
    float m_AnimTimer;

    /// <summary>
    /// m_PrevColor records the block's colour when ownership changes; the fade itself starts from
    /// white.
    /// </summary>
    Color m_PrevColor;
    Color m_NextColor;
    #endregion

    #region Getters & Setters
    #endregion

    #region MonoBehaviour Functions
    #endregion

    #region GridComponent Interface Methods
    protected override void onAwake()
    {
        m_ColorPropertyId = Shader.PropertyToID("_Color");
        m_PropertyBlock = new MaterialPropertyBlock();

        changeColor(m_TargetRenderers[0].sharedMaterial.color);
    }
    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnUpdate             += onUpdate;
        gridBase.OnPlayerOwnerChanged += handleOnGridOwnerChanged;
    }
    #endregion

    #region Other Methods
    private void onUpdate(float timeStep)
    {
        switch (m_State)
        {
            case AnimState.Transitioning:
                {
                    m_AnimTimer -= timeStep;
                    // For example, with 0.1 s left the lerp factor is 1 - 0.1/0.4 = 0.75.
                    if (m_AnimTimer >= 0f)
                    {
                        changeColor(Color.Lerp(Color.white, m_NextColor, 1f - m_AnimTimer / c_AnimTime));
                    }
                    else
                    {
                        // Once the timer passes zero, lands exactly on the target colour and stops
                        // updating.
                        changeColor(m_NextColor);
                        m_State = AnimState.Idle;
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// prevIdentity is ignored. A new change during a fade restarts it from white with a full
    /// timer.
    /// </summary>
    private void handleOnGridOwnerChanged(int prevIdentity, int identity)
    {
        m_PrevColor = m_PropertyBlock.GetColor(m_ColorPropertyId);
        m_NextColor = PreLoadMovieManager.GetPlayerColor(identity);

        m_AnimTimer = c_AnimTime;
        m_State = AnimState.Transitioning;
    }

    /// <summary>
    /// Writes one colour into the shared block and applies it to every listed renderer.
    /// </summary>
    private void changeColor(Color color)
    {
        m_PropertyBlock.SetColor(m_ColorPropertyId, color);

        foreach (var renderer in m_TargetRenderers)
        {
            renderer.SetPropertyBlock(m_PropertyBlock);
        }
    }
    #endregion

}

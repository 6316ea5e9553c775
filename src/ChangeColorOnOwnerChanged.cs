/*
 * Tints a list of renderers in the owning player's colour. When the grid's owner changes, it looks
 * up that player's colour and blends every renderer from white to it over 0.4 time units through
 * one shared MaterialPropertyBlock. Both the normal update and the end-of-game update advance the
 * blend, so a blend started late still finishes after the game ends. onAwake pushes the first
 * renderer's material colour into the block, so the list must hold at least one renderer.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;

public class ChangeColorOnOwnerChanged : GridComponent
{
    // setup properties
    [SerializeField]
    List<MeshRenderer> m_TargetRenderers= new List<MeshRenderer>();
    public ReadOnlyCollection<MeshRenderer> TargetRendrers
    {
        get => m_TargetRenderers.AsReadOnly();
    }

    // utility
    MaterialPropertyBlock m_PropertyBlock;
    int m_ColorPropertyId;
    const float c_AnimTime = 0.4f;

    // temping elements
    enum AnimState
    {
        Idle,
        Transitioning
    }
    AnimState m_State = AnimState.Idle;
    float m_AnimTimer;
    Color m_PrevColor;
    Color m_NextColor;

    protected override void onAwake()
    {
        m_ColorPropertyId = Shader.PropertyToID("_Color");
        m_PropertyBlock = new MaterialPropertyBlock();
        changeColor(m_TargetRenderers[0].sharedMaterial.color);
    }

    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnUpdate += onUpdate;
        gridBase.OnEndGameUpdate += onUpdate;
        gridBase.OnPlayerOwnerChanged += handleOnGridOwnerChanged;
    }

    void onUpdate(float timeStep)
    {
        if(m_State == AnimState.Transitioning)
        {
            m_AnimTimer -= timeStep;
            if (m_AnimTimer >= 0.0f)
            {
                // The blend factor rises from 0 to 1 as the timer runs down; e.g. with 0.1 left it
                // is 1 - 0.1/0.4 = 0.75.
                changeColor(Color.Lerp(Color.white, m_NextColor ,1.0f - m_AnimTimer / c_AnimTime));
            }
            else
            {
                // Once the timer passes zero, the exact target colour is applied and the animation
                // stops.
                changeColor(m_NextColor);
                m_State = AnimState.Idle;
            }
        }
    }

    void handleOnGridOwnerChanged(int prevIdentity, int identity)
    {
        var player = MapManager.GetPlayer(identity);
        m_PrevColor = m_PropertyBlock.GetColor(m_ColorPropertyId);
        m_NextColor = player.PlayerColor;
        // A new owner change during a blend restarts the full 0.4 countdown.
        m_AnimTimer = c_AnimTime;
        m_State = AnimState.Transitioning;
    }

    void changeColor(Color color)
    {
        // The block is read from the first renderer only and then pushed to all of them, so every
        // renderer gets that renderer's overrides plus the new colour.
        m_TargetRenderers[0].GetPropertyBlock(m_PropertyBlock);
        m_PropertyBlock.SetColor(m_ColorPropertyId, color);
        foreach (var renderer in m_TargetRenderers)
        {
            renderer.SetPropertyBlock(m_PropertyBlock);
        }
    }
}

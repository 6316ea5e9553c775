/*
 * Plays a one-time dissolve-in for a bridge grid. When the grid becomes enterable, each update
 * lowers the renderer's _DissolveAmount from 1 to 0 through a MaterialPropertyBlock, then holds it
 * at 0. The block is first filled in onAwake from the shared material's value.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class BridgeAnimationController : GridComponent
{
    [SerializeField]
    MeshRenderer m_MainRenderer;

    enum AnimState
    {
        Hidden,
        Showing,
        Stay
    }

    AnimState m_State = AnimState.Hidden;
    /// <summary>
    /// Starts at 1 and is written straight into _DissolveAmount, so the countdown and the dissolve
    /// value are the same number.
    /// </summary>
    float m_StateTimer = 1.0f;
    const float c_FadingSpeed = 2.0f;
    MaterialPropertyBlock m_PropertyBlock;
    int m_DissolveAmountPropertyId;

    protected override void onAwake()
    {
        m_DissolveAmountPropertyId = Shader.PropertyToID("_DissolveAmount");
        m_PropertyBlock = new MaterialPropertyBlock();
        m_PropertyBlock.SetFloat(m_DissolveAmountPropertyId, m_MainRenderer.sharedMaterial.GetFloat("_DissolveAmount"));
    }

    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnUpdate += onUpdate;
        gridBase.OnIsEnterableChanged += handleOnIsEnterableChanged;
    }

    private void onUpdate(float timeStep)
    {
        if(m_State == AnimState.Showing)
        {
            // At speed 2 the whole fade takes 0.5 units of accumulated timeStep; e.g. a timeStep
            // of 0.1 moves the timer from 1.0 to 0.8.
            m_StateTimer -= timeStep * c_FadingSpeed;
            // The renderer's current block is read first, so any other overrides on it survive
            // when the block is written back.
            m_MainRenderer.GetPropertyBlock(m_PropertyBlock);
            var Amount = m_PropertyBlock.GetFloat(m_DissolveAmountPropertyId);
            // Clamps at zero so the shader never gets a negative amount, and ends the animation.
            if (m_StateTimer < 0.0f)
            {
                m_StateTimer = 0.0f;
                m_State = AnimState.Stay;
            }
            m_PropertyBlock.SetFloat(m_DissolveAmountPropertyId, m_StateTimer);
            m_MainRenderer.SetPropertyBlock(m_PropertyBlock);
        }
    }

    private void handleOnIsEnterableChanged(bool set)
    {
        // Only a change to true starts the fade; turning enterability off does nothing here.
        if(set)
        {
            m_State = AnimState.Showing;
        }
    }
}

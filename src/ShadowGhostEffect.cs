/*
 * Leaves fading afterimages of a player while the player moves. Init builds a pool of hidden
 * copies of the player's first mesh, tinted 20 percent toward white. After Enable, UpdateEffect
 * places the next copy at the player's position on each interval and fades all active copies. The
 * pool grows when the next copy in line is still visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ShadowGhostEffect {
    // 幽靈影子
    private class Shadow {
        private float m_Alpha;
        private bool m_IsActive;
        public MeshRenderer Renderer;

        /// <summary>
        /// Each shadow carries its own property block, so the color and alpha are set per renderer
        /// through the block rather than on a material. The stored alpha is unclamped, but only
        /// values clamped to the range 0 to 1 reach the shader.
        /// </summary>
        private MaterialPropertyBlock m_PropertyBlock;
        private int m_AlphaPropertyId;
        
        public float Alpha {
            get => m_Alpha;
            set {
                m_Alpha = value;

                m_PropertyBlock.SetFloat(m_AlphaPropertyId, Mathf.Clamp01(m_Alpha));
                Renderer.SetPropertyBlock(m_PropertyBlock);
            }
        }

        public bool IsActive {
            get => m_IsActive;
            set {
                m_IsActive = value;
                Renderer.gameObject.SetActive(m_IsActive);
            }
        }

        public Shadow(MeshRenderer renderer, Color color) {
            Renderer        = renderer;
            m_PropertyBlock = new MaterialPropertyBlock();
            m_PropertyBlock.SetColor("_Color", color);
            m_AlphaPropertyId = Shader.PropertyToID("_Alpha");
            Alpha           = 0;
        }
    }

    private PlayerController m_Player;
    private GameObject m_Prefab;
    private List<Shadow> m_Shadows;
    private Transform m_ShadowParent;
    
    private float m_InitialShadowCount = 10;
    
    /// <summary>
    /// 殘影產生的時間間隔
    /// </summary>
    private float m_SpawnShadowInterval;
    
    /// <summary>
    /// 透明化比率，單位為%/秒
    /// </summary>
    private float m_DisappearRate;
    
    private bool m_IsSpawningShadow;
    private float m_SpawnShadowTimer;

    private int m_CurrentAvailableShadowIndex;
    
    public void Init(PlayerController player, GameObject shadowPrefab) {
        m_Player      = player;
        m_Prefab      = shadowPrefab;
        m_ShadowParent = new GameObject("Shadows_" + player.PlayerName).transform;
        m_Shadows      = new List<Shadow>();

        // Init must run before UpdateEffect, because the pool and the parent object are created
        // here.
        for (int i = 0; i < m_InitialShadowCount; i++)
            m_Shadows.Add(instantiateNewShadow());
    }

    private Shadow instantiateNewShadow() {
        var newObj = UnityEngine.Object.Instantiate(m_Prefab, m_ShadowParent);
        newObj.GetComponent<MeshFilter>().sharedMesh = m_Player.MeshFilters[0].sharedMesh;
        return new Shadow(newObj.GetComponent<MeshRenderer>(), Color.Lerp(m_Player.MeshColor, Color.white, 0.2f)) { IsActive = false };
    }

    public void UpdateEffect(float timeStep) {
        // Spawn new shadows
        if (m_IsSpawningShadow) {
            m_SpawnShadowTimer -= timeStep;
            // The timer keeps counting down while the player stands still, so the first step of
            // movement places a shadow at once.
            if (m_SpawnShadowTimer < 0 && m_Player.IsMoving) {
                var shadow = m_Shadows[m_CurrentAvailableShadowIndex];
                // If the next shadow in line is still visible, a new shadow is inserted in its
                // place, which grows the pool. The index then moves to the displaced shadow, so
                // that shadow is reused once it has faded.
                if (shadow.IsActive) {
                    shadow = instantiateNewShadow();
                    m_Shadows.Insert(m_CurrentAvailableShadowIndex, shadow);
                }
                shadow.IsActive                     = true;
                shadow.Alpha                        = 0.9f;
                shadow.Renderer.transform.position  = m_Player.transform.position;
                shadow.Renderer.transform.rotation  = m_Player.transform.rotation;
                
                m_CurrentAvailableShadowIndex = (m_CurrentAvailableShadowIndex + 1) % m_Shadows.Count;
                m_SpawnShadowTimer = m_SpawnShadowInterval;
            }
        }

        // Disappear all shadows gradually
        foreach (var shadow in m_Shadows) {
            if (shadow.IsActive) {
                // A shadow starts at 0.9, so a rate of 1.8 makes it fully transparent after 0.5 s.
                shadow.Alpha -= timeStep * m_DisappearRate;
                if (shadow.Alpha <= 0)
                    shadow.IsActive = false;
            }
        }
    }

    public void Enable(float spawnInterval, float disappearRate) {
        m_SpawnShadowInterval = spawnInterval;
        m_DisappearRate       = disappearRate;

        m_IsSpawningShadow    = true;
    }

    /// <summary>
    /// Disable stops only new shadows from appearing. Shadows already visible keep fading as long
    /// as UpdateEffect is called.
    /// </summary>
    public void Disable() => m_IsSpawningShadow = false;
}

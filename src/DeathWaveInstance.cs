/*
 * Drives an expanding ring that kills players as its front passes over them and then fades out.
 * Init puts the ring's origin at the fixed YOffset height, works out the spread speed and total
 * lifetime, and puts the user on the list of players to skip. UpdateProgress is then stepped until
 * IsFinished, and EndProgress destroys the object after the fade time. Awake must cache the
 * material before Init runs, because init writes the wave center into that material. Each hit
 * identity joins the same skip list, so no player is hit twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeathWaveInstance : MonoBehaviour {
    [SerializeField] private Renderer m_Renderer;

    private Material m_Material;
    private Vector3 m_Origin;
    private float m_MaxRadius;
    private float m_CurrRadius;
    private float m_Alpha;

    /// <summary>
    /// Setting the radius also scales the renderer and sends the radius to the shader, so the mesh
    /// and the shader stay in step. init sets the field directly, so they first change on the first
    /// UpdateProgress.
    /// </summary>
    public float CurrRadius {
        get => m_CurrRadius;
        private set {
            m_CurrRadius = value;
            m_Renderer.transform.localScale = Vector3.one * m_CurrRadius;
            m_Material.SetFloat("_Radius", m_CurrRadius);
        }
    }

    public float Alpha {
        get => m_Alpha;
        private set {
            m_Alpha = value;
            m_Material.SetColor("_Color", new Color(1f, 1f, 1f, m_Alpha));
        }
    }

    private bool m_IsDeadly = true;
    private float m_FadeTime = 0.3f;
    private float m_EffectiveWidth = 1f;
    public const float YOffset = 0.4f;

    private float m_SpreadTime;
    private float m_TotalLifeTime;
    private float m_LifeTimer;
    private float m_SpreadSpeed;

    private PlayerController m_Executer;
    private List<int> m_EffectedPlayerIds;

    public bool IsFinished => m_LifeTimer >= m_TotalLifeTime;

    private void Awake() => m_Material = m_Renderer.material;

    /// <summary>
    /// The user's identity seeds the skip list, so the wave can never kill the player who cast it.
    /// </summary>
    public void Init(Vector3 origin, int user, float spreadTime = 2.3f, float maxRadius = 30) {
        m_Executer = MapManager.GetPlayer(user);
        init(origin, new List<int> { user }, spreadTime, maxRadius);
    }

    private void init(Vector3 origin, List<int> ignoredPlayers, float spreadTime, float maxRadius) {
        m_Origin      = origin;
        m_Origin.y    = YOffset;
        m_SpreadTime  = spreadTime;
        m_CurrRadius  = 0;
        m_MaxRadius   = maxRadius;
        // With the defaults, the lifetime is 2.3 + 0.3 = 2.6 s and the speed is 30 / 2.3 ≈ 13.04
        // units per second.
        m_TotalLifeTime = m_SpreadTime + m_FadeTime;
        m_SpreadSpeed = m_MaxRadius / m_SpreadTime;
        m_Material.SetVector("_Center", m_Origin);
        m_EffectedPlayerIds = new List<int>();
        m_EffectedPlayerIds.AddRange(ignoredPlayers);
    }

    /// <summary>
    /// 盪開波進度更新，直攻部分生命值歸零
    /// </summary>
    public void UpdateProgress(float timeStep) {
        // After game over, the wave still grows and fades but no longer kills anyone.
        if (GameUpdater.Instance != null && GameUpdater.Instance.GameState == InGameState.GameOver)
            m_IsDeadly = false;

        m_LifeTimer += timeStep;
        // The radius keeps growing during the fade too, because this step runs on every call.
        CurrRadius  += m_SpreadSpeed * timeStep;

        if (m_LifeTimer < m_SpreadTime) {
            // Spread Wave
            if (m_IsDeadly) {
                var players = MapManager.GetPlayers();
                foreach (var player in players) {
                    if (!m_EffectedPlayerIds.Contains(player.Identity)) {
                        var currGrid = MapManager.GetGrid(player.Position);
                        if (currGrid != null) {
                            Vector3 playerPos = currGrid.transform.position;
                            playerPos.y = YOffset;
                            float distanceToOrigin = Vector3.Distance(playerPos, m_Origin);
                            // A positive value means the front has passed the player's grid
                            // center, and the player is hit while it stays under the 1-unit width.
                            // For example, a radius of 10.5 and a distance of 10 give 0.5, which
                            // is a hit.
                            float distanceToWave = m_CurrRadius - distanceToOrigin;
                            if (distanceToWave > 0 && distanceToWave < m_EffectiveWidth) {
                                executePlayer(player);
                                m_EffectedPlayerIds.Add(player.Identity);
                                // Once every player is on the list, the timer jumps to the end of
                                // the spread, so the fade starts on the next call.
                                if (m_EffectedPlayerIds.Count >= players.Count) {
                                    m_LifeTimer = m_SpreadTime;
                                }
                            }
                        }
                    }
                }
            }
        } else {
            // Fade Wave
            float alphaValue = (m_LifeTimer - m_SpreadTime) / m_FadeTime;
            // The fade runs from 0 to 1 over m_FadeTime, and the clamp keeps it there. For
            // example, 0.15 s into the fade gives 0.5, so Alpha is 0.5.
            if (alphaValue > 1f) {
                alphaValue = 1f;
            }
            
            Alpha = 1f - alphaValue;
        }
    }

    public void EndProgress() {
        Destroy(gameObject, m_FadeTime);
    }

    private void executePlayer(PlayerController player) {
        // The kill message is sent only if the status change succeeds and the caster still exists.
        if (player.ChangeStatus((int) StatusManager.StatusIdentity.Dead) && m_Executer) {
            // 送殺人訊息
            m_Executer.OnPlayerKill(player.Identity, typeof(DeathWaveInstance));
        }
    }
}

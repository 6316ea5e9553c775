/*
 * Plays the visual response to a player spawning. On each spawn event it shows the mesh again. On
 * a respawn, or on any spawn when m_ForceFillingAnimation is set, it starts a shader fill that
 * Update advances each frame. On a respawn with trails enabled, it also sends a trail object from
 * the player's current position to the new grid cell.
 */
using UnityEngine;

public class EffectOnAlive : MonoBehaviour
{
    [SerializeField] private bool m_EnableTrailAnimation = true;
    [SerializeField] private bool m_ForceFillingAnimation = false;
    [SerializeField] private ItemBulb m_RespawnTrailPrefab;
    private PlayerController m_PlayerController;
    private ItemBulb m_RespawnTrail = null;
    private float m_SpawnAnimationSpeed = 1.2f;
    private bool m_IsFilling = false;

    void Awake()
    {
        m_PlayerController = GetComponent<PlayerController>();
        // The subscription happens in Awake through GetComponent, so the PlayerController must be
        // on the same GameObject.
        m_PlayerController.OnPlayerSpawn += handleOnSpawnPlayer;
    }

    void Update()
    {
        var material = m_PlayerController.MainMeshRenderer.material
        ;

        if (!m_IsFilling) { return; }
        // At speed 1.2 the fill passes 1 after roughly 0.83 seconds of frame time; it is then
        // pinned to 1 and _Filling is set to -1, which ends the animation.
        float valF = material.GetFloat("_FillAmount") + (Time.deltaTime * m_SpawnAnimationSpeed);
        if (valF > 1f)
        {
            material.SetFloat("_FillAmount", 1f);
            material.SetFloat("_Filling", -1f);
            m_IsFilling = false;
        }
        else
        {
            float val = EasingFunction.GetEasingFunction(EasingFunction.Ease.Linear)(0, 1, valF);
            material.SetFloat("_FillAmount", val);
        }
    }

    private void handleOnSpawnPlayer(bool isInitialSpawn, Vector2Int newGridPos)
    {
        m_PlayerController.MainMeshRenderer.enabled = true;

        if (!isInitialSpawn || m_ForceFillingAnimation)
        {
            AudioManager.Play3dSoundAtCamera("Revive", 1f);

            var material = m_PlayerController.MainMeshRenderer.material;

            m_IsFilling = true;
            material.SetFloat("_Filling", 1f);
            material.SetFloat("_FillAmount", 0f);
        }

        if (!isInitialSpawn && m_EnableTrailAnimation)
        {
            var srcPos = m_PlayerController.transform.position;
            var dstPos = MapManager.GetGrid(newGridPos).transform.position + Vector3.up * 0.5f;

            // The trail object is created once and reused by later respawns; Init resets its start
            // and end points each time.
            if (m_RespawnTrail == null)
            {
                m_RespawnTrail = Instantiate(m_RespawnTrailPrefab.gameObject, srcPos, Quaternion.identity).GetComponent<ItemBulb>();
                m_RespawnTrail.Color = m_PlayerController.PlayerColor;
            }

            m_RespawnTrail.Init(srcPos, dstPos);

            // The trail is driven by a 2-second EaseOutCubic tween that calls updateProgress while
            // running and endProgress at the end.
            TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 2f, m_RespawnTrail.updateProgress, m_RespawnTrail.endProgress);
        }
    }
}

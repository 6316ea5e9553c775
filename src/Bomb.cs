/*
 * Moves one pooled bomb from a point high above and diagonally off its target grid down onto that
 * grid, then kills nearby players, lights fires and returns itself to the AirRaid pool. AirRaid
 * calls Init to place and configure it, then calls _Update each frame, which runs the states
 * Falling, Burning and Vanishing in that order; Vanishing hands the bomb back through RecycleBomb.
 * Unity's own Update only watches for game over and hides the bomb and its warning mark. Each drop
 * instantiates its own warning mark, which is destroyed during the fall.
 */
using UnityEngine;

public class Bomb : MonoBehaviour
{
    public enum BombState
    {
        Falling,
        Burning,
        Vanishing
    }

    private AirRaid m_AirRaid;
    private GameObject m_WarningMark;

    [Header("Reference")]
    [SerializeField]
    private MeshRenderer m_MeshRenderer;
    [SerializeField]
    private ParticleSystem m_BurningParticle;
    [SerializeField]
    private ParticleSystem m_ExplosionParticle;

    public BombState State { get; set; }
    public Vector2Int LandingPosition { get; set; }

    private float m_FallingTimer;
    private EasingFunction.Ease m_FallingEaseType = EasingFunction.Ease.EaseInExpo;
    private float m_InitialHeight = 20;
    private float m_VanishingTime = 5;
    /// <summary>
    /// Init replaces m_VanishingTime with the caller's extinctTime and sets this variant from
    /// extinctDelta, so the field defaults only matter before the first Init.
    /// </summary>
    private float m_VanishTimeVariant;

    private int m_BurningRange;
    private float m_FallingTime;
    private Vector3 m_InitialPosition;
    private Vector3 m_LandingPosition;

    /// <summary>
    /// Despite the name, this holds how many seconds the bomb stays in Burning. It is set at
    /// landing, and m_BurningStateTimer counts up to it.
    /// </summary>
    private float m_BurningState;
    private float m_BurningStateTimer;

    /// <summary>
    /// Runs apart from the AirRaid-driven _Update. At game over it deactivates the bomb and hides
    /// any warning mark that has not yet been destroyed.
    /// </summary>
    private void Update()
    {
        if (GameUpdater.Instance.GameState == InGameState.GameOver)
        {
            this.gameObject.SetActive(false); // to safely disable the object

            if (m_WarningMark != null)
            {
                m_WarningMark.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Must run on every reuse: it turns the mesh and trail emission back on after the previous
    /// landing switched them off, and resets the fall timer.
    /// </summary>
    public void Init(AirRaid callback,
        Vector2Int landingPos,
        int range,
        float land_time,
        float extinctDelta,
        float extinctTime)
    {
        m_BurningRange = range;
        m_FallingTime = land_time;
        m_VanishTimeVariant = extinctDelta;
        LandingPosition = landingPos;
        m_AirRaid = callback;
        m_VanishingTime = extinctTime;

        var landingGridPos = MapManager.GetGrid(LandingPosition).transform.position;

        // The start point is 20 units up and 20 units further along +x and +z than the target, so
        // the bomb falls in on a diagonal.
        m_InitialPosition = new Vector3(landingGridPos.x + m_InitialHeight,
            m_InitialHeight,
            landingGridPos.z + m_InitialHeight);

        transform.position = m_InitialPosition;

        m_LandingPosition = new Vector3(landingGridPos.x,
            0,
            landingGridPos.z);

        m_BurningParticle.transform.LookAt(m_LandingPosition);
        m_WarningMark = Instantiate(callback.WarningMark,
            new Vector3(landingGridPos.x, 0.0f, landingGridPos.z),
            Quaternion.identity);

        m_WarningMark.GetComponentInChildren<Animation>().Play("WarningShow");
        m_MeshRenderer.enabled = true;
        var burningEmission = m_BurningParticle.emission;
        burningEmission.enabled = true;

        State = BombState.Falling;
        m_FallingTimer = 0;
    }

    public void _Update(float timeStep)
    {
        if (State == BombState.Falling)
        {
            m_FallingTimer += timeStep;

            // Progress is clamped to 1 and eased with EaseInExpo, so the bomb creeps at first and
            // is fastest just before impact.
            float t = m_FallingTimer / m_FallingTime;
            t = (t > 1) ? 1 : t;

            float f = EasingFunction.GetEasingFunction(m_FallingEaseType)(0, 1.0f, t);
            Vector3 offest = m_LandingPosition - m_InitialPosition;
            transform.position = m_InitialPosition + offest * f;

            // From 75% of the fall (about 2.6 s of 3.5 s) the warning plays its hide animation
            // once and is destroyed a second later. The IsPlaying check stops the animation from
            // restarting each frame, and after the destroy, Unity's null check skips this block.
            if (m_FallingTimer >= m_FallingTime * 0.75f)
            {
                if (m_WarningMark != null)
                {
                    var animation = m_WarningMark.GetComponentInChildren<Animation>();
                    if (!animation.IsPlaying("WarningHide"))
                    {
                        animation.Play("WarningHide");
                        Destroy(m_WarningMark.gameObject, 1.0f);
                    }
                }
            }

            if (m_FallingTimer >= m_FallingTime)
            {
                m_MeshRenderer.enabled = false;

                var burningEmission = m_BurningParticle.emission;
                burningEmission.enabled = false;

                m_ExplosionParticle.Play(true);
                ShakeCamera.Instance.Shake(0.5f, 0.6f);
                AudioManager.Play3dSoundAtCamera("Smash", 1.0f + Random.Range(-0.1f, 0.1f), false);

                var players = MapManager.GetPlayers();
                foreach (var player in players)
                {
                    // Players within Manhattan distance m_BurningRange die unless their grid is a
                    // "spawn" tile. With range 2, an offset of (1, 1) is distance 2 and kills; (2,
                    // 1) is distance 3 and does not.
                    Vector2Int bias = player.Position - LandingPosition;
                    if ((Mathf.Abs(bias.x) + Mathf.Abs(bias.y)) <= m_BurningRange)
                    {
                        var temp = MapManager.GetGrid(player.Position);
                        if (temp != null && (temp.TypeName == "spawn"))
                            continue;

                        player.ChangeStatus(StatusManager.StatusIdentity.Dead);
                    }
                }

                // Sets the diamond within m_BurningRange on fire; spawn tiles are spared, as the
                // players on them are.
                for (int dx = -m_BurningRange; dx <= m_BurningRange; ++dx)
                    for (int dy = Mathf.Abs(dx) - m_BurningRange; dy <= m_BurningRange - Mathf.Abs(dx); ++dy)
                        burnGrid(LandingPosition + new Vector2Int(dx, dy), Mathf.Abs(dx) + Mathf.Abs(dy));

                // The bomb lingers in Burning for range * 0.25 + 1 seconds, which is 1.5 s for
                // range 2, before recycling.
                m_BurningState = (m_BurningRange * 0.25f) + 1;
                m_BurningStateTimer = 0;

                State = BombState.Burning;
            }
        }
        else if (State == BombState.Burning)
        {
            m_BurningStateTimer += timeStep;
            if (m_BurningStateTimer > m_BurningState)
            {
                State = BombState.Vanishing;
            }
        }
        else if (State == BombState.Vanishing)
        {
            // Recycling happens on the tick after the burn timer runs out.
            disappear();
            return;
        }
    }

    /// <summary>
    /// Skips missing, non-enterable and spawn grids. The fire particle is only created when the
    /// holder accepts the effect, so a refused effect leaves no stray particle. Grids nearer the
    /// centre burn longer, by m_VanishTimeVariant for each step inside the edge.
    /// </summary>
    private void burnGrid(Vector2Int gridPos, int distance)
    {
        var grid = MapManager.GetGrid(gridPos);

        if (grid == null || !grid.IsEnterable || grid.TypeName == "spawn") return;

        BurningEffect effect = new BurningEffect();
        if (grid.GridEffectHolder != null &&
            grid.GridEffectHolder.AddEffect(effect))
        {
            effect.SetExtinctTime(m_VanishingTime + m_VanishTimeVariant * (m_BurningRange - distance));

            ParticleSystem particle = Instantiate(m_AirRaid.FireParticle,
                grid.transform.position,
                Quaternion.Euler(-90, 0, 0)).GetComponent<ParticleSystem>();

            effect.SetParticleEffect(particle);
        }

    }

    private void disappear()
    {
        m_AirRaid.RecycleBomb(this);
    }
}

/*
 * Drives one ghost through a repeating cycle: hidden, fading in at a spawn cell, rolling from cell
 * to cell after players, fading out, and hidden again. GhostMode owns the ghost. It calls Init
 * once and then _Update every frame, and it supplies spawn cells, grid bounds and chase
 * directions; the ghost reports each finished step back through Arrive. Movement is a cube-style
 * roll: initMove fixes a pivot and an axis for the current direction, and _Update turns the
 * transform about them in fractions of 90 degrees. Cell occupancy is kept on MapManager's cells
 * through GhostEnter and GhostLeave, indexed as x * GridSize.y + y.
 */
using UnityEngine;

public class Ghost : MonoBehaviour
{
    /// <summary>
    /// Index of this ghost in GhostMode's ghost array; Arrive, SetNextDir and GetShowUpPos use it
    /// to find the ghost, and the cells use it to test entry. It stays -1 until Init.
    /// </summary>
    public int Identity {
        get { return m_Identity; }
        private set { m_Identity = value; }
    }
    private int m_Identity = -1;

    private GhostMode m_GameOfTagMgr;
    
    private MeshRenderer m_MeshRenderer;
    
    /// <summary>
    /// Identity of the player chosen by the last path search, written by
    /// GhostMode.CalculateDirection and also read there to break ties between equally short paths.
    /// </summary>
    private int m_CurrTargetPlayerIdentity = -1;
    public int CurrTargetPlayerIdentity
    {
        get { return m_CurrTargetPlayerIdentity; }
        set { m_CurrTargetPlayerIdentity = value; }
    }
    
    /// <summary>
    /// Set by Terminate; it freezes the hidden, appearing and chasing states but lets a running
    /// disappear animation finish.
    /// </summary>
    private bool m_IsTerminated;
    
    
    /// <summary>
    /// Unit grid step of the current roll, or zero when no neighbouring cell can be entered.
    /// </summary>
    private Vector2Int moveDirection = new Vector2Int(1, 0);
    /// <summary>
    /// Fraction of the current roll done, counting from 0 to 1, where one unit is a 90 degree turn;
    /// on the last frame it can pass 1 slightly.
    /// </summary>
    private float movingStep;
    /// <summary>
    /// Rolls per second: at 3.5, one cell takes about 0.29 seconds.
    /// </summary>
    private float speedMultiplier = 3.5f;
    /// <summary>
    /// Conceal sets this to (-1, -1), and Disappear and Conceal test for negative values before
    /// touching the grid.
    /// </summary>
    private Vector2Int m_Position = new Vector2Int(0, 0);
    

    /// <summary>
    /// Bottom edge of the current cell on the side of travel, and the axis along that edge; each
    /// roll turns the ghost about this line.
    /// </summary>
    private Vector3 movingPivot;
    private Vector3 movingAxis;


    public Vector2Int Position {
        get { return m_Position; }
        set { m_Position = value; }
    }

    [Header("Effect Settings")]
    [SerializeField] private float m_AppearAnimDuration = 2f;
    [SerializeField] private float m_DisappearAnimDuration = 2f;

    /// <summary>
    /// True once the current roll has passed its midpoint and occupancy has moved to the next cell;
    /// it is cleared on arrival, so occupancy changes once per step.
    /// </summary>
    private bool m_IsLeavingPrevGrid;

    private GhostState m_State;

    /// <summary>
    /// Set by a kill mid-roll or in Arrive; Arrive turns it into IsToDisappear and clears it.
    /// </summary>
    private bool m_HasKilledSomeone;

    /// <summary>
    /// Asks for a fade-out at the end of the current roll, so the ghost never vanishes halfway
    /// between cells.
    /// </summary>
    private bool m_IsToDisappear;

    /// <summary>
    /// Seconds to stay hidden before the next Appear attempt; GhostMode seeds it and each expiry
    /// draws it again.
    /// </summary>
    private float m_ConcealCuration;

    private float m_ChasingDuration;
    private float m_ConcealDurationAverage;
    private float m_ConcealDurationDeviation;
    private float m_ConcealTimer;
    private float m_ChasingTimer;
    /// <summary>
    /// Counts down from the appear or disappear duration; the animation ends once it drops below
    /// zero.
    /// </summary>
    private float m_AppearAndDisappearTimer;

    public Ghost.GhostState State => m_State;

    public bool HasKilledSomeone {
        get { return m_HasKilledSomeone; }
        set { m_HasKilledSomeone = value; }
    }

    public bool IsToDisappear
    {
        get { return m_IsToDisappear; }
        set { m_IsToDisappear = value; }
    }

    public float ConcealDuration
    {
        get { return m_ConcealCuration; }
        set { m_ConcealCuration = value; }
    }

    public enum GhostState
    {
        IsConcealed,
        IsAppearing,
        IsChasing,
        IsDisappearing,
    }

    void Awake()
    {
        m_MeshRenderer = GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// Called by GhostMode with the chosen step. The step is checked and, if blocked, replaced
    /// before the pivot is rebuilt, so initMove works on the final direction.
    /// </summary>
    public void SetNextDir(Vector2Int v)
    {
        moveDirection = v;
        justifyMoveDir();
        initMove();
    }

    /// <summary>
    /// Leaves the ghost hidden, fully dissolved (_DissolveAmount 1) and concealed; lifeTime is how
    /// long it chases before it is told to disappear.
    /// </summary>
    public void Init(GhostMode manager, int identity, float lifeTime, float concealAverage, float concealDeviation)
    {
        m_MeshRenderer.enabled = false;
        m_MeshRenderer.material.SetFloat("_ClipPower", 0);
        m_MeshRenderer.material.SetFloat("_DissolveAmount", 1);
        m_GameOfTagMgr = manager;
        m_State = GhostState.IsConcealed;
        Identity = identity;
        m_ChasingDuration = lifeTime;
        m_ConcealDurationAverage = concealAverage;
        m_ConcealDurationDeviation = concealDeviation;
        movingStep = 0;
    }

    private void initMove()
    {
        // Example: direction (1, 0) puts the pivot half a cell ahead in x and half a cell down,
        // with the axis lying along that leading bottom edge, so the ghost tips over it.
        Vector3 diffNormal = MapManager.GetWorldDimension(moveDirection).normalized;
        movingPivot = transform.position + MapManager.GetGridWorldOffset() / 2 * diffNormal - Vector3.up * (MapManager.GetGridWorldOffset() / 2);
        movingAxis = Vector3.Cross(-diffNormal, Vector3.up);
    }

    /// <summary>
    /// Accepts a step only if the target cell lies inside the grid and lets this ghost enter; the
    /// bounds come first, so GetGrid is never asked for a cell off the map.
    /// </summary>
    private bool isGoodDirection(Vector2Int v)
    {
        if (Position.x + v.x < 0 || Position.x + v.x > m_GameOfTagMgr.GridSize.x - 1
            || Position.y + v.y < 0 || Position.y + v.y > m_GameOfTagMgr.GridSize.y - 1
            || !MapManager.GetGrid(Position + v).IsEnterableForGhost(Identity))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Turns a blocked direction through GetNextRandom's fixed cycle, so within four tries every
    /// cardinal direction is tested. If none is open the ghost gets zero and stands still; a zero
    /// direction is left as it is.
    /// </summary>
    private void justifyMoveDir()
    {
        if (moveDirection!= Vector2Int.zero)
        {
            bool hasGoodDirection = false;
            for (int i = 0; i < 4; i++)
            {
                if (!isGoodDirection(moveDirection))
                {
                    moveDirection = m_GameOfTagMgr.GetNextRandom(moveDirection);
                }

                if (isGoodDirection(moveDirection))
                {
                    hasGoodDirection = true;
                    break;
                }
            }

            if (!hasGoodDirection)
                moveDirection = Vector2Int.zero;

        }
    }

    public void _Update(float timeStep)
    {
        switch (m_State)
        {
            case GhostState.IsConcealed:
            {
                // Once terminated, a hidden ghost stays hidden.
                if (m_IsTerminated)
                    break;
                m_ConcealTimer += timeStep;
                if (m_ConcealTimer >= ConcealDuration)
                {
                    m_ConcealTimer = 0;
                    // Draws the next hidden time; with average 4 and deviation 3 it lies between 1
                    // and 7 seconds. It is drawn before Appear so that a failed Appear can still
                    // cut it to one second.
                    ConcealDuration = m_ConcealDurationAverage + Random.Range(-m_ConcealDurationDeviation, m_ConcealDurationDeviation);
                    Appear();
                }
                break;
            }
            case GhostState.IsAppearing:
            {
                if (m_IsTerminated)
                    break;
                // Update Animation
                m_AppearAndDisappearTimer -= timeStep;
                // Example: with a 2 second duration and 0.5 seconds gone, the timer is 1.5,
                // progress is 0.25 and the dissolve amount is 0.75.
                float progress = 1 - m_AppearAndDisappearTimer / m_AppearAnimDuration;
                updateAppearAnimation(progress);
                // Chasing starts only after progress passes 1, which is once the timer has gone
                // below zero.
                if (progress > 1)
                {
                    m_State = GhostState.IsChasing;
                }
                break;
            }
            case GhostState.IsChasing:
            {
                if (m_IsTerminated)
                    break;
                // Moving
                if (moveDirection != Vector2Int.zero)
                {
                    if (movingStep < 1 && moveDirection != Vector2Int.zero)
                    {
                        // Each frame adds timeStep * speedMultiplier to the roll and turns 90
                        // degrees per unit.
                        float step = timeStep * speedMultiplier;
                        float angleStep = 90 * step;
                        transform.RotateAround(movingPivot, movingAxis, angleStep);
                        movingStep += step;
                        // At the halfway point occupancy moves to the next cell, and the first
                        // living, non-idle player standing there is killed.
                        if (!m_IsLeavingPrevGrid && movingStep > 0.5f)
                        {
                            MapManager.Instance.Grids[Position.x * m_GameOfTagMgr.GridSize.y + Position.y].GhostLeave(Identity);
                            MapManager.Instance.Grids[(Position + moveDirection).x * m_GameOfTagMgr.GridSize.y + (Position + moveDirection).y].GhostEnter(Identity);
                            m_IsLeavingPrevGrid = true;

                            if (moveDirection != Vector2Int.zero)
                            {
                                Vector2Int nextPos = Position + moveDirection;
                                foreach (PlayerController player in MapManager.GetPlayers())
                                {
                                    if (player.Position.x == nextPos.x && player.Position.y == nextPos.y && player.GetCurrentStatusID() != (int)StatusManager.StatusIdentity.Dead && player.GetCurrentStatusID() != (int)StatusManager.StatusIdentity.Idle)
                                    {
                                        player.ChangeStatus(StatusManager.StatusIdentity.Dead);
                                        m_HasKilledSomeone = true;
                                        // Returning here skips the chasing timer for this frame;
                                        // the roll carries on, and Arrive then schedules the
                                        // disappearance.
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Completes the roll exactly. The remaining 90 * (1 - movingStep) degrees
                        // also undo any overshoot; a step of 1.05, for example, turns back 4.5
                        // degrees.
                        transform.RotateAround(movingPivot, movingAxis, 90 * (1 - movingStep));
                        movingStep = 0;
                        // GhostMode records the new cell, checks it for kills and then either
                        // flags IsToDisappear or picks the next direction, so the test below sees
                        // its result.
                        m_GameOfTagMgr.Arrive(Position + moveDirection, Identity);
                        m_IsLeavingPrevGrid = false;
                        
                        if (this.IsToDisappear)
                        {
                            // Resets the chasing clock so the next appearance gets a full
                            // lifetime.
                            this.m_ChasingTimer = 0;
                            this.IsToDisappear = false;
                            this.Disappear();
                        }
                    }
                }
                else
                {
                    // With no direction, a random cardinal one is tried each frame; integer
                    // Random.Range excludes 4, so the draw is 0 to 3.
                    switch (Random.Range(0,4))
                    {
                        case 0:
                            moveDirection = new Vector2Int(0, 1);
                            break;
                        case 1:
                            moveDirection = new Vector2Int(1, 0);
                            break;
                        case 2:
                            moveDirection = new Vector2Int(-1, 0);
                            break;
                        case 3:
                            moveDirection = new Vector2Int(0, -1);
                            break;
                        default:
                            moveDirection = Vector2Int.zero;
                            break;
                    }

                    justifyMoveDir();
                    initMove();
                }

                // Reaching the lifetime only raises a request; the ghost disappears at the end of
                // its current roll.
                m_ChasingTimer += timeStep;
                if (this.m_ChasingTimer >= m_ChasingDuration)
                {
                    this.IsToDisappear = true;
                }
                break;
            }
            case GhostState.IsDisappearing:
            {
                // This state runs even when terminated, so a ghost faded out by Terminate still
                // finishes its animation.
                m_AppearAndDisappearTimer -= timeStep;
                float progress = 1 - m_AppearAndDisappearTimer / m_DisappearAnimDuration;
                updateDisappearAnimation(progress);
                if (progress > 1)
                {
                    Conceal();
                }
                break;
            }
        }
    }

    /// <summary>
    /// Starts the fade-out and frees the cell at once; the bounds test skips the grid for a ghost
    /// already hidden at (-1, -1).
    /// </summary>
    public void Disappear()
    {
        m_State = GhostState.IsDisappearing;
        m_AppearAndDisappearTimer = m_DisappearAnimDuration;
        AudioManager.Play3dSoundAtCamera("GhostDisappear", 1.0f);
        if (Position.x >= 0 && Position.x < m_GameOfTagMgr.GridSize.x && Position.y >= 0 && Position.y < m_GameOfTagMgr.GridSize.y)
        {
            MapManager.Instance.Grids[Position.x * m_GameOfTagMgr.GridSize.y + Position.y].GhostLeave(Identity);
        }
    }

    public void Conceal()
    {
        // Returns early if already hidden or if Position is negative, so the renderer and Position
        // change only once.
        if (m_State == GhostState.IsConcealed || Position.x < 0 || Position.y < 0)
        {
            return;
        }
        m_State = GhostState.IsConcealed;

        m_MeshRenderer.enabled = false;
        Position = new Vector2Int(-1, -1);
    }

    /// <summary>
    /// Needs a free spawn cell from GetShowUpPos; on (-1, -1) the ghost stays hidden and tries
    /// again after one second.
    /// </summary>
    public void Appear()
    {
        m_MeshRenderer.material.SetFloat("_ClipPower", 0);
        Vector2Int pos = m_GameOfTagMgr.GetShowUpPos(Identity);
        if (pos == new Vector2Int(-1, -1))
        {
            ConcealDuration = 1;
            AudioManager.Play3dSoundAtCamera("GhostAppear", 1.0f);
            return;
        }
        Vector3 targetPos = MapManager.GetGrid(pos).transform.position;
        // Rotation resets because rolling leaves the ghost turned by multiples of 90 degrees.
        // Position must be set before SetNextDir, since the direction search and initMove read the
        // new cell and transform.
        gameObject.transform.position = new Vector3(targetPos.x, 0.5f, targetPos.z);
        gameObject.transform.rotation = Quaternion.identity;
        Position = pos;
        MapManager.Instance.Grids[Position.x * m_GameOfTagMgr.GridSize.y + Position.y].GhostEnter(Identity);
        
        m_MeshRenderer.enabled = true;

        m_GameOfTagMgr.SetNextDir(Identity);

        m_State = GhostState.IsAppearing;
        m_AppearAndDisappearTimer = m_AppearAnimDuration;
        AudioManager.Play3dSoundAtCamera("GhostAppear", 1.0f);
    }

    /// <summary>
    /// True only while chasing; GetShowUpPos uses it to keep new ghosts away from active ones.
    /// </summary>
    public bool IsShownUp()
    {
        return m_State == GhostState.IsChasing;
    }

    public bool IsNotConcealed()
    {
        return m_State != GhostState.IsConcealed;
    }

    /// <summary>
    /// True while appearing or chasing; GhostMode uses it to decide when it is night.
    /// </summary>
    public bool IsNotConcealedAndDisappearing()
    {
        return m_State != GhostState.IsConcealed && m_State != GhostState.IsDisappearing;
    }

    public void Terminate()
    {
        m_IsTerminated = true;
    }

    /// <summary>
    /// Dissolve runs from 1 to 0 while appearing and from 0 to 1 while disappearing, clamped to the
    /// 0 to 1 range.
    /// </summary>
    private void updateAppearAnimation(float progress)
    {
        m_MeshRenderer.material.SetFloat("_DissolveAmount", Mathf.Clamp01(1 - progress));
    }

    private void updateDisappearAnimation(float progress)
    {
        m_MeshRenderer.material.SetFloat("_DissolveAmount", Mathf.Clamp01(progress));
    }
}

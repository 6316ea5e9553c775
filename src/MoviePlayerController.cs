/*
 * Rolls one cube across the pre-load grid over its bottom edge, one cell per move. Move asks
 * PreLoadMovieManager to claim the target cell, which updates Position at once, then sets up a
 * pivot and an axis. _Update turns the cube a share of 90 degrees per step until the roll ends,
 * then reports the arrival to the manager. Init must run before PlayerColor is set, because the
 * color setter writes to the MeshRenderer that Init caches.
 */
using UnityEngine;

public class MoviePlayerController : MonoBehaviour
{
    public int  Identity;

    public Vector2Int Position
    {
        get {
            return m_Position;
        }
        set {
            m_Position = value;
        }
    }

    public Color    PlayerColor
    {
        get {
            return m_Color;
        }
        set {
            m_MeshRenderer.material.color = value;
            m_Color = value;
        }
    }

    public bool     IsInitialized;

    private Vector2Int m_Position;
    private int m_GridCount;

    private Vector2Int m_MovingDirection;
    /// <summary>
    /// Fraction of the current roll done, from 0 to 1; it stays at 1 while idle.
    /// </summary>
    private float m_MovingStep;

    private MeshRenderer m_MeshRenderer;
    private Vector3 m_MovingAxis;
    private Vector3 m_MovingPivot;
    private float m_Speed = 3.0f;
    private float m_SpeedScalar = 1.0f;
    private int  m_DirectionMultiplier = 1;

    private Color   m_Color = Color.black;

    public void Init(GridBase grid)
    {
        m_MeshRenderer = GetComponent<MeshRenderer>();
      
        IsInitialized = true;

        Spawn(grid);
    }

    public void _Update(float timeStep)
    {
        if (m_MovingDirection != Vector2Int.zero) {
            UpdateAnimation(timeStep);
        }
    }

    private void Spawn(GridBase grid)
    {
        Vector2Int pos = grid.Position;
        Vector3 worldPos = grid.transform.position;

        // Lifts the cube half a unit so a unit cube rests on the cell; the pivot computed in Move
        // relies on this height.
        transform.position = worldPos + Vector3.up * 0.5f;
        transform.rotation = Quaternion.identity;

        m_MovingStep = 1;
        // Step 1 with a zero direction marks the cube as idle, so the first Move is accepted.
        m_MovingDirection = Vector2Int.zero;

        Position = pos;
    }

    public void Move(Vector2Int direction)
    {
        if (!IsInitialized)
            return;

        direction = direction.CoordinateNormalized();
     
        // A move starts only when no roll is running, the speed is usable and the direction is
        // nonzero; a move asked for during a roll is dropped, not queued.
        bool moveCondition =
            m_MovingDirection == Vector2Int.zero &&
            m_Speed > 0.1f && direction != Vector2Int.zero;

        if (moveCondition) {
            // Reserves the target cell and updates Position at once; the cube then rolls there
            // visually. The cube rolls only when the cell is accepted.
            moveCondition = PreLoadMovieManager.Depart(Position + direction * m_DirectionMultiplier, this);
        }

        if (moveCondition) {
            m_MovingDirection = direction * m_DirectionMultiplier;
            
            m_MovingStep = 0;

            Vector3 dir = new Vector3(m_MovingDirection.x, 0, m_MovingDirection.y).normalized;
            // The pivot is the cube's bottom edge on the side it moves toward: half a unit ahead
            // of its center and half a unit down.
            m_MovingPivot = transform.position + 0.5f * dir - Vector3.up * 0.5f;
            // A horizontal axis perpendicular to the move; for dir (1, 0, 0) it is (0, 0, -1).
            m_MovingAxis = Vector3.Cross(-dir, Vector3.up);
        }
    }

    public void SetMeshRenderer(bool set)
    {
        if (m_MeshRenderer != null) {
            m_MeshRenderer.enabled = set;
        }
    }

    private void UpdateAnimation(float timeStep)
    {
        if (m_MovingStep < 1 &&
            m_MovingDirection != Vector2Int.zero) {

            // Update gradual rotation
            float scaledAmount = timeStep * m_Speed * m_SpeedScalar;
            float amountToRotate = 90f * scaledAmount;

            Debug.DrawLine(m_MovingPivot + m_MovingAxis * 0.5f, m_MovingPivot - m_MovingAxis * 0.5f);
            transform.RotateAround(m_MovingPivot, m_MovingAxis, amountToRotate);

            // With timeStep 0.02 and speed 3, each step turns 5.4 degrees and adds 0.06, so after
            // 17 steps the step is 1.02 at 91.8 degrees; the next call takes the else branch and
            // turns 90 * (1 - 1.02) = -1.8 degrees, landing on exactly 90.
            m_MovingStep += scaledAmount;
        }
        else {
            // Prompt rotation to get precise position/angle
            transform.RotateAround(m_MovingPivot, m_MovingAxis, 90f * (1f - m_MovingStep));

            // Update Position = the last step movement on the palyer's Identity on local grid/world
            PreLoadMovieManager.Arrive(Position, this);

            // Finish this move!
            m_MovingStep = 1;
            // A zero direction makes _Update skip the animation and lets Move accept the next
            // move.
            m_MovingDirection = Vector2Int.zero;
        }
    }
}

/*
 * Draws a master grid's capture progress as a line along the outline of the master and its slaves,
 * with a particle head at the line's tip. The outline corners are computed once, when the slaves
 * are set up. The master's charge events then drive a small state machine: a new charge moves the
 * head from the grid to the first corner, and progress changes extend the line edge by edge.
 * Completion, termination or game over fade the line upward until it is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MasterController))]
public class MasterAnimationController : GridComponent
{
    /// <summary>
    /// Seconds the head takes to travel from the grid's position to the line's tip after charging
    /// begins.
    /// </summary>
    private const float c_ShowingTime = 0.2f;
    private const float c_HidingTime = 0.25f;
    private const float c_FadingHeight = 0.5f;

    [SerializeField] private LineRenderer m_ProgressLineRenderer;

    [SerializeField] private ParticleSystem m_HeadIndicatorParticle;

    /// <summary>
    /// Outline corners in world space. setupSlaves appends the first corner again, so the list
    /// holds one point more than there are edges.
    /// </summary>
    private List<Vector3> m_Vertices = new List<Vector3>();

    public MasterController Master { get; private set; }

    private float m_ChargePerEdge;
    /// <summary>
    /// Number of edges, stored as a float so that progress times this value gives a fractional edge
    /// position.
    /// </summary>
    private float m_EdgeCount;
    /// <summary>
    /// Start vertex of the edge the tip is on; the Following state aims the head away from it.
    /// </summary>
    private int m_HeadAnchorVertexIndex;
    private Vector3 m_HeadIndicatorPosition;

    private Transform m_HeadIndicator;
    /// <summary>
    /// A new charge sets Showing, which becomes Following after c_ShowingTime. Completion or
    /// termination sets Hiding from any state, but game over does so only from Showing or
    /// Following. Hiding ends in Hidden after c_HidingTime.
    /// </summary>
    private AnimState m_AnimState;

    private enum AnimState
    {
        Hidden,
        Showing,
        Following,
        Hiding,
    }

    private float m_AnimTimer;

    protected override void onAwake()
    {
        Master = GetComponent<MasterController>();
        m_HeadIndicator = m_HeadIndicatorParticle.transform;
    }

    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnUpdate += onUpdate;
        gridBase.OnEndGameUpdate += onEndGameUpdate;
        gridBase.OnGameOver += handleOnGameOver;
        Master.OnSetupSlaves += setupSlaves;
        Master.OnChargeProgressChanged += handleOnChargeProgressChanged;
        Master.OnBeginCharge += handleOnBeginCharge;
        Master.OnTerminateCharge += handleOnTerminateCharge;
        Master.OnChargeComplete += handleOnChargeComplete;
    }

    private void onUpdate(float timeStep)
    {
        if (m_AnimState == AnimState.Showing)
        {
            m_AnimTimer += timeStep;
            var progress = Mathf.Clamp01(m_AnimTimer / c_ShowingTime);
            progress = EasingFunction.EaseOutSine(0f, 1, progress);

            var origin = Grid.transform.position;
            var destination = m_HeadIndicatorPosition;

            m_HeadIndicator.position = Vector3.Lerp(origin, destination, progress);

            if (m_AnimTimer > c_ShowingTime)
            {
                m_AnimState = AnimState.Following;
            }
        }
        else if (m_AnimState == AnimState.Following)
        {
            m_HeadIndicator.position = m_HeadIndicatorPosition;

            // Points the head along the edge it is travelling, from that edge's start vertex
            // toward the tip.
            var v = m_HeadIndicatorPosition - m_Vertices[m_HeadAnchorVertexIndex];
            var lookDir = Quaternion.LookRotation(v);

            m_HeadIndicator.rotation = lookDir;
        }
        else if (m_AnimState == AnimState.Hiding)
        {
            m_AnimTimer += timeStep;
            var progress = Mathf.Clamp01(m_AnimTimer / c_HidingTime);
            var yProgress = EasingFunction.EaseOutSine(0f, 1, progress);

            var color = Color.white;
            // Alpha falls linearly (0.5 at 0.125 seconds), while the height uses the eased
            // progress.
            color.a = 1 - progress;
            m_ProgressLineRenderer.material.color = color;

            for (int i = 0; i < m_ProgressLineRenderer.positionCount; i++)
            {
                var p = m_ProgressLineRenderer.GetPosition(i);
                // Each line point is lifted from the height of the vertex with the same index; the
                // modulo keeps that index inside the vertex list.
                p.y = yProgress * c_FadingHeight + m_Vertices[i % m_Vertices.Count].y;
                m_ProgressLineRenderer.SetPosition(i, p);
            }

            if (m_AnimTimer > c_HidingTime)
            {
                m_AnimState = AnimState.Hidden;
                m_ProgressLineRenderer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Runs the same fade as the Hiding branch of onUpdate, driven by the end-game update so that a
    /// fading line can finish; the head states are not advanced here.
    /// </summary>
    private void onEndGameUpdate(float timeStep)
    {
        if (m_AnimState == AnimState.Hiding)
        {
            m_AnimTimer += timeStep;
            var progress = Mathf.Clamp01(m_AnimTimer / c_HidingTime);
            var yProgress = EasingFunction.EaseOutSine(0f, 1, progress);

            var color = Color.white;
            color.a = 1 - progress;
            m_ProgressLineRenderer.material.color = color;

            for (int i = 0; i < m_ProgressLineRenderer.positionCount; i++)
            {
                var p = m_ProgressLineRenderer.GetPosition(i);
                p.y = yProgress * c_FadingHeight + m_Vertices[i % m_Vertices.Count].y;
                m_ProgressLineRenderer.SetPosition(i, p);
            }

            if (m_AnimTimer > c_HidingTime)
            {
                m_AnimState = AnimState.Hidden;
                m_ProgressLineRenderer.enabled = false;
            }
        }
    }

    private void setupSlaves(System.Collections.ObjectModel.ReadOnlyCollection<SlaveController> slaves)
    {
        m_Vertices = calculateVertices(Master, slaves);
        // Counted before the closing copy is added: a lone master gives four corners, four edges
        // and five list entries.
        m_EdgeCount = m_Vertices.Count;
        m_Vertices.Add(m_Vertices[0]);
        m_ChargePerEdge = Master.FullCharge / m_EdgeCount;
    }

    private void handleOnBeginCharge()
    {
        m_ProgressLineRenderer.material.color = Color.white;
        m_ProgressLineRenderer.enabled = true;
        // Both points start on the first corner, giving a zero-length line whose second point
        // becomes the moving tip.
        m_ProgressLineRenderer.positionCount = 2;
        m_ProgressLineRenderer.SetPosition(0, m_Vertices[0]);
        m_ProgressLineRenderer.SetPosition(1, m_Vertices[0]);

        m_HeadIndicatorParticle.Play();
        m_HeadAnchorVertexIndex = 0;
        m_HeadIndicatorPosition = m_Vertices[0];

        m_AnimState = AnimState.Showing;
        m_AnimTimer = 0;
    }

    private void handleOnTerminateCharge()
    {
        m_AnimState = AnimState.Hiding;
        m_AnimTimer = 0;

        m_HeadIndicatorParticle.Stop();
    }

    private void handleOnChargeProgressChanged(float prev, float curr)
    {
        if (Master.IsCharging)
        {
            AudioManager.Play3dSoundAtCamera("MasterGridProgress", c_ShowingTime + 1.2f * curr, true);
        }
        
        // Example with six edges, prev 0.3 and curr 0.45: prevIndex is 1, currIndex is 2, the
        // remaining progress is 0.7 and the anchor is 3. The line gets four points, and point 3
        // sits 70% of the way from vertex 2 to vertex 3.
        var prevIndex = Mathf.FloorToInt(prev * m_EdgeCount);

        var currIndex = Mathf.FloorToInt(curr * m_EdgeCount);
        var remainingProgress = curr * m_EdgeCount - currIndex;
        var anchorIndex = currIndex + 1;

        if (curr < 1)
        {
            m_ProgressLineRenderer.positionCount = currIndex + 2;

            // Points before prevIndex already hold their vertices from earlier calls. When
            // progress falls, prevIndex exceeds currIndex and this loop does nothing.
            for (int i = prevIndex; i <= currIndex; i++)
            {
                m_ProgressLineRenderer.SetPosition(i, m_Vertices[i]);
            }

            var anchorPos =
                Vector3.Lerp(m_Vertices[currIndex], m_Vertices[anchorIndex], remainingProgress);
            m_ProgressLineRenderer.SetPosition(anchorIndex, anchorPos);
            m_HeadIndicatorPosition = anchorPos;
        }
        else if (curr >= 1)
        {
            // At full progress the remaining vertices are written, up to the closing copy of the
            // first, and the head is parked on that closing corner.
            for (int i = prevIndex; i < m_Vertices.Count; i++)
            {
                m_ProgressLineRenderer.SetPosition(i, m_Vertices[i]);
            }

            m_HeadIndicatorPosition = m_Vertices[m_Vertices.Count - 1];
        }

        m_HeadAnchorVertexIndex = currIndex;
    }

    private void handleOnChargeComplete()
    {
        m_AnimState = AnimState.Hiding;
        m_AnimTimer = 0;
        m_HeadIndicatorParticle.Stop();
        AudioManager.Play3dSoundAtCamera("MasterGridTakeOver0", 1, false);
    }

    private void handleOnGameOver()
    {
        if (m_AnimState == AnimState.Following || m_AnimState == AnimState.Showing)
        {
            m_AnimState = AnimState.Hiding;
            m_AnimTimer = 0;
            m_HeadIndicatorParticle.Stop();
        }
    }

    private List<Vector3> calculateVertices(MasterController master,
        System.Collections.ObjectModel.ReadOnlyCollection<SlaveController> slaves)
    {
        /**
         * Algorithm:
         *      1. Calculate the largest and smallest bounds for x and z axis
         *      2. Create an array with the two bounds represent the first vertex
         *      3. Set up an array to count the num of vertices at each point, containing one entire horizontal and vertical strip
         *      4. Store the bound index in Vec2Int for easier comparison with local position (local pos as the index, bound as offset)
         *      5. Create an 2D Array stored whether there is a grid on that particular location
         *      6. Set up a rotating vector2 with an initial pointing up, and a vector route containing successive points
         *      7. Start from the bottom left vertex (bound), if the vertex meets the grid position on the same index, enter loop
         *          7.1. Add the current pos to route
         *          7.2. Check whether there are still route on the same path, if no, end the calculation
         *              7.2.1 If yes, get the num at that vertex and check to switch path (true North rotation depends on side)
         *      8. Apply mapping and grid world offset to route to get the final vertices
         */

        float worldOffset = MapManager.GetGridWorldOffset();

        // The bounds start at the master's grid coordinates and grow to cover every slave.
        int max_x, min_x, max_y, min_y;
        var pos = master.Grid.Position;
        max_x = min_x = pos.x;
        max_y = min_y = pos.y;

        // x and z are world axis here due to the rotating mapping
        var boundVertex = new Vector3(
            gameObject.transform.position.x - 0.5f * worldOffset,
            0.1f,
            gameObject.transform.position.z - 0.5f * worldOffset
        );

        // Whenever a new minimum is found, the matching world coordinate of boundVertex moves to
        // that grid's lower edge, half of worldOffset from its position. It therefore ends at the
        // lower-left corner of the bounding box.
        for (int i = 0; i < slaves.Count; i++)
        {
            var grid = slaves[i];
            var p = grid.Grid.Position;

            if (p.x > max_x)
            {
                max_x = p.x;
            }
            else if (p.x < min_x)
            {
                min_x = p.x;
                boundVertex.x = grid.gameObject.transform.position.x - 0.5f * worldOffset;
            }

            if (p.y > max_y)
            {
                max_y = p.y;
            }
            else if (p.y < min_y)
            {
                min_y = p.y;
                boundVertex.z = grid.gameObject.transform.position.z - 0.5f * worldOffset;
            }
        }

        var offset = new Vector2Int(min_x, min_y);
        // An n by m box of cells has n+1 by m+1 corners. After the loops below, each corner holds
        // the number of occupied cells that share it, from 0 to 4.
        var vertexCountArray = new int[max_x - min_x + 2, max_y - min_y + 2];
        var existingGridArray = new bool[max_x - min_x + 1, max_y - min_y + 1];

        for (int i = 0; i < existingGridArray.GetLength(0); ++i)
        {
            for (int j = 0; j < existingGridArray.GetLength(1); ++j)
            {
                existingGridArray[i, j] = false;
            }
        }

        pos = master.Grid.Position;
        pos.x -= offset.x;
        pos.y -= offset.y;
        existingGridArray[pos.x, pos.y] = true;
        vertexCountArray[pos.x, pos.y]++;
        vertexCountArray[pos.x + 1, pos.y]++;
        vertexCountArray[pos.x, pos.y + 1]++;
        vertexCountArray[pos.x + 1, pos.y + 1]++;

        for (int i = 0; i < slaves.Count; i++)
        {
            pos = slaves[i].Grid.Position;
            pos.x -= offset.x;
            pos.y -= offset.y;
            existingGridArray[pos.x, pos.y] = true;
            vertexCountArray[pos.x, pos.y]++;
            vertexCountArray[pos.x + 1, pos.y]++;
            vertexCountArray[pos.x, pos.y + 1]++;
            vertexCountArray[pos.x + 1, pos.y + 1]++;
        }

        // Where two cells touch only at a corner, that corner counts 2 and would read as a
        // straight edge; these checks force it to 1 so that the walk turns there. For the cell at
        // (i, j), the first check covers a cell down and to the right and the second a cell up and
        // to the right, each with the other two neighbours empty.
        for (int i = 0; i < existingGridArray.GetLength(0) - 1; ++i)
        {
            for (int j = 0; j < existingGridArray.GetLength(1); ++j)
            {
                if (!existingGridArray[i + 1, j])
                {
                    if (j != 0 && existingGridArray[i + 1, j - 1] && !existingGridArray[i, j - 1])
                    {
                        vertexCountArray[i + 1, j] = 1;
                    }

                    if (j != existingGridArray.GetLength(1) - 1 && existingGridArray[i + 1, j + 1] &&
                        !existingGridArray[i, j + 1])
                    {
                        vertexCountArray[i + 1, j + 1] = 1;
                    }
                }
            }
        }

        var start = new Vector2Int(0, 0);
        // Column 0 holds the leftmost cells, so the lower-left corner of the lowest cell there is
        // the first corner with count 1, and the walk starts from it.
        for (int i = 0; i < vertexCountArray.GetLength(1); ++i)
        {
            if (vertexCountArray[0, i] == 1)
            {
                start.y = i;
                break;
            }
        }

        // The walk starts heading up the left side. A count of 1 turns it clockwise, 2 keeps it
        // straight and 3 turns it anticlockwise, so it traces the outline clockwise with x to the
        // right and y up.
        var rotVec = new Vector2Int(0, 1);
        var currentVertex = new List<Vector2Int>();
        currentVertex.Add(start);

        while (true)
        {
            var nextVertex = currentVertex[currentVertex.Count - 1] + rotVec;

            if (nextVertex == start)
            {
                break;
            }

            currentVertex.Add(nextVertex);

            // For a lone master, all four corners count 1: from (0,0) heading up, the walk turns
            // at (0,1), (1,1) and (1,0), then stops back at (0,0). Two cells side by side also
            // stop at their shared corners (count 2), so every edge is one cell side long.
            switch (vertexCountArray[nextVertex.x, nextVertex.y])
            {
                case 1:
                    // rotate to east by 90 degree
                    var temp = rotVec.x;
                    rotVec.x = rotVec.y;
                    rotVec.y = -temp;
                    break;
                case 2:
                    // keep on the way
                    break;
                case 3:
                    // rotate to west by 90 degree
                    var temp2 = rotVec.x;
                    rotVec.x = -rotVec.y;
                    rotVec.y = temp2;
                    break;
                default:
                    Debug.Log("bug in route calculation");
                    break;
            }
        }

        var vertices = new List<Vector3>();

        for (int i = 0; i < currentVertex.Count; ++i)
        {
            // Route x maps to world x and route y to world z, scaled by worldOffset and shifted
            // from the lower-left corner; the height comes from boundVertex.
            vertices.Add(new Vector3(currentVertex[i].x, 0, currentVertex[i].y) * worldOffset + boundVertex);
        }

        return vertices;
    }
}

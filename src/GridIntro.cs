/*
 * Animates the board's grids from their starting height to y = 0 in waves spreading out from the
 * middle. Init gives each cell a delay based on its Manhattan distance to the centre and records
 * the first grid's height as the common start. Each _Update advances a shared clock scaled by
 * m_Speed and moves every cell whose delay has passed along a sine ease-out curve. When every cell
 * has finished, all are snapped to y = 0 and IsComplete is set. Grids are read with index i *
 * ySize + j, so the list must follow that layout.
 */
using System.Collections.ObjectModel;
using UnityEngine;

public class GridIntro : MonoBehaviour
{
    [SerializeField]
    private float m_Speed = 3.0f;

    private ReadOnlyCollection<GridBase> grids;

    [SerializeField]
    private float finalHeight;
    [SerializeField]
    private PlayerManager pm;

    private int xSize;
    private int ySize;

    private float timeCounter;
    private bool nowFunc = false;

    private float startY;

    private bool[] visited;
    private int visitCount;

    /// <summary>
    /// This is the length of one cell's move in clock units. The clock grows by m_Speed per second,
    /// so at the default 3 each cell moves for one second.
    /// </summary>
    private float upTime = 3.0f;

    public bool IsComplete = false;

    /// <summary>
    /// Start delay for each cell in clock units, indexed [x, y].
    /// </summary>
    public float[,] delay;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Init(ReadOnlyCollection<GridBase> grids, int xsize, int ysize)
    {
        xSize = xsize;
        ySize = ysize;

        int xR;
        int yR;
        // For an even size the range is widened by one to get an exact centre index, which the
        // loops skip, so the two middle rows get equal distance. For example, xSize 4 gives xR 5
        // and centre 2; i = 0, 1, 3 and 4 map to cells 0 to 3 with distances 2, 1, 1 and 2.
        if (xSize % 2 == 0)
        {
            xR = xSize + 1;
        }
        else
        {
            xR = xSize;
        }
        if (ySize % 2 == 0)
        {
            yR = ySize + 1;
        }
        else
        {
            yR = ySize;
        }

        delay = new float[xSize, ySize];

        for (int i = 0; i < xR; i++)
        {
            if (xSize % 2 == 0 && i == xR / 2) continue;
            int i1;
            if (xSize % 2 == 0)
            {
                i1 = i > xR / 2 ? i - 1 : i;
            }
            else i1 = i;
            for (int j = 0; j < yR; j++)
            {
                if (ySize % 2 == 0 && j == yR / 2) continue;
                int j1;
                if (ySize % 2 == 0)
                {
                    j1 = j > yR / 2 ? j - 1 : j;
                }
                else j1 = j;
                delay[i1, j1] = calcDelay(Mathf.Abs(i - xR / 2), Mathf.Abs(j - yR / 2));
            }
        }
        nowFunc = true;

        // Every cell uses the first grid's height as its start.
        startY = grids[0].transform.position.y;

        visited = new bool[xSize * ySize];

        this.grids = grids;
    }

    private float calcDelay(int deltaX, int deltaY)
    {
        // Delay grows linearly with distance, divided by a fifth of the board's width plus height.
        // On a 4x4 board the divisor is 1.6: a corner at distance 4 gets 4/1.6*0.5+1 = 2.25, and a
        // cell next to the centre at distance 2 gets 1.625.
        return (deltaX + deltaY) / ((xSize + ySize) / 5.0f) * 0.5f + 1f;
    }

    public void _Update(float timeElapse)
    {
        if (nowFunc)
        {
            timeCounter += timeElapse * m_Speed;
            for (int i = 0; i < xSize; i++)
            {
                for (int j = 0; j < ySize; j++)
                {
                    if (visited[i * ySize + j]) continue;
                    if (timeCounter > delay[i, j])
                    {
                        float offset = timeCounter - delay[i, j];
                        float height = offset / upTime;
                        // Progress runs from 0 to 1, and the sine makes z move fast at first, then
                        // ease into startY*(1-1) = 0. A step that pushes progress past 1 can leave
                        // z slightly off 0; the final snap below puts it back at 0.
                        float z = startY * (1.0f - Mathf.Sin(height * 3.14159f / 2.0f));
                        grids[i * ySize + j].transform.position = new Vector3(grids[i * ySize + j].transform.position.x,
                            z,
                            grids[i * ySize + j].transform.position.z);
                        if (height >= 1.0f)
                        {
                            visited[i * ySize + j] = true;
                            visitCount++;
                        }
                    }
                }
            }
        }
        // Once all cells are done, every grid is set exactly to y = 0.
        if (visitCount >= xSize * ySize)
        {
            nowFunc = false;
            IsComplete = true;
            for (int i = 0; i < xSize; i++)
            {
                for (int j = 0; j < ySize; j++)
                {
                    grids[i * ySize + j].transform.position = new Vector3(grids[i * ySize + j].transform.position.x,
                            0f,
                            grids[i * ySize + j].transform.position.z);
                }
            }
        }
    }
}

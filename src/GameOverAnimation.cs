/*
 * Runs the game-over sequence in three phases, stepped by _Update. Init first takes the players,
 * the top scorers and the grids. During a warm-up of safeTime seconds, _Update keeps players and
 * grids updating, finds the grid under each winner, and attaches the other players to the grids
 * they stand on so they move with them. After that, each winner cube rises, spins, and slams down.
 * Once gridStart is set, every other grid rises and falls in a ripple that starts at the winners'
 * grids. isComplete, canZoomCamera and IsCubeHitFloor let outside code follow the progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameOverAnimation : MonoBehaviour {
    private List<PlayerController> players = new List<PlayerController>();
    private List<PlayerController> winners = new List<PlayerController>();

    /// <summary>
    /// These are phase durations in seconds. A cube rises for 1.5 s, hovers for 1 s and drops in
    /// 0.1 s. A grid rises for 0.6 s and then falls for 2 s.
    /// </summary>
    private float CUBE_GO_HIGH_TIME = 1.5f;
    private float CUBE_STAY_HIGH_TIME = 1f;
    private float CUBE_GO_DOWN_TIME = 0.1f;
    private float GRID_GO_HIGH_TIME = 0.6f;
    private float GRID_GO_DOWN_TIME = 2f;

    /// <summary>
    /// The cube rises 7 units and spins at up to 2000 degrees per second, then at 100 after
    /// landing. Grids rise 5 units. Gravity scales the grid fall curve.
    /// </summary>
    private float cubeHeight = 7.0f;
    private float endRotateSpeed = 100f;
    private float maxRotateSped = 2000f;
    private float safeTime = 1.5f;
    private float Gravity = 25f;
    private float gridHeight = 5f;

    /// <summary>
    /// isComplete is set once every grid except the winners' grids has finished falling.
    /// canZoomCamera is set once an eighth of the grids have.
    /// </summary>
    public bool isComplete;
    public bool canZoomCamera = false;
    private bool isInit = false;
    /// <summary>
    /// timeCounter measures only the warm-up. The per-cube and per-grid counters are reset at each
    /// state change.
    /// </summary>
    private float timeCounter = 0.0f;
    private float[] cubeTimeCounter;
    private float[] gridTimeCounter;

    public enum CubeState : int {
        READY = 0,
        GO_HIGH,
        STAY_HIGH,
        GO_DOWN,
        END
    };

    public enum GridState : int {
        READY = 0,
        GO_HIGH,
        STAY_HIGH,
        GO_DOWN,
        END
    };

    private PlayerManager playerManager;

    /// <summary>
    /// The grid index i * gridY + j identifies the grid at column i and row j. This is the layout
    /// that SetDelay assumes.
    /// </summary>
    private System.Collections.ObjectModel.ReadOnlyCollection<GridBase> grids;
    private float[,] tempDelay;
    /// <summary>
    /// This is the delay in seconds before each grid starts rising, filled in by SetDelay at the
    /// end of the warm-up.
    /// </summary>
    private float[] delay;
    private CubeState[] cubeState;
    private GridState[] gridState;

    private int numPlayer;
    private int numWinner;
    private int numGrid;

    private int gridX;
    private int gridY;
    private int completeCount;

    private float GRID_STAY_HIGH_TIME;

    /// <summary>
    /// cubeOriHeight is taken from the first winner and used as the rest height for every winner
    /// cube.
    /// </summary>
    private Vector3 cubeOriPos;
    private Vector3 cubeHighPos;
    private float cubeOriHeight;
    private float rotateSpeed = 0.0f;

    /// <summary>
    /// These are Euler angles saved before the rise and at the start of the drop. The drop
    /// interpolates between them, so the cube lands facing as it started.
    /// </summary>
    private Vector3[] cubeFinalRotate;
    private Vector3[] cubeInitRotate;

    /// <summary>
    /// The rest and raised position of each grid are saved at the end of the warm-up. The raised
    /// position is gridHeight above the rest position.
    /// </summary>
    private Vector3[] gridEndPos;
    private Vector3[] gridOriPos;
    private Vector3[] gridHighPos;

    /// <summary>
    /// gridStart lets the grid ripple run once the first cube begins dropping. hasHitFloor is set
    /// near the end of the drop, and endCount counts the cubes that have landed.
    /// </summary>
    private bool gridStart;
    private bool hasHitFloor;
    private bool[] cubeEnd;
    private bool parentIsSet = false;
    private int endCount = 0;

    /// <summary>
    /// This holds the index of the grid under each winner. It is found during the warm-up by
    /// matching x and z positions within 0.1.
    /// </summary>
    private int[] winGrid;

    private CameraAdapter cameraAdapter;

    [SerializeField] private ShakeCamera cameraShaker;

    /// <summary>
    /// Expects at least one winner, because the rest height is read from winners[0]. Items are
    /// detached from every grid before the grids move.
    /// </summary>
    public void Init(PlayerManager pm, float[,] offset, CameraAdapter ca) {
        cameraAdapter = ca;

        playerManager = pm;
        players       = MapManager.GetPlayers();
        winners       = playerManager.GetHighestScorePlayers();

        numPlayer = players.Count;
        numWinner = winners.Count;
        grids     = MapManager.Instance.Grids;
        timeCounter = 0.0f;

        tempDelay = offset;
        winGrid = new int[numWinner];

        numGrid = grids.Count;
        gridX   = MapManager.GetMapX();
        gridY   = MapManager.GetMapY();
        delay   = new float[numGrid];
        // Every delay starts at a large value, so the first real distance that SetDelay computes
        // always replaces it.
        for (int i = 0; i < numGrid; i++) {
            delay[i] = 999999.0f;
        }
        gridState = new GridState[numGrid];
        cubeState = new CubeState[numWinner];
        for (int i = 0; i < numGrid; i++) {
            gridState[i] = GridState.READY;
        }

        for (int i = 0; i < numWinner; i++) {
            cubeState[i] = CubeState.READY;
        }

        gridEndPos = new Vector3[numGrid];
        for (int i = 0; i < numGrid; i++) {
            gridEndPos[i] = grids[i].Child.transform.position;
            if (grids[i].ItemHolder) {
                grids[i].ItemHolder.DetachItem();
            }
        }

        cubeTimeCounter = new float[numWinner];
        gridTimeCounter = new float[numGrid];

        cubeFinalRotate = new Vector3[numWinner];
        cubeInitRotate = new Vector3[numWinner];
        cubeOriHeight = winners[0].transform.position.y;

        cubeEnd = new bool[numWinner];
    }

    /// <summary>
    /// For each grid, takes the smallest delay to any winner. It then subtracts the overall
    /// minimum, so the winners' own grids start at 0 and the others follow by distance.
    /// </summary>
    private void SetDelay() {
        float minDelay;
        for (int u = 0; u < numWinner; u++) {
            // This turns a winner's grid index back into a column and a row. For example, with
            // gridY = 10, index 37 gives column 3 and row 7.
            int x = winGrid[u] / gridY;
            int y = winGrid[u] % gridY;
            for (int i = 0; i < gridX; i++) {
                for (int j = 0; j < gridY; j++) {
                    float d = calcDelay(Mathf.Abs(i - x), Mathf.Abs(j - y));
                    if (d < delay[i * gridY + j]) {
                        delay[i * gridY + j] = d;
                    }
                }
            }
        }
        minDelay = 99999f;
        for (int i = 0; i < numGrid; i++) {
            if (delay[i] < minDelay) {
                minDelay = delay[i];
            }
        }
        //set the time of the winner cube drop to delay 0;
        for (int i = 0; i < numGrid; i++) {
            delay[i] -= minDelay;
        }
    }

    /// <summary>
    /// The delay grows linearly with the Manhattan distance, scaled by the map size. On a 10 by 10
    /// map the divisor is 4, so a distance of 8 gives 8 / 4 * 0.5 + 1 = 2.0. The winner's own grid
    /// gets 1.0, which SetDelay then shifts to 0.
    /// </summary>
    private float calcDelay(int deltaX, int deltaY) {
        return (deltaX + deltaY) / ((gridX + gridY) / 5.0f) * 0.5f + 1.0f;
    }

    /// <summary>
    /// Advances the whole sequence by timeStep. The warm-up branch runs until safeTime has passed,
    /// and the animation branch runs after that.
    /// </summary>
    public void _Update(float timeStep) {
        float fNumGrid = (float) numGrid;
        // Completion means every grid counted as finished. Winner grids are hidden and never reach
        // END, so they are left out of the count needed for completion.
        if (!isComplete && completeCount >= fNumGrid - numWinner) {
            Debug.Log("complete!!!");
            isComplete = true;
        }

        // On a 100-grid map, zooming is allowed once 13 grids have finished, because that is the
        // first count of at least 12.5.
        if (!canZoomCamera && completeCount >= fNumGrid / 8.0f) {
            canZoomCamera = true;
        }

        if (!isInit) {
            timeCounter += timeStep;
            for (int j = 0; j < numPlayer; j++) {
                players[j]._Update(timeStep);
            }
            for (int i = 0; i < numGrid; i++) {
                // Grids with no occupier are updated here, and the winners' grids are updated
                // after this loop. Other occupied grids are not updated during the warm-up.
                if (grids[i].PlayerOccupier == -1) {
                    grids[i]._Update(timeStep);
                }

                for (int j = 0; j < numWinner; j++) {
                    if ((Mathf.Abs(grids[i].transform.position.x - winners[j].transform.position.x) <= 0.1f) &&
                        (Mathf.Abs(grids[i].transform.position.z - winners[j].transform.position.z) <= 0.1f)) {
                        winGrid[j] = i;
                    }
                }

                // Only player identities 0 through 3 are checked. Each player who is not a winner
                // and stands within 0.1 of this grid in x and z is parented to it, so the player
                // rises and falls with it.
                for (int k = 0; k < 4; k++) {
                    bool isWin = false;
                    for (int t = 0; t < numWinner; t++) {
                        if (winners[t].Identity == k) {
                            isWin = true;
                        }
                    }
                    if (!isWin) {
                        for (int j = 0; j < numPlayer; j++) {
                            if (players[j].Identity == k) {
                                if ((Mathf.Abs(grids[i].transform.position.x - players[j].transform.position.x) <= 0.1f) &&
                                    (Mathf.Abs(grids[i].transform.position.z - players[j].transform.position.z) <= 0.1f)) {
                                    players[j].transform.parent = grids[i].gameObject.transform;
                                }
                            }
                        }
                    }
                    parentIsSet = true;
                }
            }

            for (int i = 0; i < numGrid; i++) {
                for (int j = 0; j < numWinner; j++) {
                    if (winGrid[j] == i) {
                        grids[i]._Update(timeStep);
                    }
                }
            }

            // When the warm-up ends, the delays are computed and the grid positions are saved. The
            // grids' positions at this moment become their rest positions.
            if (timeCounter >= safeTime) {
                isInit = true;
                SetDelay();
                gridOriPos = new Vector3[numGrid];
                gridHighPos = new Vector3[numGrid];
                for (int i = 0; i < numGrid; i++) {
                    gridOriPos[i] = grids[i].transform.position;
                    gridHighPos[i] = new Vector3(grids[i].transform.position.x,
                        grids[i].transform.position.y + gridHeight,
                        grids[i].transform.position.z);
                }
            }
        }
        else {
            for (int i = 0; i < numWinner; i++) {
                cubeTimeCounter[i] += timeStep;
                // The first animation frame only records the starting rotation and resets the
                // counter, and the rise begins on the next frame.
                if (cubeState[i] == CubeState.READY) {
                    cubeInitRotate[i] = winners[i].transform.rotation.eulerAngles;
                    cubeTimeCounter[i] = 0.0f;
                    cubeState[i] = CubeState.GO_HIGH;
                }
                else if (cubeState[i] == CubeState.GO_HIGH) {
                    // The rise eases in along a cubic curve. For example, halfway through the time
                    // the cube is 0.125 * 7 = 0.875 units up.
                    float progress = cubeTimeCounter[i] / CUBE_GO_HIGH_TIME;
                    float pos = Curve(progress) * cubeHeight;
                    winners[i].transform.position = new Vector3(winners[i].transform.position.x,
                        (cubeOriHeight + pos), winners[i].transform.position.z);
                    // The spin speed ramps from 0 to 1000 degrees per second during the rise.
                    // During the hover it ramps from 1000 to 2000.
                    rotateSpeed = (cubeTimeCounter[i] / CUBE_GO_HIGH_TIME) * maxRotateSped * 0.5f;
                    winners[i].transform.Rotate(Vector3.up, timeStep * rotateSpeed, Space.Self);
                    if (progress >= 1.0f) {
                        cubeTimeCounter[i] = 0.0f;
                        cubeState[i] = CubeState.STAY_HIGH;
                    }
                }
                else if (cubeState[i] == CubeState.STAY_HIGH) {
                    float stayRatio = cubeTimeCounter[i] / CUBE_STAY_HIGH_TIME;
                    rotateSpeed = ((cubeTimeCounter[i] / CUBE_STAY_HIGH_TIME) * (maxRotateSped * 0.5f)) + (0.5f * maxRotateSped);
                    winners[i].transform.Rotate(Vector3.up, timeStep * rotateSpeed, Space.Self);
                    if (stayRatio >= 1.0f) {
                        cubeTimeCounter[i] = 0.0f;
                        cubeState[i] = CubeState.GO_DOWN;
                        cubeFinalRotate[i] = winners[i].transform.rotation.eulerAngles;
                    }
                }
                else if (cubeState[i] == CubeState.GO_DOWN) {
                    float progress = cubeTimeCounter[i] / CUBE_GO_DOWN_TIME;
                    // The drop is linear and takes 0.1 s. At progress 0.5 the cube is 3.5 units
                    // above its rest height.
                    float pos = (1.0f - progress) * cubeHeight;
                    winners[i].transform.position = new Vector3(winners[i].transform.position.x,
                        (cubeOriHeight + pos), winners[i].transform.position.z);
                    rotateSpeed = ((1.0f - progress) * maxRotateSped);
                    winners[i].transform.rotation = Quaternion.Euler(Vector3.Lerp(cubeFinalRotate[i], cubeInitRotate[i], progress));
                    gridStart = true;
                    if (progress >= 0.05f) {
                        gridStart = true;
                    }

                    // The smash sound plays and hasHitFloor is set on every frame from 90 percent
                    // of the drop onward.
                    if (progress >= 0.9f) {    
                        AudioManager.Play3dSoundAtCamera("Smash", 1, true);
                        hasHitFloor = true;
                    }

                    // On landing the camera shakes, the cube snaps to its exact rest height, and
                    // it then spins slowly at endRotateSpeed.
                    if (progress >= 1.0f) {
                        cameraShaker.Shake(0.5f, 0.3f);
                        rotateSpeed = endRotateSpeed;
                        cubeTimeCounter[i] = 0.0f;
                        winners[i].transform.position = new Vector3(winners[i].transform.position.x, cubeOriHeight,
                            winners[i].transform.position.z);
                        cubeState[i] = CubeState.END;
                        endCount++;
                        if (endCount >= numWinner) {
                            gridStart = true;
                        }
                    }
                }
                else if (cubeState[i] == CubeState.END) {
                    winners[i].transform.Rotate(Vector3.up, timeStep * rotateSpeed, Space.Self);
                }
            }
            if (gridStart) {
                bool find;
                for (int i = 0; i < numGrid; i++) {
                    find = false;
                    for (int j = 0; j < numWinner; j++) {
                        // Winner grids are hidden and skipped, so they never reach END and are
                        // left out of completeCount.
                        if (i == winGrid[j]) {
                            grids[i].gameObject.SetActive(false);
                            find = true;
                        }
                    }
                    if (!find) {
                        gridTimeCounter[i] += timeStep;
                        // Like the cubes, a grid spends one frame moving from READY to GO_HIGH
                        // before its counter starts.
                        if (gridState[i] == GridState.READY) {
                            gridTimeCounter[i] = 0.0f;
                            gridState[i] = GridState.GO_HIGH;
                        }
                        else if (gridState[i] == GridState.GO_HIGH) {
                            // A grid waits until its counter passes its delay, so the rise spreads
                            // out from the winners in order of distance.
                            if (gridTimeCounter[i] >= delay[i]) {
                                float progress = (gridTimeCounter[i] - delay[i]) / GRID_GO_HIGH_TIME;
                                // Vector3.Lerp clamps its factor, so any overshoot past progress 1
                                // on the last frame keeps the grid at its raised position.
                                grids[i].transform.position = Vector3.Lerp(gridOriPos[i], gridHighPos[i],
                                    InvCurve(progress));
                                if (gridTimeCounter[i] - delay[i] >= GRID_GO_HIGH_TIME) {
                                    gridState[i] = GridState.GO_DOWN;
                                    gridTimeCounter[i] = 0.0f;
                                }
                            }
                        }
                        else if (gridState[i] == GridState.GO_DOWN) {
                            // The fall grows with the cube of the time since the peak: 12.5 units
                            // after 1 s and 100 units after 2 s, when the grid is marked END and
                            // counted.
                            float fall = 0.5f * Gravity * Mathf.Pow(gridTimeCounter[i], 3);
                            grids[i].transform.position = new Vector3(grids[i].transform.position.x,
                                gridHighPos[i].y - fall,
                                grids[i].transform.position.z);
                            if (gridTimeCounter[i] >= GRID_GO_DOWN_TIME) {
                                gridState[i] = GridState.END;
                                completeCount++;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// This cubic ease-in maps 0.5 to 0.125.
    /// </summary>
    private float Curve(float ratio) {
        return Mathf.Pow(ratio, 3);
    }

    /// <summary>
    /// This cubic ease-out maps 0.5 to 0.875, so a grid rises fast and then slows.
    /// </summary>
    private float InvCurve(float ratio) {
        return (1.0f - Mathf.Pow(1.0f - ratio, 3));
    }

    /// <summary>
    /// Only the first winner's state is reported. All winner cubes start on the same frame and use
    /// the same timings.
    /// </summary>
    public CubeState GetCubeState() {
        return cubeState[0];
    }

    public bool IsCubeHitFloor() {
        return hasHitFloor;
    }
}

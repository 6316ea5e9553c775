/*
 * Builds a random level from a seed and a table of per-type grid probabilities. Generate turns
 * each weight into a cell count, shuffles all cell indices, and places master grids with connected
 * slave groups. Other types are then dealt out along the shuffled order, and basic fills the rest.
 * A cleanup pass follows, and MapParser derives spawn, teleport and master-slave data. The table
 * is static and is built on first use from GridTypeManager's defaults, so changes made through
 * ChangeProbability carry over to every later Generate.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapGenerator
{
    /// <summary>
    /// Maps grid type name to weight; the "slave" entry is read as slaves per master rather than as
    /// a share of the map.
    /// </summary>
    private static Dictionary<string, int> m_GridProbTable;
    public static Dictionary<string, int> GridProbTable
    {
        get
        {
            // Lazy build on first read; assigning through the setter skips this and replaces the
            // table outright.
            if (m_GridProbTable == null)
            {
                Init();
            }
            return m_GridProbTable;
        }
        set
        {
            m_GridProbTable = value;
        }
    }

    private static void Init()
    {
        GridTypeTable gtypeTable = GridTypeManager.GridTable;
        m_GridProbTable = new Dictionary<string, int>();

        for (int i = 0; i < gtypeTable.Table.Count; i++)
        {
            // Dictionary.Add throws if two grid types share a name.
            m_GridProbTable.Add(gtypeTable.Table[i].Name, gtypeTable.Table[i].DefaultProbability);
        }
    }

    // this change the value of given key
    // if slave or master is changed, please also change the shared value of the other
    public static void ChangeProbability(string name, int value)
    {
        // Goes through the property, so a first call builds the table first; an unknown name adds
        // a new entry, which Generate then counts in the probability sum.
        GridProbTable[name] = value;
    }

    public static void Generate(ref Level lvl)
    {
        Debug.Log("Generate Level with Seed - " + lvl.RandomSeed);
        lvl.LevelName = LocalizationManager.GetText("RandomLevelName") + " " + lvl.RandomSeed;

        // Seeding Unity's global generator makes every later Random call here follow from the
        // seed, so one seed with an unchanged table yields the same map.
        Random.InitState(lvl.RandomSeed);

        int selectableRule = PlayerPrefs.GetInt("SelectableRule", 0);
        // A set bit turns a rule off: bit 0x0002 disables monopoly spacing, bit 0x0001 disables
        // the collapse cleanup.
        bool enableMonopoly = (selectableRule & 0x0002) == 0;
        bool enableCollapse = (selectableRule & 0x0001) == 0;

        int xLen = lvl.SizeX;
        int yLen = lvl.SizeY;

        int total = xLen * yLen;

        lvl.Grids = new GridData[total];
        bool[] isFilled = new bool[total];

        int probabilitySum = 0;

        // Slave is left out of the sum because its count is derived from the master count, not
        // from a share of the map.
        foreach (KeyValuePair<string, int> kv in GridProbTable)
        {
            if (kv.Key != "slave")
            {
                probabilitySum += kv.Value;
            }
        }

        Dictionary<string, int> occupations = new Dictionary<string, int>();

        int empty = total;

        // Turns each weight into a cell count. For example, with 100 cells, a sum of 50 and a
        // weight of 10 jittered to 8, the count is 100*8/50 = 16.
        foreach (KeyValuePair<string, int> kv in GridProbTable)
        {
            int occPerc = 0;

            if (kv.Key == "slave")
            {
                continue;
            }

            if (kv.Value != 0)
            {
                // Random.Range(0, 10) gives 0..9, so the jitter is (-5..4)/2 with integer
                // truncation, i.e. -2..2; a weight of 0 gets no jitter and stays at 0 cells.
                occPerc = kv.Value + ((Random.Range(0, 10) - 5) / 2);
            }

            int gridCount = total * occPerc / probabilitySum;


            // A single portal is raised to two, giving it a partner.
            if (kv.Key == "teleport" && gridCount == 1)
            {
                gridCount = 2;
            }

            if (kv.Key == "spawn" && gridCount < 4) 
            {
                gridCount = 4;
            }

            // Slave gets its own entry here, added while handling master, since the loop skips the
            // slave key.
            occupations.Add(kv.Key, gridCount);

            if (kv.Key == "master")
            {
                // Example: a slave value of 3 and 5 masters reserve 15 slave cells, and both
                // counts come out of empty.
                int sc = GridProbTable["slave"] * occupations["master"];
                occupations.Add("slave", sc);
                gridCount += sc; // since slave is independent from master. we do not change number of master
            }

            empty -= gridCount;
        }

        if (empty > 0)
        {
            // Leftover cells go to basic; a negative remainder is not taken back here, and the
            // fill cap further down stops placement once every cell is used.
            occupations["basic"]+= empty;
        }

        List<int> randomGridSeq = new List<int>();

        for (int i = 0; i < total; i++)
        {
            randomGridSeq.Add(i);
        }

        // Swaps each position with a random one, giving a random permutation of cell indices that
        // all later placement walks through.
        for (int i = 0; i < total; i++)
        {
            int swap = Random.Range(0, total);

            if (swap != i)
            {
                int tmp = randomGridSeq[i];
                randomGridSeq[i] = randomGridSeq[swap];
                randomGridSeq[swap] = tmp;
            }
        }

        Vector2Int[] dirs = new Vector2Int[4];
        dirs[0] = new Vector2Int(0, 1);                             // up
        dirs[1] = new Vector2Int(0, -1);                            // down
        dirs[2] = new Vector2Int(1, 0);                             // right
        dirs[3] = new Vector2Int(-1, 0);                            // left

        // Cursor into randomGridSeq that keeps moving across master placements, wrapping around at
        // total.
        int recStart = -1;
        int totalFillCount = 0;

        // Places one master per pass and grows its slave group, until the master budget is spent
        // or no eligible cell is found.
        while (occupations["master"] > 0)
        {
            int guard = 0;
            bool isEligible = true;
            bool giveUp = false;

            while (true)
            {
                isEligible = true;

                recStart = (recStart + 1) % total;

                // Cells are stored column by column: index = x*yLen + y, so with yLen 5 index 12
                // is x 2, y 2.
                int xPos = randomGridSeq[recStart] / yLen;
                int yPos = randomGridSeq[recStart] % yLen;

                if (isFilled[randomGridSeq[recStart]])
                {
                    isEligible = false;

                    guard++;

                    if (guard == total)
                    {
                        Debug.Log("no more space, give up master slave pairs");
                        giveUp = true;
                        break;
                    }

                    continue;
                }

                // Counts directions in which a slave could not start: out of bounds, or, with
                // monopoly on, next to an existing master or slave.
                int notOKround = 0;

                for (int i = 0; i < 4; i++)
                {
                    int index = (xPos + dirs[i].x) * yLen + (yPos + dirs[i].y);

                    if (xPos + dirs[i].x < 0 || xPos + dirs[i].x >= xLen || yPos + dirs[i].y < 0 || yPos + dirs[i].y >= yLen)
                    {
                        notOKround++;

                        continue;
                    }
                    else if (isFilled[index])
                    {
                        // Any filled neighbour rules the cell out, keeping masters from touching
                        // other filled cells.
                        isEligible = false;
                        continue;
                    }

                    bool flank = true;

                    // Looks at the neighbours of this neighbour, skipping the candidate cell
                    // itself, for existing master or slave cells.
                    for (int j = 0; j < 4; j++)
                    {
                        int rx = xPos + dirs[i].x + dirs[j].x;
                        int ry = yPos + dirs[i].y + dirs[j].y;
                        int flankIndex = rx * yLen + ry;

                        if (rx < 0 || rx >= xLen || ry < 0 || ry >= yLen || randomGridSeq[recStart] == flankIndex)
                        {
                            continue;
                        }

                        if (enableMonopoly)
                        {
                            if (isFilled[flankIndex])
                            {
                                if (lvl.Grids[flankIndex].TypeName == "master" || lvl.Grids[flankIndex].TypeName == "slave")
                                {
                                    flank = false;
                                }
                            }
                        }
                    }

                    if (!flank)
                    {
                        notOKround++;
                    }
                }

                // All four directions blocked means the master could not grow any slave.
                if (notOKround == 4)
                {
                    isEligible = false;
                }

                guard++;

                // guard counts every cell looked at in this pass; after total looks the cursor has
                // been round the whole map once, so the remaining masters are dropped.
                if (guard == total)
                {
                    Debug.Log("no more space, give up master slave pairs");
                    giveUp = true;
                    break;
                }

                if (isEligible)
                {
                    break;
                }
            }

            if (giveUp)
            {
                break;
            }

            lvl.Grids[randomGridSeq[recStart]] = GridData.GetGridData("master");
            isFilled[randomGridSeq[recStart]] = true;
            occupations["master"]--;

            totalFillCount++;

            // Group size is the slave value times 0.5..1.5, truncated; e.g. 3 * 1.2 = 3.6 gives 3.
            // It is then capped by the remaining slave budget and kept at least 1.
            int sn = (int)(GridProbTable["slave"] * Random.Range(0.5f, 1.5f));

            if (occupations["slave"] < sn)
            {
                sn = occupations["slave"];
            }

            if (sn < 1)
            {
                sn = 1;
            }

            int xCenter = randomGridSeq[recStart] / yLen;
            int yCenter = randomGridSeq[recStart] % yLen;

            List<Vector2Int> slaveList = new List<Vector2Int>();
            // slaveList holds the whole group for the adjacency check; tailList is the frontier of
            // cells that may still grow.
            List<Vector2Int> tailList = new List<Vector2Int>();

            slaveList.Add(new Vector2Int(xCenter, yCenter));
            tailList.Add(new Vector2Int(xCenter, yCenter));

            // i only advances when a slave is placed; the loop also ends once the frontier is
            // empty.
            for (int i = 0; i < sn; )
            {
                if (tailList.Count == 0)
                {
                    break;
                }

                int idx = Random.Range(0, tailList.Count);
                int firstT = Random.Range(0, 4);

                bool add = false;
                for (int j = 0; j < 4; j++)
                {
                    // Tries the four directions starting from a random one, wrapping: firstT 2
                    // tries 2, 3, 0, 1.
                    int t = firstT + j < 4 ? firstT + j : firstT + j - 4;

                    Vector2Int pos = tailList[idx] + dirs[t];
                    int index = pos.x * yLen + pos.y;

                    bool isValid = true;

                    if (pos.x < 0 || pos.y < 0 || pos.x >= xLen || pos.y >= yLen)
                    {
                        isValid = false;
                    }
                    else if (isFilled[index])
                    {
                        isValid = false;
                    }
                    else if (enableMonopoly)
                    {
                        // With monopoly on, a new slave may only touch filled cells of its own
                        // group, keeping groups apart.
                        for (int k = 0; k < 4; k++)
                        {
                            Vector2Int check = pos + dirs[k];
                            int cheIdx = check.x * yLen + check.y;

                            if (check.x >= 0 && check.y >= 0 && check.x < xLen && check.y < yLen && isFilled[cheIdx] && !slaveList.Contains(check))
                            {
                                isValid = false;
                                break;
                            }
                        }
                    }

                    if (isValid)
                    {
                        lvl.Grids[index] = GridData.GetGridData("slave");
                        isFilled[index] = true;

                        slaveList.Add(pos);
                        tailList.Add(pos);

                        add = true;
                        i++;

                        break;
                    }
                }

                if (!add)
                {
                    // A frontier cell with no free direction is dropped so it is not picked again.
                    tailList.Remove(tailList[idx]);
                }
            }

            // Budget and fill count both move by sn, the size requested for this group.
            occupations["slave"] -= sn;
            totalFillCount += sn;
        }

        recStart = 0;

        // Deals out every remaining type except master, slave and basic along the shuffled order,
        // from its start.
        foreach (KeyValuePair<string, int> kv in occupations)
        {
            if (kv.Key != "slave" && kv.Key != "master" && kv.Key != "basic")
            {
                int num = kv.Value;

                while (num > 0)
                {
                    // Skips cells that are already filled; the totalFillCount cap below keeps this
                    // loop from running once none are left.
                    while (isFilled[randomGridSeq[recStart]])
                    {
                        recStart = (recStart + 1) % total;
                    }

                    lvl.Grids[randomGridSeq[recStart]] = GridData.GetGridData(kv.Key);

                    isFilled[randomGridSeq[recStart]] = true;
                    recStart = (recStart + 1) % total;
                    num--;
                    totalFillCount++;

                    // Once every cell is counted as filled, placement stops, so overshooting
                    // counts are cut short.
                    if (totalFillCount >= total)
                    {
                        break;
                    }
                }
            }

            if (totalFillCount >= total)
            {
                break;
            }
        }

        // Any cell still unfilled becomes basic.
        for (int i = 0; i < total; i++)
        {
            if (!isFilled[i])
            {
                lvl.Grids[i] = GridData.GetGridData("basic");
                isFilled[i] = true;
            }
        }

        for (int index = 0; index < total; index++)
        {
            if (enableCollapse)
            {
                // A collapse cell whose in-bounds neighbours are all collapse or empty becomes
                // basic. round counts the in-bounds neighbours, so a corner cell needs only its
                // two. Cells are changed in place in index order, so a converted cell reads as
                // basic for its later neighbours.
                if (lvl.Grids[index].TypeName == "collapse")
                {
                    Vector2Int pos = new Vector2Int(index / yLen, index % yLen);
                    Vector2Int check;

                    int round = 4;
                    int r = 0;
                    for (int j = 0; j < 4; j++)
                    {
                        check = pos + dirs[j];
                        int cheIdx = check.x * yLen + check.y;

                        if (check.x < 0 || check.y < 0 || check.x >= xLen || check.y >= yLen)
                        {
                            round--;
                        }
                        else if (lvl.Grids[cheIdx].TypeName == "collapse" || lvl.Grids[cheIdx].TypeName == "empty")
                        {
                            r++;
                        }
                    }

                    if (r == round)
                    {
                        lvl.Grids[index] = GridData.GetGridData("basic");
                    }
                }
            }
        }

        for (int i = 0; i < total; i++)
        {
            // Each grid draws its own parameters from the same seeded generator.
            lvl.Grids[i].RandomizeParameter();
        }

        LevelLegalityChecker.CheckEmpty(xLen, yLen, true, ref lvl);

        // Builds spawn and teleport index lists, master-slave pairs and the ownable count from the
        // final layout.
        MapParser.ParseLevelAdvancedData(ref lvl);

        GenerateOption(ref lvl);
    }

    private static void GenerateOption(ref Level lvl)
    {
        lvl.Settings.Difficulty = 3;
        lvl.Settings.Objective = LevelSettings.GameObjective.Countdown;
        lvl.Settings.Environment = LevelSettings.GameEnvironment.None;
        // A null set leaves SpawnGridGroupChecker unset, so every spawn grid counts as spawnable.
        lvl.Settings.SpawnAreaSets = null; // all ffa
        lvl.Settings.SetItemEnableByCode(0);
    }
}

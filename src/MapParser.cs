/*
 * Derives a level's secondary data from its grid type names: spawn and teleport index lists,
 * master-slave groups and the count of ownable cells. Each master's group is found by a
 * breadth-first search over adjacent slave cells. MapGenerator.Generate calls this once every grid
 * type is final, and MapManager reads the results when building the map.
 */
using System.Collections.Generic;

public class MapParser
{
    public enum IllegalFileFormat
    {
        None = 0,
        SpecifyLevelOptions = 1,
        SpecifyLevelSize,
        LevelOptionOrder,
        IllegalLevelOption,
        IllegalGridName,
        IllegalGridParameter,
        RectangleLevel,
        WrongSize
    }

    public static void ParseLevelAdvancedData(ref Level level)
    {
        // Fresh lists, so parsing a level again does not add duplicates.
        level.SpawnGridIndices = new List<int>();
        level.TeleportGridIndices = new List<int>();
        level.MasterSlavePairList = new List<Level.MasterSlavePair>();

        level.AvailableCount = 0;

        for (int i = 0; i < level.Grids.Length; i++)
        {
            GridType gType = GridTypeManager.GridTable.GetGridTypeByName(level.Grids[i].TypeName);

            if (gType.Name == "spawn")
            {
                level.SpawnGridIndices.Add(i);
            }
            else if (gType.Name == "teleport")
            {
                level.TeleportGridIndices.Add(i);
            }
            else if (gType.Name == "master")
            {
                Level.MasterSlavePair pair = new Level.MasterSlavePair();
                pair.MasterIndex = i;
                pair.SlaveIndexList = new List<int>();

                // Collects every slave cell connected to this master through other slave cells;
                // only slave cells are enqueued, so the master itself is never revisited.
                Queue<int> recQueue = new Queue<int>();

                int xLen = level.SizeX;
                int yLen = level.SizeY;

                bool[,] visited = new bool[xLen, yLen];

                recQueue.Enqueue(i);

                while (recQueue.Count != 0)
                {
                    // The cell stays at the head of the queue while its neighbours are enqueued
                    // and is removed at the end.
                    int current = recQueue.Peek();

                    int xPos = current / yLen;
                    int yPos = current % yLen;

                    if (level.Grids[xPos * yLen + yPos].TypeName == "slave")
                    {
                        pair.SlaveIndexList.Add(current);
                    }

                    // search for adjacent grids

                    // move down
                    if (yPos + 1 < yLen && level.Grids[xPos * yLen + (yPos + 1)].TypeName == "slave")
                    {
                        if (!visited[xPos, yPos + 1])
                        {
                            recQueue.Enqueue(current + 1);
                            visited[xPos, yPos + 1] = true;
                        }
                    }

                    // move up
                    if (yPos > 0 && level.Grids[xPos * yLen + (yPos - 1)].TypeName == "slave")
                    {
                        if (!visited[xPos, yPos - 1])
                        {
                            recQueue.Enqueue(current - 1);
                            visited[xPos, yPos - 1] = true;
                        }
                    }

                    // move right
                    if (xPos + 1 < xLen && level.Grids[(xPos + 1) * yLen + yPos].TypeName == "slave")
                    {
                        if (!visited[xPos + 1, yPos])
                        {
                            // One step in x is yLen indices: with yLen 6, cell 14 (x 2, y 2) has
                            // cell 20 (x 3, y 2) to its right.
                            recQueue.Enqueue(current + yLen);
                            visited[xPos + 1, yPos] = true;
                        }
                    }

                    // move left
                    if (xPos > 0 && level.Grids[(xPos - 1) * yLen + yPos].TypeName == "slave")
                    {
                        if (!visited[xPos - 1, yPos])
                        {
                            recQueue.Enqueue(current - yLen);
                            visited[xPos - 1, yPos] = true;
                        }
                    }

                    recQueue.Dequeue();
                }

                level.MasterSlavePairList.Add(pair);
            }

            // This count becomes MapManager's number of occupiable grids.
            if (gType.IsOwnable)
            {
                level.AvailableCount++;
            }
        }
    }
}

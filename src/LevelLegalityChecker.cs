/*
 * Validates a grid level against placement rules and tests whether its walkable areas are linked.
 * Check scans the level once, cell by cell, returning the first broken rule as an
 * IllegalLevelCase, then applies count and master–slave ownership checks after the scan.
 * CheckEmpty labels islands of cells that are neither empty nor collapse with dfsSearch and
 * decides whether teleport groups join every island to every other. When asked to fix, it fills
 * gaps with basic grids until the islands merge. Both methods index level.Grids as x * SizeY + y,
 * so (2, 3) in a level with SizeY 5 is entry 13.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public static class LevelLegalityChecker
{
    /// <summary>
    /// Bit flags read from the SelectableRule player preference; a set bit turns the matching
    /// optional check in Check off.
    /// </summary>
    public enum SelectableRule
    {
        SafeCollapse = 1 << 0,
        NeighborMasterGroup = 1 << 1,
    }
   
    /// <summary>
    /// Result of Check: None means every rule passed; any other value names the first rule found
    /// broken.
    /// </summary>
    public enum IllegalLevelCase
    {
        None,
        SafeCollapse,
        MasterNeighbors,
        MasterNoSlave,
        MoreSpawnGrid,
        SingleTeleport,
        Disownable,
        MultipleMaster,
        NoMaster,
        EmptyIsland,
    }

    /// <summary>
    /// Returns the first broken rule. Per-cell rules are reported in scan order, before the spawn,
    /// teleport, ownable, multiple-master and orphan-slave checks that follow the scan. The level
    /// is only read.
    /// </summary>
    public static IllegalLevelCase Check(ref Level level)
    {
        bool allowMultiGroupConnect = true;
        GridTypeTable gridTable = GridTypeManager.GridTable;
        // Defaults to 0 when the preference is absent, which leaves both optional checks active.
        int selectableRule = PlayerPrefs.GetInt("SelectableRule", 0);

        Vector2Int[] dirs = 
        {
            new Vector2Int(0,1),
            new Vector2Int(0,-1),
            new Vector2Int(1,0),
            new Vector2Int(-1,0),
        };
        int countOfSpawnGrid = 0;
        int countOfTP = 0;
        int countOfAvailable = 0;
        List<List<int>> MasterGridGroups = new List<List<int>>();
        List<int> SlaveGridPos = new List<int>();
        // Both flags are true when their bit is clear. For example, a preference of 2 disables
        // both the neighbor-master rejection and the duplicate-slave test that depends on the same
        // flag.
        bool allowNeighborMaster = (selectableRule & (int)SelectableRule.NeighborMasterGroup) == 0;
        bool allowSafeCollapse = (selectableRule & (int)SelectableRule.SafeCollapse) == 0;
        for (int x = 0; x < level.SizeX; x++)
        {
            for (int y = 0; y < level.SizeY; y++)
            {
                int pos = x * level.SizeY + y;
                GridType grid = gridTable.GetGridTypeByName(level.Grids[pos].TypeName);
                // Spawn and teleport cells are only counted; continue skips every later rule for
                // them.
                if(grid.Name == "spawn") 
                {
                    countOfSpawnGrid++;
                    continue;
                }
                if (grid.Name == "teleport") 
                {
                    countOfTP++;
                    continue;
                }
                // Ownable cells are counted for the Disownable test. The collapse rule is an else
                // branch, so it applies only to collapse cells whose type is not ownable.
                if (grid.IsOwnable) 
                {
                    countOfAvailable++;
                }
                else if(grid.Name == "collapse" && allowSafeCollapse)
                {
                    Vector2Int pos0 = new Vector2Int(x, y);
                    // Starts at four and loses one per neighbor outside the level, so a corner
                    // cell has two neighbors to test and an edge cell three.
                    int NumOfNeighbors = 4;
                    int count = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        Vector2Int pos1 = pos0 + dirs[i];
                        if (pos1.x < 0 || pos1.y < 0 || pos1.x >= level.SizeX || pos1.y >= level.SizeY)
                        {
                            NumOfNeighbors--;
                            continue;
                        }
                        GridType grid_ = gridTable.GetGridTypeByName(level.Grids[(pos1).x * level.SizeY + (pos1).y].TypeName);
                        if (grid_.Name == "collapse" || grid_.Name == "empty")
                        {
                            count++;
                        }
                    }
                    // Illegal when every in-bounds neighbor is collapse or empty; e.g. a corner
                    // collapse cell whose two neighbors are empty gives count 2 == NumOfNeighbors
                    // 2.
                    if (count == NumOfNeighbors)
                    {
                        Debug.Log("collapse grid has no safe neighbor");
                        return IllegalLevelCase.SafeCollapse;
                    }
                }

                // Slave positions are gathered so that, once every master has grouped its slaves,
                // any slave left over can be reported.
                if(grid.Name == "slave")
                {
                    SlaveGridPos.Add(pos);
                    continue;
                }
                else if(grid.Name == "master")
                {
                    bool havingSlaveNeighbors = false;
                    for (int i = 0; i < 4; i++)
                    {
                        Vector2Int pos1 = new Vector2Int(x + dirs[i].x, y + dirs[i].y);
                        if (pos1.x >= 0 && pos1.y >= 0 && pos1.x < level.SizeX && pos1.y < level.SizeY)
                        {
                            GridData gridData = level.Grids[pos1.x * level.SizeY + pos1.y];
                            if (gridData.TypeName == "slave")
                            {
                                // allowMultiGroupConnect is always true here, so any adjacent
                                // slave satisfies the rule.
                                havingSlaveNeighbors = havingSlaveNeighbors || allowMultiGroupConnect;
                            }
                            else if (gridData.TypeName == "master" && allowNeighborMaster)
                            {
                                // Reached only while allowNeighborMaster is true, that is, while
                                // the NeighborMasterGroup bit is clear.
                                Debug.Log("neighbor masters");
                                return IllegalLevelCase.MasterNeighbors;
                            }
                        }
                    }

                    // A master with no slave among its four neighbors fails at once.
                    if (!havingSlaveNeighbors)
                    {
                        Debug.Log("master should have at least one slave grid around it");
                        return IllegalLevelCase.MasterNoSlave;
                    }

                    // Breadth-first flood from the master through orthogonally connected slave
                    // cells. The master itself is never added, because only slave cells are
                    // recorded or enqueued.
                    List<int> thisGroup = new List<int>();
                    Queue<int> queue = new Queue<int>();
                    // A fresh visited array per master lets one slave region be collected by
                    // several masters, which the duplicate test after the scan relies on.
                    bool[,] visited = new bool[level.SizeX,level.SizeY];
                    queue.Enqueue(pos);
                    while(queue.Count > 0)
                    {
                        // Peek keeps the current cell at the head of the queue while its neighbors
                        // are enqueued; the Dequeue at the end of the loop body removes it.
                        int now = queue.Peek();
                        // Recovers coordinates from the flat index, e.g. now 13 with SizeY 5 gives
                        // X 2, Y 3.
                        int X = now / level.SizeY, Y = now % level.SizeY;
                        if (level.Grids[X * level.SizeY + Y].TypeName == "slave")
                        {
                            thisGroup.Add(X * level.SizeY + Y);
                        }
                        // Each neighbor is marked visited when enqueued, so no slave enters the
                        // queue twice for the same master.
                        if(Y + 1 < level.SizeY && level.Grids[X*level.SizeY + Y+1].TypeName == "slave" && !visited[X,Y+1])
                        {
                            queue.Enqueue(now + 1);
                            visited[X,Y+1] = true;
                        }
                        if (Y > 0 && level.Grids[X * level.SizeY + Y-1].TypeName == "slave" && !visited[X, Y-1])
                        {
                            queue.Enqueue(now - 1);
                            visited[X,Y-1] = true;
                        }
                        if (X + 1 < level.SizeX && level.Grids[(X+1)*level.SizeY + Y].TypeName == "slave" && !visited[X+1, Y])
                        {
                            queue.Enqueue(now + level.SizeY);
                            visited[X+1, Y] = true;
                        }
                        if (X > 0 && level.Grids[(X-1)*level.SizeY + Y].TypeName == "slave" && !visited[X-1, Y])
                        {
                            queue.Enqueue(now - level.SizeY);
                            visited[X-1, Y] = true;
                        }
                        queue.Dequeue();
                    }

                    MasterGridGroups.Add(thisGroup);
                }
            }
        }
        // Count rules run only after the whole scan, so any per-cell failure found earlier is
        // reported instead.
        if (countOfSpawnGrid < 4) 
        {
            Debug.Log("spawn count < 4: " + countOfSpawnGrid);
            return IllegalLevelCase.MoreSpawnGrid;
        }
        // Zero teleports or two or more pass; only exactly one is rejected.
        if (countOfTP == 1) 
        {
            Debug.Log("teleport count cant be 1: " + countOfTP);
            return IllegalLevelCase.SingleTeleport;
        }
        if(countOfAvailable < 1) 
        {
            Debug.Log("available count < 1: " + countOfAvailable);
            return IllegalLevelCase.Disownable;
        }

        List<int> allMasterGrids = new List<int>();
        // Merges all groups; a slave index already seen means two masters reached the same slave
        // region.
        for (int mg = 0; mg < MasterGridGroups.Count; mg++) 
        {
            for (int i = 0; i < MasterGridGroups[mg].Count; i++) 
            {
                // Tested only when allowNeighborMaster is true. Otherwise duplicates are added
                // again, and the repeated Remove finds nothing.
                if (allowNeighborMaster && allMasterGrids.Contains(MasterGridGroups[mg][i])) 
                {
                    Debug.Log("slave has too many master");
                    return IllegalLevelCase.MultipleMaster;
                }
                allMasterGrids.Add(MasterGridGroups[mg][i]);
                // Removes the grouped slave from the pending list; entries left afterward belong
                // to no master's region.
                SlaveGridPos.Remove(MasterGridGroups[mg][i]);
            }
        }

        if (SlaveGridPos.Count > 0) 
        {        
            Debug.Log("slaves has no master: " + SlaveGridPos.Count);
            return IllegalLevelCase.NoMaster;
        }
        return IllegalLevelCase.None;
    }

    /// <summary>
    /// Returns true when the non-empty, non-collapse cells form one island or teleports link all
    /// islands. x and y size the work arrays and bound the scans, while indices use level.SizeY.
    /// With fixError true, teleports are read with their type's default parameters. If the islands
    /// are then not connected, empty and collapse cells between islands become basic grids, first
    /// along columns and then along rows, until fewer than two islands remain. False means islands
    /// are still apart.
    /// </summary>
    public static bool CheckEmpty(int x, int y, bool fixError, ref Level level)
    {   
        bool[,] visited = new bool[x,y];
        // Island label per cell: -1 for empty or collapse cells, otherwise the index of the cell's
        // island in islandPositions.
        int[,] Island = new int[x,y];

        for(int i = 0; i < x; i++){
            for(int j = 0; j < y; j++){
                visited[i, j] = false;
                Island[i, j] = -1;
            }
        }

        int islandCount = 0;
        List<List<Vector2Int>> islandPositions = new List<List<Vector2Int>>();
        GridTypeTable gridTable = GridTypeManager.GridTable;

        //Check island count
        for(int a = 0; a < x; a++)
        {
            for(int b = 0; b < y; b++)
            {
                int _pos = a * level.SizeY + b;
                if(level.Grids[_pos].TypeName == "empty" || level.Grids[_pos].TypeName == "collapse") continue;
                if(visited[a,b]) continue;
                islandPositions.Add(new List<Vector2Int>());
                // islandCount serves as both the list to fill and the label, so island k's cells
                // go into islandPositions[k] and are marked k. With no islands at all, every later
                // list stays empty and the method returns true.
                dfsSearch(new Vector2Int(a, b), ref level, ref islandPositions, islandCount, ref Island, islandCount, ref visited);
                islandCount++;
            }
        }

        //test island count
        if(islandCount ==1) return true;

        //Check connectivity
        GridType TPtype = gridTable.GetGridTypeByName("teleport");
        // TPgroups maps each teleport group id to a slot. IslandsWithBEntryTP, InGroups and
        // OutGroups are parallel lists holding, per slot, the islands with Type 0, Type 1 and
        // other-type teleports of that group.
        List<int> TPgroups = new List<int>();
        List<int> ValidIslandIndex = new List<int>();
        List<List<int>> IslandsWithBEntryTP = new List<List<int>>();

        List<List<int>> InGroups = new List<List<int>>();
        List<List<int>> OutGroups = new List<List<int>>();
        int TPIslandCount = 0;
        // Islands holding at least one Type 0 teleport of any group; these are left out of the
        // single-island components added later.
        List<int> IslandsWithTPExit = new List<int>();

        for(int I = 0; I < islandCount; I++)
        {
            bool islandHasTP = false;
            ValidIslandIndex.Add(I);
            for(int O = 0; O < islandPositions[I].Count; O++)
            {
                int pos = islandPositions[I][O].x * level.SizeY + islandPositions[I][O].y;
                GridData gridData = level.Grids[pos];
                if(gridData.TypeName == "teleport")
                {
                    islandHasTP = true;
                    int tpType;
                    // fixError swaps the cell's own values for the teleport type's defaults, so
                    // every teleport then shares one group and one type.
                    if(!fixError) tpType = gridData.GetParameterValue("Type");
                    else tpType = TPtype.GetParameterData("Type").DefaultValue;
                    int tpGroup;
                    if(!fixError) tpGroup = gridData.GetParameterValue("TeleportGroup");
                    else tpGroup = TPtype.GetParameterData("TeleportGroup").DefaultValue;
                    // A group id seen for the first time gets a slot, with empty entries added to
                    // all three parallel lists so they stay index-aligned.
                    int tppGroupIndex = TPgroups.FindIndex(g => g == tpGroup);
             
                    if(tppGroupIndex == -1)
                    {
                        TPgroups.Add(tpGroup);
                        IslandsWithBEntryTP.Add(new List<int>());
                        InGroups.Add(new List<int>());
                        OutGroups.Add(new List<int>());
                        tppGroupIndex = TPgroups.Count - 1;
                    }
                    if(tpType == 0)
                    {
                        if(!IslandsWithBEntryTP[tppGroupIndex].Contains(I))  IslandsWithBEntryTP[tppGroupIndex].Add(I);
                        if(!IslandsWithTPExit.Contains(I)) IslandsWithTPExit.Add(I);
                    }
                    else if(tpType == 1)
                    {
                        if(!InGroups[tppGroupIndex].Contains(I)) InGroups[tppGroupIndex].Add(I);
                    }
                    else
                    {
                        if(!OutGroups[tppGroupIndex].Contains(I)) OutGroups[tppGroupIndex].Add(I);
                    }
                }
            }
            // Only islands with a teleport and more than one cell count; a lone teleport cell does
            // not.
            if(islandHasTP && islandPositions[I].Count > 1)TPIslandCount++;
        }

        bool connected = false;
        // The teleport analysis runs only when every island qualifies; otherwise connected stays
        // false.
        if(TPIslandCount == islandCount)
        {
            //combine groups
            int GrpCount = IslandsWithBEntryTP.Count +1;
            // Repeats merge passes until a pass removes no slot. Starting GrpCount one above the
            // count forces the first pass.
            while(IslandsWithBEntryTP.Count != GrpCount)
            {
                GrpCount = IslandsWithBEntryTP.Count;
                for(int i = 0; i < IslandsWithBEntryTP.Count; i++){
                    for(int j = IslandsWithBEntryTP.Count-1; j > i ; j--){
                        // Concatenates two slots and drops repeats; a repeat means they share an
                        // island. For example, [0,1] and [1,2] become [0,1,2], and slot j is
                        // removed.
                        List<int> mix = IslandsWithBEntryTP[i].Concat(IslandsWithBEntryTP[j]).ToList();
                        bool find = false;
                        for(int a = 0; a < mix.Count; a++){
                            for(int b = mix.Count-1; b > a ; b--){
                                if(mix[a] == mix[b])
                                {
                                    find = true;
                                    mix.RemoveAt(b);
                                }
                            }
                        }

                        if(find)
                        {
                            IslandsWithBEntryTP[i] = mix;
                            IslandsWithBEntryTP.RemoveAt(j);
                        }
                    }
                }
            }
            // Drops slots whose group had only Type 1 or other-type teleports.
            for(int i = IslandsWithBEntryTP.Count-1; i >= 0;  i--) 
                if(IslandsWithBEntryTP[i].Count == 0) IslandsWithBEntryTP.RemoveAt(i);

            // Each island without a Type 0 teleport becomes its own component, so every island
            // index ends up in some component.
            for(int i = 0; i < ValidIslandIndex.Count; i++)
            {
                if(IslandsWithTPExit.Contains(ValidIslandIndex[i])) continue;
                IslandsWithBEntryTP.Add(new List<int>());
                IslandsWithBEntryTP[IslandsWithBEntryTP.Count-1].Add(ValidIslandIndex[i]);
            }

            // A single component means all islands are already joined.
            if(IslandsWithBEntryTP.Count == 1 && IslandsWithBEntryTP[0].Count > 0) return true;

            //test if tp groups connect
            List<List<int>> isConnectedTo = new List<List<int>>();
            List<List<int>> canConnectTo = new List<List<int>>();
            // These copies keep the original island indices, because the loop below overwrites the
            // InGroups and OutGroups entries in place with component indices.
            List<List<int>> InIslands = InGroups.Select(g => new List<int>(g)).ToList();
            List<List<int>> OutIslands = OutGroups.Select(g => new List<int>(g)).ToList();

            // isConnectedTo[i] lists the teleport groups with a Type 1 teleport inside component
            // i. OutGroups[TP] ends up listing the components that hold that group's other-type
            // teleports.
            for(int i = 0; i < IslandsWithBEntryTP.Count; i++)
            {
                isConnectedTo.Add(new List<int>());
                canConnectTo.Add(new List<int>());
                for(int TP = 0; TP < InGroups.Count; TP++)
                {
                    for(int j = 0; j < InGroups[TP].Count; j++)
                    {
                        int index = IslandsWithBEntryTP[i].FindIndex(g => g == InIslands[TP][j]);
                        if(index != -1)
                        {
                            InGroups[TP][j] = i;
                            if(!isConnectedTo[i].Contains(TP))isConnectedTo[i].Add(TP);
                        }
                    }
                    for(int j = 0; j < OutGroups[TP].Count; j++)
                    {
                        int index = IslandsWithBEntryTP[i].FindIndex(g => g == OutIslands[TP][j]);
                        if(index != -1)
                        {
                            OutGroups[TP][j] = i;
                            if(!canConnectTo[i].Contains(TP))canConnectTo[i].Add(TP);
                        }
                    }
                }
            }

            //cleanup (tp groups can connect to many islands (connectTo) or islands can be connect by many tp groups (connected by))
            for(int A = 0; A < InGroups.Count; A++)
            {
                // Only adjacent equal entries are collapsed, working from the end backward.
                for(int B = InGroups[A].Count-1; B > 0 ; B--)
                    if(InGroups[A][B] == InGroups[A][B-1]) InGroups[A].RemoveAt(B);
                for(int B = OutGroups[A].Count-1; B > 0 ; B--)
                    if(OutGroups[A][B] == OutGroups[A][B-1]) OutGroups[A].RemoveAt(B);
            }

            //DFS search
            bool Connect = true;
            // Depth-first search from each component along directed edges: from a component,
            // through each group in its isConnectedTo, to every component in that group's
            // OutGroups. Every component must be reachable from every start. For example, with two
            // components and a single edge 0 → 1, the search from 1 leaves 0 unvisited, and
            // Connect becomes false.
            for(int start  = 0; start < IslandsWithBEntryTP.Count; start++)
            {
                List<bool> isVisited = new List<bool>(IslandsWithBEntryTP.Count);
                for(int i = 0; i < IslandsWithBEntryTP.Count; i++) isVisited.Add(false);
                isVisited[start] = true;
                Stack<int> stack = new Stack<int>();
                stack.Push(start);

                while(stack.Count > 0)
                {
                    int currentNode = stack.Pop();
                    // Marked on pop, so a component may be pushed more than once before it is
                    // visited; the extra pops only repeat its edges.
                    isVisited[currentNode] = true;

                    for(int TPgrp = 0; TPgrp < isConnectedTo[currentNode].Count; TPgrp++)
                    {
                        int currentTPGrp = isConnectedTo[currentNode][TPgrp];
                        for(int nextNode = 0; nextNode < OutGroups[currentTPGrp].Count; nextNode++)
                        {
                            int nxtnod = OutGroups[currentTPGrp][nextNode];
                            if(!isVisited[nxtnod]) stack.Push(nxtnod);
                        }
                        
                    }
                }   

                if(isVisited.Contains(false)) 
                {
                    Connect = false;
                    Debug.Log(Connect);
                    break;
                }
            }
            //case passes
            connected = Connect;
        }

        //if connected don't do anything
        if(!fixError || connected) return connected;



        //ELIMINATE EMPTY ISLAND IN LEVEL
        for(int a = 0; a < x; a++)
        {
            // Column pass: walks each column along y, tracking the island of the current run and
            // the y where that run started or last merged.
            int islandIndex = -1;
            int firstElimY = -1;
            for(int b = 0; b < y; b++)
            {
                if(Island[a, b] == -1) continue;
                if(islandIndex == -1)
                {
                    islandIndex = Island[a, b];
                    firstElimY = b;
                }
                //merge
                if(Island[a, b] != islandIndex)
                {
                    // When the cell belongs to another island, the smaller island is relabeled
                    // into the larger. On equal sizes, the island met first in this column is
                    // absorbed.
                    int removeIslandIndex = -1;
                    int newIslandIndex = -1;
                    if(islandPositions[Island[a, b]].Count < islandPositions[islandIndex].Count)
                    {
                        removeIslandIndex = Island[a, b];
                        newIslandIndex = islandIndex;
                    }   
                    else
                    {
                        removeIslandIndex = islandIndex;
                        newIslandIndex = Island[a, b];
                    }
                    for(int i = 0; i < islandPositions[removeIslandIndex].Count; i++)
                    {
                        Island[islandPositions[removeIslandIndex][i].x, islandPositions[removeIslandIndex][i].y] = newIslandIndex;
                    }

                    //gap
                    for(int s = firstElimY+1; s < b; s++)
                    {
                        // Only unlabeled cells between the last merge point and this cell, which
                        // are empty or collapse, become basic grids and join the surviving island.
                        if(Island[a, s] == -1)
                        {
                            Island[a, s] = newIslandIndex;
                            level.Grids[a*level.SizeY + s] = GridData.GetGridData("basic");
                            islandPositions[newIslandIndex].Add(new Vector2Int(a, s));
                        }
                    }

                    islandPositions[newIslandIndex].AddRange(islandPositions[removeIslandIndex]);
                    islandIndex = newIslandIndex;
                    firstElimY = b;
                    // One merge removes one island; the method returns true as soon as fewer than
                    // two remain.
                    islandCount--;
                }

                if(islandCount < 2) return true;
            }
        }

         //Horizontal
        for(int b = 0; b < y; b++)
        {
            // Row pass repeats the column logic with x and y swapped, working on the labels the
            // column pass left.
            int islandIndex = -1;
            int firstElimX = -1;
            for(int a = 0; a < x; a++)
            {
                if(Island[a, b] == -1) continue;
                if(islandIndex == -1)
                {
                    islandIndex = Island[a, b];
                    firstElimX = a;
                }
                //merge
                if(Island[a, b] != islandIndex)
                {
                    int removeIslandIndex = -1;
                    int newIslandIndex = -1;
                    if(islandPositions[Island[a, b]].Count < islandPositions[islandIndex].Count)
                    {
                        removeIslandIndex = Island[a, b];
                        newIslandIndex = islandIndex;
                    }   
                    else
                    {
                        removeIslandIndex = islandIndex;
                        newIslandIndex = Island[a, b];
                    }
                    //change each one to new index
                    for(int i = 0; i < islandPositions[removeIslandIndex].Count; i++)
                    {
                        Island[islandPositions[removeIslandIndex][i].x, islandPositions[removeIslandIndex][i].y] = newIslandIndex;
                    }

                    //gap
                    for(int s = firstElimX+1; s < a; s++)
                    {
                        if(Island[s, b] == -1)
                        {
                            Island[s, b] = newIslandIndex;
                            level.Grids[s*level.SizeY + b] = GridData.GetGridData("basic");
                            islandPositions[newIslandIndex].Add(new Vector2Int(s, b));
                        }
                    }

                    islandPositions[newIslandIndex].AddRange(islandPositions[removeIslandIndex]);
                    islandIndex = newIslandIndex;
                    firstElimX = a;
                    // Emptying the absorbed list keeps its old cells out of later size
                    // comparisons.
                    islandPositions[removeIslandIndex].Clear();
                    islandCount--;
                }

                if(islandCount < 2) return true;
            }
        }

        // Islands still separate after both passes make the fix fail.
        if(islandCount > 1) 
        {
            Debug.Log("Fucking Errors");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Iterative depth-first fill from start over orthogonal neighbors that are in bounds, not yet
    /// visited, and neither empty nor collapse. Each popped cell is marked visited, appended to
    /// islandPosition[islandCount] and labeled islandGroupIndex in islands; CheckEmpty passes the
    /// same value for both.
    /// </summary>
    private static void dfsSearch(Vector2Int start, ref Level level, ref List<List<Vector2Int>> islandPosition, int islandCount, ref int[,] islands, int islandGroupIndex, ref bool[,] visited)
    {
        Vector2Int[] dirs = new Vector2Int[] {
         new Vector2Int(0, 1),   
         new Vector2Int(0, -1),   
         new Vector2Int(1, 0),   
         new Vector2Int(-1, 0)}; 

        Stack<Vector2Int> stack = new Stack<Vector2Int>();
        stack.Push(start);

        while(stack.Count > 0)
        {
            Vector2Int currentNode = stack.Pop();
            visited[currentNode.x, currentNode.y] = true;
            islandPosition[islandCount].Add(currentNode);
            islands[currentNode.x,currentNode.y] = islandGroupIndex;
            for(int i = 0; i < 4; i++)
            {
                Vector2Int nextNode = currentNode + dirs[i];
                if(nextNode.x < 0 || nextNode.y < 0 || nextNode.x >= level.SizeX || nextNode.y >= level.SizeY) continue;

                int pos = nextNode.x * level.SizeY + nextNode.y;
                if(level.Grids[pos].TypeName == "empty" || level.Grids[pos].TypeName == "collapse") continue;
                if(visited[nextNode.x, nextNode.y]) continue;

                stack.Push(nextNode);
            }
        }   
    }
}

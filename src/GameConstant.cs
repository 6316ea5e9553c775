/*
 * Holds fixed game data: a default goal ratio and time, a color palette kept as HTML hex strings,
 * and a list of selectable match times. The static constructor fills the string and time lists;
 * the Color list is parsed from the strings on the first read of ColorList and reused after that.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Main channel for retriving hardcoded data/parameters
/// </summary>
public static class GameConstant
{
    #region Default Values

    public static float DefaultGoalRatio = 0.5f;
    public static int DefaultTime = 60;
    
    #endregion

    // static constructor to initialize data structure
    static GameConstant()
    {
        s_ColorStringList = new List<string>
        {
            "#FF7E6BFF",  // Wooden Rose
            "#FFF275FF",  // Jonquil
            "#B378D8FF",  // Lavander
            "#06D6A0FF",  // Mint
            "#85A0EEFF",  // Wedge Wood
            "#75F67CFF",  // Screamin' Green
            "#FF8BA0FF",  // Froly
            "#FFA967FF", 
        };
        // Left null so that ColorList parses the hex strings on its first read.
        s_ColorList = null;

        s_TimeTable = new List<int>
        {
            15, 20, 25, 30, 45, 60     
        };
    }

    private static List<string> s_ColorStringList;
    private static List<Color> s_ColorList;
    private static List<int> s_TimeTable;

    #region Color Lists

    public static ReadOnlyCollection<Color> ColorList
    {
        get
        {
            // The cache is built once; each call returns a new read-only wrapper over the same
            // list.
            if (s_ColorList == null)
            {
                s_ColorList = new List<Color>();
                foreach (string hex in s_ColorStringList)
                {
                    s_ColorList.Add(parseHexColorFromString(hex));
                }
            }
            return s_ColorList.AsReadOnly();
        }
    }

    public static Color GetColorByIndex(int index)
    {
        // Goes through the read-only list, so an index outside 0..Count-1 throws
        // ArgumentOutOfRangeException.
        return ColorList[index];
    }

    private static Color parseHexColorFromString(string hex)
    {
        Color color;
        // The bool result of the parse is not checked; the method returns whatever the call writes
        // to color.
        ColorUtility.TryParseHtmlString(hex, out color);
        return color;
    }

    #endregion

    #region Time Table

    public static ReadOnlyCollection<int> TimeTable
    {
        get
        {
            return s_TimeTable.AsReadOnly();
        }
    }

    public static string GetTimeDescription(int time)
    {
        // Appends the seconds unit, so 45 becomes 45s.
        return time.ToString() + "s";
    }

    #endregion
}

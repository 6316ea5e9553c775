/*
 * Reorders and samples sequences with UnityEngine.Random, so results follow that generator's
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class IEnumerableExtension
{
    public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
    {
        // Copying to an array leaves the source untouched; each step swaps in a random element
        // from the unvisited tail.
        var e = source.ToArray();
        for (int i = 0; i < e.Length; i++)
        {
            var swapIndex = UnityEngine.Random.Range(i, e.Length);
            if (swapIndex != i)
            {
                var temp = e[i];
                e[i] = e[swapIndex];
                e[swapIndex] = temp;
            }
        }
        return e;
    }

    public static IEnumerable<T> RandomlyPick<T>(this IEnumerable<T> source, int amount)
    {
        // ToList makes a copy, so this overload never reorders the caller's collection.
        return ((List<T>) source.ToList()).RandomlyPick(amount);
    }

    /// <summary>
    /// Shuffles only the first amount slots of the given list in place. For example, 5 items with
    /// amount 3 returns a new 3-item list, while amount 8 returns the same list fully shuffled.
    /// </summary>
    public static List<T> RandomlyPick<T>(this List<T> source, int amount)
    {
        var e = source;
        var pickedElementCount = e.Count > amount ? amount : e.Count;
        for (int i = 0; i < pickedElementCount; i++)
        {
            var swapIndex = UnityEngine.Random.Range(i, e.Count);
            if (swapIndex != i)
            {
                var temp = e[i];
                e[i] = e[swapIndex];
                e[swapIndex] = temp;
            }
        }
        
        if (pickedElementCount == amount)
        {
            source = e.GetRange(0, pickedElementCount);
        }
        return source;
    }
}

/*
 * Draws distinct random integers from a range without repeats.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RandomExtension
{
    /// <summary>
    /// Builds the pool min to max-1. Each draw takes a random live slot and moves the last live
    /// value into it, so min 3 and max 7 draw from 3, 4, 5 and 6. numberToGenerate must not exceed
    /// max - min.
    /// </summary>
    public static List<int> GenerateRandomSequence(int min, int max, int numberToGenerate)
    {
        List<int> input = new List<int>();
        List<int> result = new List<int>();
        int size = max - min;
        for (int i = 0; i < size; i++)
        {
            input.Add(min + i);
        }
        size = input.Count;
        for (int i = 0; i < numberToGenerate; i++)
        {
            int choice = UnityEngine.Random.Range(0, size);
            result.Add(input[choice]);
            input[choice] = input[size - 1];
            size--;
        }
        return result;

    }


}

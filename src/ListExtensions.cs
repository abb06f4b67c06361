/*
 * List helpers for removing nulls, random picks, shuffling, swapping, cloning ScriptableObjects
 * and building log text. Validate, RandomSelection, Shuffle and CreateInstances return new lists
 * and leave the input as it was; Swap changes the list in place.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public static class ListExtensions
{
    public static List<T> Validate<T>(this List<T> listToClean)
    {
        // A null list yields an empty one.
        var cleanList = listToClean == null ? new List<T>() : new List<T>(listToClean);
        // Walking backwards keeps RemoveAt from shifting entries not yet checked.
        for (int i = cleanList.Count - 1; i > -1; i--)
        {
            // The text "null" catches destroyed Unity objects.
            if (cleanList[i] == null || cleanList[i].ToString() == "null")
            {
                cleanList.RemoveAt(i);
            }
        }

        return cleanList;
    }

    public static T Last<T>(this List<T> list)
    {
        // An empty list throws ArgumentOutOfRangeException.
        return list[^1];
    }

    public static List<T> RandomSelection<T>(this List<T> list, int randomCount)
    {
        var copy = new List<T>(list);
        var result = new List<T>();
        // Asking for 8 from 5 items returns all 5 in random order.
        int count = Mathf.Min(randomCount, list.Count);
        for (int i = 0; i < count; i++)
        {
            var randomIndex = Random.Range(0, copy.Count);
            result.Add(copy[randomIndex]);
            // Removing the pick stops it being chosen twice.
            copy.RemoveAt(randomIndex);
        }

        return result;
    }

    public static void Swap<T>(this List<T> list, int indexToSwap, int indexToSwapTo)
    {
        T valueAtIndexToSwapTo = list[indexToSwapTo];
        list[indexToSwapTo] = list[indexToSwap];
        list[indexToSwap] = valueAtIndexToSwapTo;
    }

    public static List<T> Shuffle<T>(this List<T> list, System.Random random)
    {
        var copy = new List<T>(list);
        for (int i = 0; i < copy.Count; i++)
        {
            T storedValue = copy[i];

            // Slot i takes a random item from i to the end; for 3 items, slot 0 draws from 3, slot
            // 1 from 2, and slot 2 keeps its item.
            int randomIndex = random.Next(i, copy.Count);
            copy[i] = copy[randomIndex];
            copy[randomIndex] = storedValue;
        }

        return copy;
    }
    
    public static List<T> CreateInstances<T>(this List<T> originals) where T : ScriptableObject
    {
        List<T> instances = new();
        for (int i = 0; i < originals.Count; i++)
        {
            T instance = UnityEngine.Object.Instantiate(originals[i]);
            instances.Add(instance);
        }

        return instances;
    }

    public static string FormatAsString(this IEnumerable<object> list)
    {
        // Every item, the last included, is followed by a newline; an empty sequence gives an
        // empty string.
        return list.Aggregate("", (current, item) => current + (item.ToString() + "\n"));
    }

    public static string Format(this IEnumerable<UnityEngine.Object> list)
    {
        string format = "";
        foreach (UnityEngine.Object o in list)
        {
            // The result ends with a trailing comma and space.
            format += $"{o.name}, ";
        }
        return format;
    }
}

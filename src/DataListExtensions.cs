/*
 * Searches a list of Unity objects by name instead of by reference, skipping null or destroyed
 * entries.
 */
#nullable enable

using System.Collections.Generic;
using UnityEngine;

public static class DataListExtensions
{
    public static bool ContainsData<T>(this List<T> dataList, T dataToCompare) where T : Object
    {
        foreach (T data in dataList)
        {
            if (data == null)
            {
                continue;
            }

            // Two distinct objects with the same name count as a match.
            if (data.name == dataToCompare.name)
            {
                return true;
            }
        }

        return false;
    }

    public static int IndexOfData<T>(this List<T> dataList, T dataToCompare) where T : Object
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            if (dataList[i] == null)
            {
                continue;
            }

            if (dataToCompare.name == dataList[i].name)
            {
                return i;
            }
        }

        // -1 means no entry shares the name.
        return -1;
    }
}

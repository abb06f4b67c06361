/*
 * Removes the first element equal to the given value from a NativeList, returning false when none
 * matches.
 */
#nullable enable

using System;
using Unity.Collections;

public static class NativeListExtensions
{
    public static bool Remove<T, TI>(this NativeList<T> list, TI element) where T : unmanaged, IEquatable<TI>
        where TI : struct
    {
        int index = list.IndexOf(element);
        if (index < 0)
        {
            return false;
        }
        list.RemoveAt(index);
        return true;
    }
}

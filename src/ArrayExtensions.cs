/*
 * Tests whether a type array holds the given type.
 */
#nullable enable

using System;
using System.Linq;

public static class ArrayExtensions
{
    public static bool ContainsType(this Type[] array, Type comparer)
    {
        return array.Any(type => type == comparer);
    }
}

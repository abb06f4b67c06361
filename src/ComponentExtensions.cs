/*
 * Gets components of type T, sorted by runtime type name; OrderBy is stable, so components of one
 * type keep Unity's order.
 */
#nullable enable

using System.Linq;
using UnityEngine;

public static class ComponentExtensions
{
    public static T[] GetComponentsInChildrenSorted<T>(this Component component)
    {
        return component.GetComponentsInChildren<T>().OrderBy(item => item.GetType().ToString()).ToArray();
    }

    public static T[] GetComponentsSorted<T>(this Component component)
    {
        return component.GetComponents<T>().OrderBy(item => item.GetType().ToString()).ToArray();
    }
}

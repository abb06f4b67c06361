/*
 * A ValueEvent typed to int, creatable from the Create menu.
 */
#nullable enable

using UnityEngine;

[CreateAssetMenu]
public class IntEvent : ValueEvent<int>
{

}

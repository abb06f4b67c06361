/*
 * Two empty marker types: a Tag asset and a SharedTag component, told apart only by instance or
 * name.
 */
#nullable enable

using UnityEngine;

[CreateAssetMenu]
public class Tag : ScriptableObject
{

}

public class SharedTag : MonoBehaviour
{

}

/*
 * A serializable pairing of a name with a GameObject.
 */
#nullable enable

using System;
using UnityEngine;

[Serializable]
public class GameObjectByName
{
    public string name;
    public GameObject gameObject;
}

/*
 * Asset holding one lazily created System.Random for everything that references it.
 */
#nullable enable

using UnityEngine;

[CreateAssetMenu]
public class SharedRandom : ScriptableObject
{
    private System.Random? _rng;
    public System.Random rng => _rng ??= new System.Random();
}

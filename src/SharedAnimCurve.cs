/*
 * Exposes one AnimationCurve on a component that other objects can reference.
 */
#nullable enable

using UnityEngine;

public class SharedAnimCurve : MonoBehaviour
{
    public AnimationCurve curve;
}

/*
 * Invokes onStart once, when Unity calls Start.
 */
#nullable enable

using UnityEngine;
using UnityEngine.Events;


public class EventOnStart : MonoBehaviour
{
    public UnityEvent onStart = null!;

    private void Start()
    {
        onStart.Invoke();
    }
}

/*
 * Invokes onStart a given number of seconds after FireEvent through a coroutine; each call starts
 * its own timer.
 */
#nullable enable

using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class EventAfterTime : MonoBehaviour
{
    public UnityEvent onStart = null!;

    private void Start()
    {
    }

    public void FireEvent(float time)
    {
        StartCoroutine(Timer(time));
    }

    IEnumerator Timer(float time)
    {
        yield return new WaitForSeconds(time);
        // Disabling the component does not stop its coroutines, so this check drops the event
        // instead.
        if (!enabled)
        {
            yield break;
        }

        onStart.Invoke();
    }
}

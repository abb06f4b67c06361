#nullable enable

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An event asset that scripts raise and observe. Once raised it stays clamped, so a temporary observer
/// added later runs at once, until the Raise of an event that lists it in unclamps.
/// </summary>
[CreateAssetMenu]
public class Event : ScriptableObject
{
    /// <summary>
    /// Events that this event's Raise sets back to unclamped.
    /// </summary>
    public List<Event> unclamps = new();

    [NonSerialized]
    public bool clamped;

    private Action? persistentObservers;
    private Action? temporaryObservers;

    public void Raise()
    {
        // Clamped before the observers run, so a temporary observer that one of them adds runs at once.
        clamped = true;
        foreach (Event evt in unclamps)
        {
            evt.clamped = false;
        }

        Action? observers = temporaryObservers;
        temporaryObservers = null;
        persistentObservers?.Invoke();
        observers?.Invoke();
    }

    public void AddPersistentObserver(Action observer)
    {
        persistentObservers += observer;
    }

    public void RemovePersistentObserver(Action observer)
    {
        persistentObservers -= observer;
    }

    /// <summary>
    /// Runs the observer once, at the next Raise, or at once while the event is clamped.
    /// </summary>
    public void AddTemporaryObserver(Action observer)
    {
        if (clamped)
        {
            observer.Invoke();
            return;
        }

        temporaryObservers += observer;
    }
}

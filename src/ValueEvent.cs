#nullable enable

using System;
using UnityEngine;

/// <summary>
/// An event asset that carries a value to its observers.
/// </summary>
public class ValueEvent<T> : ScriptableObject
{
    private Action<T>? observers;

    public void Raise(T value)
    {
        observers?.Invoke(value);
    }

    public void AddPersistentObserver(Action<T> observer)
    {
        observers += observer;
    }

    public void RemovePersistentObserver(Action<T> observer)
    {
        observers -= observer;
    }
}
